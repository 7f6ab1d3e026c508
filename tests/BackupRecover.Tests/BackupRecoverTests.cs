/*
 * Exercises the backup service piece end to end. xUnit builds a new instance per test, so each
 * test gets its own RunningService. The constructor first deletes the Windows Backup task and
 * every task in the health center's scheduler folder. Dispose stops the service and deletes the
 * backup task again. Tests read the piece's state through the WmiBackupRecover client class and
 * CallOn, change Windows Backup by editing its scheduled task directly, and poll with WaitFor
 * where the service reacts on its own. Parallel runs are turned off for the assembly because the
 * tests share one machine-wide scheduler, registry and service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using TaskScheduler;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using ServiceManagerClient = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;
using WmiBackupRecover = Intel.EVLEVIA.BackupRecover.Common.WMI.BackupRecover;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.BackupRecover.Tests
{
    /// <summary>
    /// The backup piece's jobs through EVLEVIA_BackupRecover (with the applet's client class) from
    /// this process, on the service started under mono-service on a clear data folder; the Windows
    /// Backup task is the stand-in scheduler's, File History's log Mono's event log.
    /// </summary>
    public sealed class BackupRecoverTests : IDisposable
    {
        /// <summary>
        /// This is the full path of Windows Backup's automatic task, looked up from the scheduler's
        /// root folder.
        /// </summary>
        internal const string BackupTaskPath = @"\Microsoft\Windows\WindowsBackup\AutomaticBackup";
        /// <summary>
        /// The log that WriteFileHistoryEvent writes to, under the source
        /// Microsoft-Windows-FileHistory-Core.
        /// </summary>
        private const string FileHistoryLog = "Microsoft-Windows-FileHistory-Core/WHC";

        private readonly RunningService _service;

        public BackupRecoverTests()
        {
            // The scheduler's folder is the machine's: the tasks of earlier runs go first.
            DeleteBackupTask();
            // A missing tasks folder raises FileNotFoundException, which only means there is
            // nothing to clear.
            try
            {
                var folder = Scheduler().GetFolder(WindowsTaskSchedulerTask.TasksFolder);
                foreach (IRegisteredTask task in folder.GetTasks(1))
                    folder.DeleteTask(task.Name, 0);
            }
            catch (FileNotFoundException)
            {
            }
            _service = new RunningService();
            // Tests start only once the piece has logged that it started, so its WMI classes
            // answer from the first call.
            _service.WaitForLog("Started Intel.EVLEVIA.BackupRecover.Service.BackupRecoverServicePiece");
        }

        public void Dispose()
        {
            _service.Dispose();
            // A Windows Backup left on would become a health center task of the next service.
            DeleteBackupTask();
        }

        internal static ITaskService Scheduler()
        {
            ITaskService service = new TaskScheduler.TaskScheduler();
            // Null arguments connect to the local machine as the current user.
            service.Connect(null, null, null, null);
            return service;
        }

        internal static IRegisteredTask BackupTask()
        {
            return Scheduler().GetFolder(@"\").GetTask(BackupTaskPath);
        }

        internal static void DeleteBackupTask()
        {
            try
            {
                // A missing task raises FileNotFoundException, which is ignored, so this can run
                // whether or not a test created the task.
                Scheduler().GetFolder(@"\").DeleteTask(BackupTaskPath, 0);
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// Turns Windows Backup on, weekly at the hour, as its own setup does.
        /// </summary>
        internal static void SetUpWindowsBackup(DayOfWeek day, int hour)
        {
            // Schedules through the product's own WindowsBackupRestoreTask. The tests then expect
            // to find the task at BackupTaskPath.
            new WindowsBackupRestoreTask(new TaskData
            {
                Name = "AutomaticBackup", TaskType = TaskType.WindowsBackupRestore, TaskFrequency = TaskFrequency.Weekly,
                DayOfWeek = day, TimeOfDay = TimeSpan.FromHours(hour)
            }, EvleviaLogger.Instance).ScheduleTask();
        }

        private static WmiBackupRecover Backup()
        {
            // Single throws unless the piece exposes exactly one instance.
            return WmiBackupRecover.GetInstances().Single();
        }

        private static BackupRecoverConfigurationState WaitForState(BackupRecoverConfigurationState state)
        {
            // Polls Backup().State until it equals the wanted state, and gives back the value read
            // when that held.
            return (BackupRecoverConfigurationState)WaitFor(() => Backup().State, current => current == (int)state);
        }

        /// <summary>
        /// The backup task as the health center lists it; null when it has none.
        /// </summary>
        private static ManagementBaseObject HealthCenterTask()
        {
            // Picks the health center's one task of the Windows Backup type. SingleOrDefault gives
            // null when there is none and throws when there are two.
            using (var tasks = new ManagementClass(@"root\SynoLor:EVLEVIA_HealthCenterTasks"))
                return tasks.GetInstances().Cast<ManagementBaseObject>().SingleOrDefault(task => Convert.ToInt32(task["TaskType"]) == (int)TaskType.WindowsBackupRestore);
        }

        [Fact]
        public void BeforeTheServiceIsConfiguredConfigureAndStartFileHistoryAreRefused()
        {
            // WaitForLog returns the logged line; the registration line carries the piece's
            // localized name.
            Assert.Contains("Registered " + LocalizedMessages.GetMessage(MessagesId.Name), _service.WaitForLog("Registered"));
            // Before Enroll, both Configure and StartFileHistory are refused with
            // ServiceNotConfigured.
            Assert.Equal((int)Status.ServiceNotConfigured, WmiBackupRecover.Configure());
            Assert.Equal(Status.ServiceNotConfigured, CallOn("EVLEVIA_BackupRecover", "StartFileHistory", "servicePassword", Password.ToCharArray()));
            var backup = Backup();
            Assert.Equal(BackupRecoverConfigurationState.NotConfigured, (BackupRecoverConfigurationState)backup.State);
            Assert.Equal(TaskStatus.TaskDisabled, (TaskStatus)backup.Status);
        }

        [Fact]
        public void TheBackupStateScheduleRunsAndTargetAreRead()
        {
            // Creates the registry value the piece reports as WindowsBackupTarget, checked near
            // the end of this test.
            using (var target = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\WindowsBackup\ScheduleParams\TargetDevice"))
                target.SetValue("PresentableName", "Office NAS");
            SetUpWindowsBackup(DayOfWeek.Wednesday, 19);
            Enroll();
            // Windows Backup was set up before enrolment, so the piece finds it and reaches
            // ConfiguredInTheOffice without Configure.
            Assert.Equal(BackupRecoverConfigurationState.ConfiguredInTheOffice, WaitForState(BackupRecoverConfigurationState.ConfiguredInTheOffice));

            // The scheduler keeps whole seconds: a run counts once it is later than the schedule.
            System.Threading.Thread.Sleep(1100);
            // Start is taken one second back. A run at 12:00:05.7 is kept as 12:00:05, which still
            // lies after a start of 12:00:04.7.
            var start = DateTime.Now.AddSeconds(-1);
            BackupTask().Run(null);
            // Windows Backup's program is not on this machine: the run fails.
            var backup = WaitFor(Backup, current => current.Status == (int)TaskStatus.Failure);
            Assert.Equal(TaskStatus.Failure, (TaskStatus)backup.Status);
            Assert.InRange(backup.LastTimeTaskRun, start, DateTime.Now);
            Assert.Equal(TaskFrequency.Weekly, (TaskFrequency)backup.ScheduledInterval);
            Assert.Equal(DayOfWeek.Wednesday, (DayOfWeek)backup.ScheduledDayOfWeek);
            // The schedule's time of day is in whole hours here, whereas the health center task
            // keeps minutes.
            Assert.Equal(19, backup.ScheduledTimeOfDay);
            Assert.Equal(DayOfWeek.Wednesday, backup.NextTimeScheduled.DayOfWeek);
            Assert.Equal(TimeSpan.FromHours(19), backup.NextTimeScheduled.TimeOfDay);
            // The next run is on the scheduled weekday and hour, and within a week from now.
            Assert.InRange(backup.NextTimeScheduled, DateTime.Now, DateTime.Now.AddDays(7));
            Assert.Equal("Office NAS", backup.WindowsBackupTarget);
            Assert.Null(backup.ExternalBackupTarget);
        }

        [Fact]
        public void ConfiguringInTheOfficeThenSettingUpWindowsBackupMakesItAHealthCenterTask()
        {
            Enroll();
            // After Enroll alone, the backup task exists but is disabled, so the piece stays
            // NotConfigured.
            Assert.False(BackupTask().Enabled);
            Assert.Equal(BackupRecoverConfigurationState.NotConfigured, (BackupRecoverConfigurationState)Backup().State);

            // Configure returns 0 and moves the piece in-office, yet no health center task appears
            // until Windows Backup is scheduled.
            Assert.Equal(0, WmiBackupRecover.Configure());
            Assert.Equal(BackupRecoverConfigurationState.ConfiguredInTheOffice, (BackupRecoverConfigurationState)Backup().State);
            Assert.Null(HealthCenterTask());

            SetUpWindowsBackup(DayOfWeek.Friday, 20);
            // The service notices the new schedule on its own, so the test waits for the task
            // instead of reading it once.
            var task = WaitFor(HealthCenterTask, found => found != null);
            Assert.Equal(LocalizedMessages.GetMessage(MessagesId.WindowsBackupSchedulingTitle), (string)task["Name"]);
            Assert.Equal((int)TaskFrequency.Weekly, Convert.ToInt32(task["TaskFrequency"]));
            Assert.Equal((int)DayOfWeek.Friday, Convert.ToInt32(task["DayOfWeek"]));
            // Minutes after midnight: 20 hours gives 1200.
            Assert.Equal(20 * 60, Convert.ToInt32(task["TimeOfDayInMinutes"]));
        }

        [Fact]
        public void DisablingWindowsBackupOutsideUnconfiguresItAndEnablingItConfiguresItAgain()
        {
            SetUpWindowsBackup(DayOfWeek.Monday, 21);
            Enroll();
            WaitForState(BackupRecoverConfigurationState.ConfiguredInTheOffice);
            Assert.NotNull(WaitFor(HealthCenterTask, found => found != null));

            // Each new state announces the application's status as a message event.
            var announced = new List<EvleviaMessage>();
            // Only messages for the backup application's id are delivered. The watcher is started
            // before the task is disabled so that the announcement is not missed.
            using (var watcher = new MessageEventWatcherImpl(BackupRecoverImpl.ApplicationId.ToString()))
            {
                // The handler may run on another thread while the polling lambda below reads the
                // list, so both sides lock it.
                watcher.EventArrived += message => { lock (announced) announced.Add(message); };
                watcher.Start();
                // Windows Backup is turned off through the scheduler, not through the service.
                BackupTask().Enabled = false;
                Assert.Equal(BackupRecoverConfigurationState.NotConfigured, WaitForState(BackupRecoverConfigurationState.NotConfigured));
                Assert.Null(WaitFor(HealthCenterTask, found => found == null));
                var status = WaitFor(() => { lock (announced) return announced.FirstOrDefault(); }, message => message != null);
                Assert.Equal(SeverityLevel.Info, status.EventSeverityLevel);
            }

            BackupTask().Enabled = true;
            Assert.Equal(BackupRecoverConfigurationState.ConfiguredInTheOffice, WaitForState(BackupRecoverConfigurationState.ConfiguredInTheOffice));
            Assert.NotNull(WaitFor(HealthCenterTask, found => found != null));
        }

        [Fact]
        public void StartingFileHistoryMovesToItsStateWhichOutlastsARestart()
        {
            Enroll();
            // A wrong password gives AccessDenied; only the right one changes the state.
            Assert.Equal(Status.AccessDenied, CallOn("EVLEVIA_BackupRecover", "StartFileHistory", "servicePassword", "wrong".ToCharArray()));
            Assert.Equal(Status.Success, CallOn("EVLEVIA_BackupRecover", "StartFileHistory", "servicePassword", Password.ToCharArray()));
            Assert.Equal(BackupRecoverConfigurationState.ConfiguredFileHistory, (BackupRecoverConfigurationState)Backup().State);

            // The state is read again from a restarted service, so it must have been stored, not
            // only held in memory.
            _service.Restart();
            Assert.Equal(BackupRecoverConfigurationState.ConfiguredFileHistory, (BackupRecoverConfigurationState)Backup().State);
        }

        [Fact]
        public void TheLastFileHistoryRunOfAUserIsReadFromItsLog()
        {
            // A random user SID keeps entries that earlier runs left in the same log from
            // matching.
            var sid = "S-1-5-21-" + new Random().Next(100000, 999999) + "-1001";
            var completed = WriteFileHistoryEvent(sid, 767);
            // The pause gives the later entries a different time, so picking the wrong entry would
            // fail the assertion.
            System.Threading.Thread.Sleep(20);
            WriteFileHistoryEvent(sid, 768);
            WriteFileHistoryEvent("S-1-5-21-1-1002", 767);

            // The 767 entry's time is returned, although a 768 entry of the same user and a 767
            // entry of another user were written later.
            Assert.Equal(completed, WmiBackupRecover.GetLastTimeFileHistoryRun(sid));
            // A user with no entries gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, WmiBackupRecover.GetLastTimeFileHistoryRun("S-1-5-21-0-0"));
        }

        /// <summary>
        /// Writes File History's event of a state change of the user's backup to the service's
        /// event log, as its XML; returns the time the log gave it.
        /// </summary>
        private static DateTime WriteFileHistoryEvent(string sid, int stateId)
        {
            // Points Mono's event log at a folder under the temp path. This must be set before the
            // EventLog below is created.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "evlevia-eventlog"));
            // The event's XML carries EventID 201, the user's SID in Security UserID and the state
            // in the hc_stateid data item.
            var xml = "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><Provider Name=\"Microsoft-Windows-FileHistory-Core\"/>"
                      + "<EventID>201</EventID><Security UserID=\"" + sid + "\"/></System><EventData><Data Name=\"hc_stateid\">" + stateId + "</Data></EventData></Event>";
            using (var log = new EventLog(FileHistoryLog, ".", "Microsoft-Windows-FileHistory-Core"))
            {
                // The XML travels as the entry's raw data, encoded as UTF-8 bytes.
                log.WriteEntry("File History " + stateId, EventLogEntryType.Information, 201, 0, Encoding.UTF8.GetBytes(xml));
                // The last entry of the log is taken as the one just written.
                return log.Entries.Cast<EventLogEntry>().Last().TimeGenerated;
            }
        }

        [Fact]
        public void TheBackupPartitionInfoProposesAFreeDriveLetter()
        {
            char candidate, letter;
            long size;
            // The call returns 0 and reports the current letter, a proposed letter and the space
            // for a new partition.
            Assert.Equal(0, WmiBackupRecover.GetBackupPartitionInfo(out candidate, out letter, out size));
            // No backup partition was made; this machine's drives take no letters, and none is
            // NTFS, so there is no room for a new partition.
            Assert.Equal('\0', letter);
            Assert.Equal('a', candidate);
            Assert.Equal(0, size);
        }

        [Fact]
        public void UnconfiguringTheServiceTakesTheBackupBackToNotConfigured()
        {
            SetUpWindowsBackup(DayOfWeek.Tuesday, 18);
            Enroll();
            WaitForState(BackupRecoverConfigurationState.ConfiguredInTheOffice);
            Assert.NotNull(WaitFor(HealthCenterTask, found => found != null));

            // Unconfiguring takes effect before the call returns: the state and the health center
            // task are checked at once, without WaitFor.
            new ServiceManagerClient().UnconfigureService(Secure(Password));
            Assert.Equal(BackupRecoverConfigurationState.NotConfigured, (BackupRecoverConfigurationState)Backup().State);
            Assert.Null(HealthCenterTask());
            // Windows Backup itself stays as its user set it.
            Assert.True(BackupTask().Enabled);
        }
    }
}
