/*
 * Talks to the health center service over WMI for the applet. Load and LoadDefaults read task
 * instances through Read, which fills HealthCenterConfigurationItems and takes the shared day and
 * time from them. Save and RunTask call methods of EVLEVIA_HealthCenter through Invoke, which
 * sends the service password and turns a non-success return code into a
 * CommunicationLayerException. Every call opens its own ManagementClass and disposes it before
 * returning, so no WMI state is held between calls.
 */
namespace Intel.EVLEVIA.PCHealthCenter.UI
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Management;
    using System.Security;
    using Intel.EVLEVIA.Common.Contracts;
    using Intel.EVLEVIA.PCHealthCenter.Common;
    using Intel.EVLEVIA.ServiceManager.Common;
    using Intel.EVLEVIA.Utils;

    /// <summary>
    /// The health center service as the applet reaches it: the WMI classes EVLEVIA_HealthCenter
    /// (configuration status, ScheduleTask, RunTask), EVLEVIA_HealthCenterTasks (the tasks kept)
    /// and EVLEVIA_HealthCenterDefaultTasks (the recommended ones) of root\SynoLor.
    /// </summary>
    [Export(typeof(IHealthCenterService))]
    internal class HealthCenterService : IHealthCenterService
    {
        private const string HealthCenterPath = @"root\SynoLor:EVLEVIA_HealthCenter";
        private const string TasksPath = @"root\SynoLor:EVLEVIA_HealthCenterTasks";
        private const string DefaultTasksPath = @"root\SynoLor:EVLEVIA_HealthCenterDefaultTasks";

        [ImportingConstructor]
        public HealthCenterService(ApplicationModel application)
        {
            // MEF supplies the ApplicationModel export here; the property exposes it only through
            // the IApplicationModel interface.
            Application = application;
        }

        public IApplicationModel Application { get; private set; }

        public HealthCenterConfiguration Load()
        {
            bool isConfigured;
            using (var healthCenter = new ManagementClass(HealthCenterPath))
            {
                var instance = healthCenter.GetInstances().Cast<ManagementBaseObject>().FirstOrDefault();
                // Only the first instance is read. With no instance, or with a ConfigurationStatus
                // other than TaskStatus.Success, the configuration counts as not configured.
                isConfigured = instance != null && Convert.ToInt32(instance["ConfigurationStatus"]) == (int)TaskStatus.Success;
            }
            // This lambda sets only the per-task status and run times that kept tasks carry; Read
            // fills every other field.
            var configuration = Read(TasksPath, task => new HealthCenterConfigurationItem
            {
                Status = (TaskStatus)Convert.ToInt32(task["Status"]),
                Ignore = (bool)task["Ignore"],
                LastTimeTaskRun = (DateTime)task["LastTimeTaskRun"],
                NextTimeScheduled = (DateTime)task["NextTimeScheduled"]
            });
            configuration.IsConfigured = isConfigured;
            return configuration;
        }

        /// <summary>
        /// The recommended tasks, not scheduled yet.
        /// </summary>
        public HealthCenterConfiguration LoadDefaults()
        {
            // Only Status is set here. Read fills the remaining fields from the default instances,
            // so no status or run times come from the service.
            return Read(DefaultTasksPath, task => new HealthCenterConfigurationItem { Status = TaskStatus.Not_Scheduled });
        }

        /// <summary>
        /// Schedules each task with EVLEVIA_HealthCenter.ScheduleTask at the day and time given.
        /// </summary>
        public void Save(HealthCenterConfiguration configuration, SecureString password)
        {
            foreach (var item in configuration.Items)
            {
                // Every item is sent with the configuration's shared DayOfWeek and TimeOfDay, not
                // its own, and the time goes in whole minutes (02:30 gives 150). A null IsSelected
                // is sent as false. A failing call throws, so the items after it are not sent.
                Invoke("ScheduleTask", password, "name", item.Name, "taskType", (int)item.TaskType,
                       "taskFrequency", (int)item.RunInterval, "dayOfWeek", (int)configuration.DayOfWeek,
                       "timeOfDayInMinutes", (int)configuration.TimeOfDay.TotalMinutes, "isSelected", item.IsSelected == true,
                       "executionCommand", item.ExecutionCommand, "executionCommandArguments", item.ExecutionCommandArguments);
            }
        }

        public void RunTask(string name, SecureString password)
        {
            Invoke("RunTask", password, "name", name);
        }

        /// <summary>
        /// The tasks of a class in the order the service gives them, the schedule from the first
        /// selected one (else the first).
        /// </summary>
        private static HealthCenterConfiguration Read(string classPath, Func<ManagementBaseObject, HealthCenterConfigurationItem> create)
        {
            using (var tasks = new ManagementClass(classPath))
            {
                // ToList runs the lazy Select inside the using, before the ManagementClass is
                // disposed. SortOrder records the service's order as 0, 1, 2 and so on.
                var items = tasks.GetInstances().Cast<ManagementBaseObject>().Select((task, index) =>
                {
                    var item = create(task);
                    item.Name = (string)task["Name"];
                    item.TaskType = (TaskType)Convert.ToInt32(task["TaskType"]);
                    item.IsSelected = (bool)task["IsSelected"];
                    item.RunInterval = (TaskFrequency)Convert.ToInt32(task["TaskFrequency"]);
                    item.DayOfWeek = (DayOfWeek)Convert.ToInt32(task["DayOfWeek"]);
                    // Minutes are turned back into a TimeSpan, so 150 gives 02:30.
                    item.TimeOfDay = TimeSpan.FromMinutes(Convert.ToInt32(task["TimeOfDayInMinutes"]));
                    item.ExecutionCommand = (string)task["ExecutionCommand"];
                    item.ExecutionCommandArguments = (string)task["ExecutionCommandArguments"];
                    item.SortOrder = index;
                    return item;
                }).ToList();
                var configuration = new HealthCenterConfiguration { Items = items };
                // With no tasks at all, the configuration's DayOfWeek and TimeOfDay keep their
                // defaults.
                var schedule = items.FirstOrDefault(item => item.IsSelected == true) ?? items.FirstOrDefault();
                if (schedule != null)
                {
                    configuration.DayOfWeek = schedule.DayOfWeek;
                    configuration.TimeOfDay = schedule.TimeOfDay;
                }
                return configuration;
            }
        }

        /// <summary>
        /// Calls a method of EVLEVIA_HealthCenter with the service password and the other
        /// parameters as name, value pairs; a return code other than success throws.
        /// </summary>
        private static void Invoke(string method, SecureString password, params object[] namesAndValues)
        {
            using (var healthCenter = new ManagementClass(HealthCenterPath))
            {
                var inParameters = healthCenter.GetMethodParameters(method);
                // Every EVLEVIA_HealthCenter method gets the password under the same parameter
                // name, as the char array SecurityUtils.ToCharArray returns.
                inParameters["servicePassword"] = SecurityUtils.ToCharArray(password);
                // Names sit at even positions with their values right after them, so ("name", "x")
                // sets inParameters["name"] to "x".
                for (var i = 0; i < namesAndValues.Length; i += 2)
                {
                    inParameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
                }
                // ReturnValue is converted to Status before the comparison, so every code other
                // than Success throws.
                var status = (Status)Convert.ToInt32(healthCenter.InvokeMethod(method, inParameters, null)["ReturnValue"]);
                if (status != Status.Success)
                {
                    throw new CommunicationLayerException(status);
                }
            }
        }
    }
}
