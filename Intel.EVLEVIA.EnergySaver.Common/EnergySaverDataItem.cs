using System;

namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// Stored wake and sleep times of one weekday. A time below 0 means none is set for that day.
    /// </summary>
    public class EnergySaverDataItem
    {
        public EnergySaverDataItem()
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
