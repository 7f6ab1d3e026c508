using System;

namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// A request to set one weekday's wake and sleep times (from the WMI ScheduleTask call). A
    /// time below 0 means none.
    /// </summary>
    public class TaskData
    {
        public TaskData()
        {
            SleepTimeOfDayInMinutes = -1;
            WakeTimeOfDayInMinutes = -1;
        }

        public DayOfWeek DayOfWeek { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Minutes after midnight.
        /// </summary>
        public double SleepTimeOfDayInMinutes { get; set; }

        /// <summary>
        /// Minutes after midnight.
        /// </summary>
        public double WakeTimeOfDayInMinutes { get; set; }
    }
}
