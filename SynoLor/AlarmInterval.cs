namespace SynoLor
{
    /// <summary>
    /// How often an alarm repeats; all zero means it does not repeat.
    /// </summary>
    public class AlarmInterval
    {
        public AlarmInterval(int days, int hours, int minutes)
        {
            Days = days;
            Hours = hours;
            Minutes = minutes;
        }

        public int Days { get; private set; }

        public int Hours { get; private set; }

        public int Minutes { get; private set; }

        /// <summary>
        /// As the logs print it, e.g. "1d 00:00".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}d {1:00}:{2:00}", Days, Hours, Minutes);
        }
    }
}
