/*
 * Exercises the health center end to end through WMI calls against a running service, the service
 * manager client, and the scheduler task folder the service writes. For each test, the constructor
 * clears the scheduler folder left by earlier runs and requires Enroll to return 0; Dispose
 * disposes the service. The helpers wrap WMI: Schedule and Run invoke methods on
 * EVLEVIA_HealthCenter with the service password, Task and StatusOf read a task's instance, and
 * Message finds a health-center message by event id and task name. Test parallelization is off for
 * the assembly because all tests share the service and the machine's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using TaskScheduler;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using ServiceManagerClient = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.PCHealthCenter.Tests
{
    /// <summary>
    /// The health center's jobs through its WMI classes (EVLEVIA_HealthCenter,
    /// EVLEVIA_HealthCenterTasks) and the service manager's, on the service started under
    /// mono-service on a clear data folder and configured; tasks in the stand-in scheduler.
    /// </summary>
    public sealed class HealthCenterTests : IDisposable
    {
        private readonly RunningService _service = new RunningService();
        private readonly ServiceManagerClient _client = new ServiceManagerClient();

        public HealthCenterTests()
        {
            // The scheduler's folder is the machine's: the tasks of earlier runs go first.
            try
            {
                // GetTasks(1) includes hidden tasks, and each one is deleted by name. A
                // FileNotFoundException means the folder does not exist yet, so there is nothing
                // to clear.
                var folder = Scheduler();
                foreach (IRegisteredTask task in folder.GetTasks(1))
                    folder.DeleteTask(task.Name, 0);
            }
            catch (FileNotFoundException)
            {
            }
            Assert.Equal(0, Enroll());
        }

        public void Dispose()
        {
            _service.Dispose();
        }

        internal static IEnumerable<ManagementBaseObject> Instances(string className)
        {
            // Reads every instance of the class in the service's WMI namespace and copies them
            // into a list before the ManagementClass is disposed.
            using (var managementClass = new ManagementClass(@"root\SynoLor:" + className))
                return managementClass.GetInstances().Cast<ManagementBaseObject>().ToList();
        }

        private static ManagementBaseObject Task(string name)
        {
            // Returns null when no task has that name, which the tests use to check that a task
            // left the list.
            return Instances("EVLEVIA_HealthCenterTasks").SingleOrDefault(task => (string)task["Name"] == name);
        }

        private static Status Schedule(string name, TaskFrequency frequency, DayOfWeek day, int hour, string command = "/bin/true", string arguments = "")
        {
            // Arguments go as name/value pairs, the password as a character array. The hour is
            // turned into minutes, so 3 gives 180.
            return CallOn("EVLEVIA_HealthCenter", "ScheduleTask", "servicePassword", Password.ToCharArray(), "name", name, "taskType", (int)TaskType.Default,
                          "taskFrequency", (int)frequency, "dayOfWeek", (int)day, "timeOfDayInMinutes", hour * 60, "isSelected", true,
                          "executionCommand", command, "executionCommandArguments", arguments);
        }

        private static Status Run(string name)
        {
            return CallOn("EVLEVIA_HealthCenter", "RunTask", "servicePassword", Password.ToCharArray(), "name", name);
        }

        private static TaskStatus StatusOf(string name)
        {
            // The WMI property arrives boxed, so it goes through Convert.ToInt32 before the enum
            // cast.
            return (TaskStatus)Convert.ToInt32(Task(name)["Status"]);
        }

        private static EvleviaMessage Message(MessagesId eventId, string task)
        {
            return ServiceManagerClient.GetMessageList().FirstOrDefault(m => m.ApplicationId == HealthCenterImpl.ApplicationId && m.EventId == (int)eventId && m.EventSubId == task);
        }

        internal static ITaskFolder Scheduler()
        {
            ITaskService service = new TaskScheduler.TaskScheduler();
            // Null arguments connect to the local machine as the current user.
            service.Connect(null, null, null, null);
            // Throws FileNotFoundException when the folder is absent, which both the constructor
            // and the unconfigure test rely on.
            return service.GetFolder(WindowsTaskSchedulerTask.TasksFolder);
        }

        [Fact]
        public void TheConfiguredServiceStartsTheHealthCenterWithItsTasksInTheScheduler()
        {
            // Waits for the registration and start log lines before reading WMI, so the reads see
            // the started piece.
            _service.WaitForLog("Registered " + LocalizedMessages.GetMessage(MessagesId.AppName));
            _service.WaitForLog("Started Intel.EVLEVIA.PCHealthCenter.Service.HealthCenterServicePiece");
            var recommended = Instances("EVLEVIA_HealthCenterDefaultTasks").Select(task => (string)task["Name"]).OrderBy(name => name).ToList();
            Assert.NotEmpty(recommended);
            // The configured tasks must match the default list by name, and each must be enabled
            // in the scheduler and in Configured status.
            Assert.Equal(recommended, Instances("EVLEVIA_HealthCenterTasks").Select(task => (string)task["Name"]).OrderBy(name => name));
            Assert.All(recommended, name => Assert.True(Scheduler().GetTask(name).Enabled));
            Assert.All(recommended, name => Assert.Equal(TaskStatus.Configured, StatusOf(name)));
            Assert.Equal((int)TaskStatus.Success, Convert.ToInt32(Instances("EVLEVIA_HealthCenter").Single()["ConfigurationStatus"]));
        }

        [Fact]
        public void AScheduledTaskIsReadBackAfterARestart()
        {
            // Wednesday at hour 3 is stored as 180 minutes and survives a restart. Its next run is
            // a Wednesday at 03:00 within the coming week.
            Assert.Equal(Status.Success, Schedule("Weekly check", TaskFrequency.Weekly, DayOfWeek.Wednesday, 3));
            _service.Restart();
            var task = Task("Weekly check");
            Assert.Equal((int)TaskFrequency.Weekly, Convert.ToInt32(task["TaskFrequency"]));
            Assert.Equal((int)DayOfWeek.Wednesday, Convert.ToInt32(task["DayOfWeek"]));
            Assert.Equal(180, Convert.ToInt32(task["TimeOfDayInMinutes"]));
            var next = (DateTime)task["NextTimeScheduled"];
            Assert.Equal(DayOfWeek.Wednesday, next.DayOfWeek);
            Assert.Equal(TimeSpan.FromHours(3), next.TimeOfDay);
            Assert.InRange(next, DateTime.Now, DateTime.Now.AddDays(7));
            // Hour 24 gives 1440 minutes, past the last minute of a day, so the request is
            // refused.
            Assert.Equal(Status.InvalidArgument, Schedule("Weekly check", TaskFrequency.Weekly, DayOfWeek.Wednesday, 24));
        }

        [Fact]
        public void ADisabledTaskLeavesTheListAndIsDisabledInTheScheduler()
        {
            var name = (string)Instances("EVLEVIA_HealthCenterTasks").First()["Name"];
            // Scheduling with Disable drops the task from the WMI list but only disables it in the
            // scheduler, and the task stays out of the list after a restart.
            Assert.Equal(Status.Success, Schedule(name, TaskFrequency.Disable, DayOfWeek.Friday, 12));
            Assert.Null(Task(name));
            Assert.False(Scheduler().GetTask(name).Enabled);
            _service.Restart();
            Assert.Null(Task(name));
        }

        [Fact]
        public void ATaskRunNowStartsItsProgramAndItsRunIsReported()
        {
            // A unique marker file per run, into which the task's shell command writes the date.
            var ran = Path.Combine(Path.GetTempPath(), "evlevia-ran-" + Guid.NewGuid());
            // Set one second earlier, so a LastTimeTaskRun in the same second still passes the >=
            // check.
            var start = DateTime.Now.AddSeconds(-1);
            Schedule("Run now", TaskFrequency.Daily, DayOfWeek.Sunday, 23, "/bin/sh", "-c \"date > " + ran + "\"");
            Assert.Equal(Status.Success, Run("Run now"));
            // Both the marker and the Successful status are polled, since the run completes
            // asynchronously.
            Assert.True(WaitFor(() => File.Exists(ran), done => done));
            Assert.Equal(TaskStatus.Successful, WaitFor(() => StatusOf("Run now"), status => status == TaskStatus.Successful));
            Assert.True((DateTime)Task("Run now")["LastTimeTaskRun"] >= start);
            // Running an unknown name is refused with InvalidArgument.
            Assert.Equal(Status.InvalidArgument, Run("No such task"));
            File.Delete(ran);
        }

        [Fact]
        public void ATaskWhoseProgramWasChangedOutsideIsReportedAsTampered()
        {
            Schedule("Guarded", TaskFrequency.Weekly, DayOfWeek.Monday, 8);
            var folder = Scheduler();
            var definition = folder.GetTask("Guarded").Definition;
            // Re-registers the same task with a different program path from outside the service,
            // which the service must detect.
            definition.Actions.OfType<IExecAction>().Single().Path = "/bin/false";
            folder.RegisterTaskDefinition("Guarded", definition, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_SERVICE_ACCOUNT, null);

            // Detection is asynchronous, so the test polls for this task's TamperedTaskError
            // message, after which the task reports PcCorrupted.
            Assert.NotNull(WaitFor(() => Message(MessagesId.TamperedTaskError, "Guarded"), message => message != null));
            Assert.Equal(TaskStatus.PcCorrupted, StatusOf("Guarded"));
        }

        [Fact]
        public void AFailedRunIsAMessageThatIsIgnoredAndRepaired()
        {
            var fixedFlag = Path.Combine(Path.GetTempPath(), "evlevia-fixed-" + Guid.NewGuid());
            // The command succeeds only once the flag file exists, so the first run fails and the
            // repair run after the file is created succeeds.
            Schedule("Flaky", TaskFrequency.Daily, DayOfWeek.Sunday, 23, "/bin/sh", "-c \"test -e " + fixedFlag + "\"");
            Run("Flaky");
            var failed = WaitFor(() => Message(MessagesId.TaskError, "Flaky"), message => message != null);
            Assert.Equal(SeverityLevel.Critical, failed.EventSeverityLevel);
            Assert.True(failed.NeedRepair);
            // Titles and repair actions are shown as they stand, so none holds an unfilled placeholder.
            Assert.All(new[] { Message(MessagesId.ProtectionChanged, "Flaky").EventTitle, failed.EventTitle, failed.RepairAction },
                       text => Assert.DoesNotContain("{", text));
            Assert.Equal(TaskStatus.Failed, StatusOf("Flaky"));

            // Ignoring the message sets the task's Ignore property.
            _client.IgnoreMessage(failed, true);
            Assert.True((bool)Task("Flaky")["Ignore"]);

            File.WriteAllText(fixedFlag, "");
            _client.Repair(failed);
            Assert.Equal(TaskStatus.Successful, WaitFor(() => StatusOf("Flaky"), status => status == TaskStatus.Successful));
            // The message stays in the history, no longer offering a repair.
            Assert.False(WaitFor(() => Message(MessagesId.TaskError, "Flaky").NeedRepair, needRepair => !needRepair));
            File.Delete(fixedFlag);
        }

        [Fact]
        public void TheTasksOfARegisteredThirdPartyApplicationAreListed()
        {
            string guid;
            string password;
            // A throwaway 2048-bit key pair. Its public half registers the application and its
            // private half decrypts the issued password, with OAEP padding since true is passed.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var result = Invoke("RegisterIsvApplication", "servicePassword", Password.ToCharArray(), "applicationRequest", Serializer.SerializeObject(rsa.ExportParameters(false)));
                var info = (EncryptedApplicationRegistrationInfo)Serializer.DeserializeObject((string)result["registrationInfo"], typeof(EncryptedApplicationRegistrationInfo));
                guid = info.Guid;
                password = Encoding.UTF8.GetString(rsa.Decrypt(info.EncryptedPassword, true));
            }
            var icon = Path.Combine(Path.GetTempPath(), "evlevia-hc-icon.png");
            // An 8x8 PNG serves as every image of the tile.
            using (var bitmap = new System.Drawing.Bitmap(8, 8))
                bitmap.Save(icon, System.Drawing.Imaging.ImageFormat.Png);
            var request = new ApplicationRegistrationRequest
            {
                UIApp = new IsvUIApplication { ApplicationName = "Gamma", LargeImage = icon, DescriptionImage = icon, LaunchCommand = "/bin/true",
                                               Description = "Gamma tile", DescriptionLinkUri = "http://localhost/gamma" }
            };
            // The task sets only its frequency, with no day or hour.
            request.IsvHealthCenterData.TasksData.Add(new IsvTaskData { Name = "Gamma scan", ExecutionCommandPath = "/bin/true", TaskFrequency = IsvTaskFrequency.Weekly });
            // The application authenticates with its own id and decrypted password, not with the
            // service password.
            Assert.Equal(Status.Success, Call("SetIsvApplication", "isvPassword", password.ToCharArray(), "applicationId", guid, "applicationRequest", Serializer.SerializeObject(request)));

            var task = Task("Gamma scan");
            Assert.Equal((int)TaskType.ISV, Convert.ToInt32(task["TaskType"]));
            Assert.Equal(guid, (string)task["Guid"]);
            Assert.Equal((int)TaskFrequency.Weekly, Convert.ToInt32(task["TaskFrequency"]));
            // ISV tasks run at the hour of the first selected task: the recommended ones at noon.
            Assert.Equal(12 * 60, Convert.ToInt32(task["TimeOfDayInMinutes"]));
            // The task is also registered in the scheduler under its name.
            Assert.NotNull(Scheduler().GetTask("Gamma scan"));
        }

        [Fact]
        public void UnconfiguringTheServiceRemovesTheTaskFolder()
        {
            // Precondition: enrollment left tasks in the folder, so the folder's removal can be
            // observed.
            Assert.NotEmpty(Scheduler().GetTasks(1).Cast<IRegisteredTask>());
            _client.UnconfigureService(Secure(Password));
            // Once the service is unconfigured, opening the folder fails and the health center
            // reports Unsupported.
            Assert.Throws<FileNotFoundException>(() => Scheduler());
            Assert.Equal((int)TaskStatus.Unsupported, Convert.ToInt32(Instances("EVLEVIA_HealthCenter").Single()["ConfigurationStatus"]));
        }
    }
}
