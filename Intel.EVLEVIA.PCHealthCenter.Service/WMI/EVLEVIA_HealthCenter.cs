using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.PCHealthCenter.Service.WMI
{
    /// <summary>
    /// The health center's configuration status, and its tasks' scheduling: what the health
    /// center UI saves (one ScheduleTask per task) and runs.
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_HealthCenter", Singleton = false)]
    public class EVLEVIA_HealthCenter : WmiImportedBase<HealthCenterWmiImports>
    {
        private const string ComponentVersion = "1.0.0";
        private const int InvalidArgument = -2146893822;

        [ManagementBind]
        public EVLEVIA_HealthCenter([ManagementName("Version")] string version)
        {
        }

        [ManagementKey]
        public string Version
        {
            get { return ComponentVersion; }
        }

        /// <summary>
        /// A TaskStatus: Success once the tasks' wake alarms are set, NotConfigured, or Unsupported
        /// after an unconfigure.
        /// </summary>
        [ManagementProbe]
        public int ConfigurationStatus
        {
            get;
            set;
        }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_HealthCenter> Enumerate()
        {
            try
            {
                return new List<EVLEVIA_HealthCenter>
                {
                    new EVLEVIA_HealthCenter(ComponentVersion) { ConfigurationStatus = (int)Imports.HealthCenter.ConfigurationStatus }
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Schedules a task (TaskFrequency.Disable removes it from the health center and disables
        /// it in the scheduler). Needs the service password.
        /// </summary>
        [ManagementTask]
        public static int ScheduleTask(char[] servicePassword, string name, int taskType, int taskFrequency, int dayOfWeek,
                                       int timeOfDayInMinutes, bool isSelected, string executionCommand, string executionCommandArguments)
        {
            if (string.IsNullOrWhiteSpace(name) || !Enum.IsDefined(typeof(TaskType), taskType) || !Enum.IsDefined(typeof(TaskFrequency), taskFrequency)
                || !Enum.IsDefined(typeof(DayOfWeek), dayOfWeek) || timeOfDayInMinutes < 0 || timeOfDayInMinutes >= 24 * 60)
            {
                return InvalidArgument;
            }

            var taskData = new TaskData
            {
                Name = name,
                TaskType = (TaskType)taskType,
                TaskFrequency = (TaskFrequency)taskFrequency,
                DayOfWeek = (DayOfWeek)dayOfWeek,
                TimeOfDay = TimeSpan.FromMinutes(timeOfDayInMinutes),
                IsSelected = isSelected,
                ExecutionCommand = executionCommand,
                ExecutionCommandArguments = executionCommandArguments
            };
            return SafeRunWmiTask(() => Imports.HealthCenter.ScheduleTask(taskData), SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), true);
        }

        /// <summary>
        /// Runs one of the health center's tasks now. Needs the service password.
        /// </summary>
        [ManagementTask]
        public static int RunTask(char[] servicePassword, string name)
        {
            return SafeRunWmiTask(() =>
            {
                HealthCenterTaskBase task = Imports.HealthCenter.EnumerateTasks().FirstOrDefault(t => t.Name == name);
                if (task == null)
                {
                    throw new ArgumentException("No health center task is named " + name);
                }
                if (!task.Run())
                {
                    throw new InvalidOperationException("The task " + name + " did not start.");
                }
            }, SecurityUtilsUnsafe.ConvertToSecureString(servicePassword), true);
        }
    }
}
