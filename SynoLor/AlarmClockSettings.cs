using System;

namespace SynoLor
{
    /// <summary>
    /// One firmware alarm-clock slot: id 0 is the default alarm, 1 to 4 the optional ones. The
    /// alarm time is in UTC; the interval may be null for a single alarm.
    /// </summary>
    public class AlarmClockSettings
    {
        public AlarmClockSettings(DateTime nextAlarmTime, AlarmInterval alarmInterval, int id)
        {
            NextAlarmTime = nextAlarmTime;
            AlarmInterval = alarmInterval;
            Id = id;
        }

        /// <summary>
        /// Settable: firmware that knows only the default alarm maps every id to 0.
        /// </summary>
        public int Id { get; set; }

        public DateTime NextAlarmTime { get; private set; }

        public AlarmInterval AlarmInterval { get; private set; }
    }
}
