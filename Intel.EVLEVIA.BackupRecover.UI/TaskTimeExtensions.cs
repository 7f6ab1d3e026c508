using System;

namespace Intel.EVLEVIA.BackupRecover.UI
{
    internal static class TaskTimeExtensions
    {
        /// <summary>
        /// A task time as the summary shows it (general date, short time); "--" for a time never
        /// reached (DateTime.MinValue), as the health center shows it.
        /// </summary>
        public static string ToTaskTime(this DateTime time)
        {
            return time == DateTime.MinValue ? "--" : time.ToString("g");
        }
    }
}
