using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// The weekly schedule as the UI shows it: one item per day, and the step of the time lists.
    /// </summary>
    public class EnergySaverConfiguration
    {
        public EnergySaverConfiguration()
        {
            Items = new List<EnergySaverConfigurationItem>();
        }

        public IEnumerable<EnergySaverConfigurationItem> Items { get; set; }

        /// <summary>
        /// Minutes between two times the user can pick.
        /// </summary>
        public int TimeOfDayMinuteIncrements { get; set; }

        public bool IsConfigured { get; set; }
    }

    /// <summary>
    /// One day of the schedule; a null time means none.
    /// </summary>
    public class EnergySaverConfigurationItem
    {
        public DayOfWeek DayOfWeek { get; set; }

        public bool IsSelected { get; set; }

        public DateTime? WakeTime { get; set; }

        public DateTime? SleepTime { get; set; }
    }
}
