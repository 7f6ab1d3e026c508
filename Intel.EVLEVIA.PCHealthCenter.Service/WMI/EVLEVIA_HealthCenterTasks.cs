using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.PCHealthCenter.Service.WMI
{
    /// <summary>
    /// One instance per task of the health center, keyed by Name: what the health center UI loads.
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_HealthCenterTasks", Singleton = false)]
    public class EVLEVIA_HealthCenterTasks : WmiImportedBase<HealthCenterWmiImports>
    {
        [ManagementBind]
        public EVLEVIA_HealthCenterTasks([ManagementName("Name")] string name)
        {
            Name = name;
        }

        [ManagementKey]
        public string Name { get; set; }

        [ManagementProbe]
        public int TaskType { get; set; }

        /// <summary>
        /// The TaskStatus the UI shows (see Displayed).
        /// </summary>
        [ManagementProbe]
        public int Status { get; set; }

        /// <summary>
        /// The user ignores the alert of the shown status.
        /// </summary>
        [ManagementProbe]
        public bool Ignore { get; set; }

        [ManagementProbe]
        public bool IsSelected { get; set; }

        [ManagementProbe]
        public int TaskFrequency { get; set; }

        [ManagementProbe]
        public int DayOfWeek { get; set; }

        [ManagementProbe]
        public int TimeOfDayInMinutes { get; set; }

        [ManagementProbe]
        public DateTime LastTimeTaskRun { get; set; }

        [ManagementProbe]
        public DateTime NextTimeScheduled { get; set; }

        [ManagementProbe]
        public string ExecutionCommand { get; set; }

        [ManagementProbe]
        public string ExecutionCommandArguments { get; set; }

        /// <summary>
        /// The ISV application's id for its tasks; empty for the others.
        /// </summary>
        [ManagementProbe]
        public string Guid { get; set; }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_HealthCenterTasks> Enumerate()
        {
            try
            {
                return Imports.HealthCenter.EnumerateTasks().Select(task =>
                {
                    TaskStatus status = Displayed(task);
                    var instance = FromData(task.TaskData);
                    instance.Status = (int)status;
                    instance.Ignore = status == TaskStatus.Failed ? task.TaskData.IgnoreFailure
                                      : status == TaskStatus.Incomplete ? task.TaskData.IgnoreIncomplete
                                      : (status == TaskStatus.Misconfigured || status == TaskStatus.NotConfigured) && task.TaskData.IgnoreMisconfiguration;
                    instance.LastTimeTaskRun = task.LastTimeTaskRun;
                    instance.NextTimeScheduled = task.NextTimeScheduled;
                    return instance;
                }).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        internal static EVLEVIA_HealthCenterTasks FromData(TaskData data)
        {
            return new EVLEVIA_HealthCenterTasks(data.Name)
            {
                TaskType = (int)data.TaskType,
                IsSelected = data.IsSelected,
                TaskFrequency = (int)data.TaskFrequency,
                DayOfWeek = (int)data.DayOfWeek,
                TimeOfDayInMinutes = (int)data.TimeOfDay.TotalMinutes,
                ExecutionCommand = data.ExecutionCommand,
                ExecutionCommandArguments = data.ExecutionCommandArguments,
                Guid = data.Guid ?? string.Empty
            };
        }

        /// <summary>
        /// The task's state in the UI's terms: PcCorrupted when its program was changed outside,
        /// NotConfigured when the scheduler lacks it, Misconfigured when the scheduler holds it
        /// otherwise than scheduled (or can't be read), then Running, Failed (the last run gave an
        /// error), Incomplete (a due run was missed), Successful, or Configured (not run yet).
        /// </summary>
        private static TaskStatus Displayed(HealthCenterTaskBase task)
        {
            TaskStatus state = task.State;
            if (!task.CheckTaskSignature())
            {
                return TaskStatus.PcCorrupted;
            }
            if (state == TaskStatus.NotConfigured)
            {
                return state;
            }
            if (state == TaskStatus.CannotConfigure || !task.IsConfigurationConsistent)
            {
                return TaskStatus.Misconfigured;
            }
            switch (state)
            {
                case TaskStatus.Success:
                    return TaskStatus.Successful;
                case TaskStatus.Failure:
                    return TaskStatus.Failed;
                case TaskStatus.Unsuccessful:
                    return TaskStatus.Incomplete;
                default:
                    return state;
            }
        }
    }

    /// <summary>
    /// The tasks the health center recommends, keyed by Name: what the health center UI restores
    /// as defaults (saved through EVLEVIA_HealthCenter.ScheduleTask).
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_HealthCenterDefaultTasks", Singleton = false)]
    public class EVLEVIA_HealthCenterDefaultTasks : WmiImportedBase<HealthCenterWmiImports>
    {
        [ManagementBind]
        public EVLEVIA_HealthCenterDefaultTasks([ManagementName("Name")] string name)
        {
            Name = name;
        }

        [ManagementKey]
        public string Name { get; set; }

        [ManagementProbe]
        public int TaskType { get; set; }

        [ManagementProbe]
        public bool IsSelected { get; set; }

        [ManagementProbe]
        public int TaskFrequency { get; set; }

        [ManagementProbe]
        public int DayOfWeek { get; set; }

        [ManagementProbe]
        public int TimeOfDayInMinutes { get; set; }

        [ManagementProbe]
        public string ExecutionCommand { get; set; }

        [ManagementProbe]
        public string ExecutionCommandArguments { get; set; }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_HealthCenterDefaultTasks> Enumerate()
        {
            return DefaultTasks.Get().Select(data => new EVLEVIA_HealthCenterDefaultTasks(data.Name)
            {
                TaskType = (int)data.TaskType,
                IsSelected = data.IsSelected,
                TaskFrequency = (int)data.TaskFrequency,
                DayOfWeek = (int)data.DayOfWeek,
                TimeOfDayInMinutes = (int)data.TimeOfDay.TotalMinutes,
                ExecutionCommand = data.ExecutionCommand,
                ExecutionCommandArguments = data.ExecutionCommandArguments
            }).ToList();
        }
    }
}
