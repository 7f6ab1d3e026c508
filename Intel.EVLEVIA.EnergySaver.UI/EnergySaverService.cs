namespace Intel.EVLEVIA.EnergySaver.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Management;
    using Intel.EVLEVIA.EnergySaver.Common;
    using Intel.EVLEVIA.ServiceManager.Common;

    /// <summary>
    /// The energy saver service as the applet reaches it: the WMI classes EVLEVIA_EnergySaver
    /// (configuration status, ScheduleTask) and EVLEVIA_EnergySaverTasks (the stored days) of
    /// root\SynoLor. Times cross WMI as minutes after midnight, below 0 for none.
    /// </summary>
    [Export(typeof(IEnergySaverService))]
    internal class EnergySaverService : IEnergySaverService
    {
        private const string EnergySaverPath = @"root\SynoLor:EVLEVIA_EnergySaver";
        private const string TasksPath = @"root\SynoLor:EVLEVIA_EnergySaverTasks";

        /// <summary>
        /// Minutes between two times offered in the schedule.
        /// </summary>
        internal const int TimeOfDayMinuteIncrements = 30;

        public EnergySaverConfiguration Load()
        {
            bool isConfigured;
            using (var energySaver = new ManagementClass(EnergySaverPath))
            {
                var instance = energySaver.GetInstances().Cast<ManagementBaseObject>().FirstOrDefault();
                isConfigured = instance != null && Convert.ToInt32(instance["ConfigurationStatus"]) == (int)ConfigurationStatus.Active;
            }

            using (var tasks = new ManagementClass(TasksPath))
            {
                return new EnergySaverConfiguration
                {
                    IsConfigured = isConfigured,
                    TimeOfDayMinuteIncrements = TimeOfDayMinuteIncrements,
                    Items = tasks.GetInstances().Cast<ManagementBaseObject>()
                                 .Select(task => new EnergySaverConfigurationItem
                                 {
                                     DayOfWeek = (DayOfWeek)Convert.ToInt32(task["DayOfWeek"]),
                                     IsSelected = (bool)task["IsSelected"],
                                     WakeTime = ToTime(Convert.ToDouble(task["WakeTimeOfDayInMinutes"])),
                                     SleepTime = ToTime(Convert.ToDouble(task["SleepTimeOfDayInMinutes"]))
                                 })
                                 .OrderBy(item => item.DayOfWeek)
                                 .ToList()
                };
            }
        }

        /// <summary>
        /// Seven days, none selected and without times: the service keeps no schedule of its own.
        /// </summary>
        public EnergySaverConfiguration LoadDefaults()
        {
            return new EnergySaverConfiguration
            {
                TimeOfDayMinuteIncrements = TimeOfDayMinuteIncrements,
                Items = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
                            .Select(day => new EnergySaverConfigurationItem { DayOfWeek = day })
                            .ToList()
            };
        }

        /// <summary>
        /// Schedules each day with EVLEVIA_EnergySaver.ScheduleTask; the days of one save share a
        /// submission id, so the service reports the save once.
        /// </summary>
        public void Save(EnergySaverConfiguration configuration)
        {
            var submissionId = Guid.NewGuid().ToString();
            using (var energySaver = new ManagementClass(EnergySaverPath))
            {
                foreach (var item in configuration.Items)
                {
                    var inParameters = energySaver.GetMethodParameters("ScheduleTask");
                    inParameters["IsSelected"] = item.IsSelected;
                    inParameters["DayOfWeek"] = (int)item.DayOfWeek;
                    inParameters["WakeTimeOfDayInMinutes"] = ToMinutes(item.WakeTime);
                    inParameters["SleepTimeOfDayInMinutes"] = ToMinutes(item.SleepTime);
                    inParameters["SubmissionID"] = submissionId;
                    var outParameters = energySaver.InvokeMethod("ScheduleTask", inParameters, null);
                    var status = (Status)Convert.ToInt32(outParameters["ReturnValue"]);
                    if (status != Status.Success)
                    {
                        throw new CommunicationLayerException(status);
                    }
                }
            }
        }

        /// <summary>
        /// A time of today from minutes after midnight; none below 0.
        /// </summary>
        internal static DateTime? ToTime(double minutes)
        {
            return minutes < 0 ? (DateTime?)null : DateTime.Today.AddMinutes(minutes);
        }

        /// <summary>
        /// Minutes after midnight of a time (its date is not used); -1 for none.
        /// </summary>
        internal static double ToMinutes(DateTime? time)
        {
            return time.HasValue ? time.Value.TimeOfDay.TotalMinutes : -1;
        }
    }
}
