// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
using System;
using System.Collections.Generic;

namespace Intel.Manageability.AlarmClock
{
    public interface IAlarmClock
    {
        void CreateOrUpdateAlarms(AlarmClockList alarms);

        void DeleteDefaultAlarm();

        void DeleteOptionalAlarm(string alarmName);

        void DeleteAllAlarms();

        AlarmClockList GetAllAlarmsSettings();
    }

    /// <summary>
    /// The default alarm (if any) and the named optional alarms.
    /// </summary>
    public class AlarmClockList
    {
        public DefaultAlarm? DefaultAlarm { get; set; }

        public List<OptionalAlarm> OptionalAlarms { get; set; }
    }

    public struct DefaultAlarm
    {
        public DefaultAlarm(DateTime startTime, TimeZoneInfo timeZone)
            : this(startTime, timeZone, TimeSpan.Zero)
        {
        }

        public DefaultAlarm(DateTime startTime, TimeZoneInfo timeZone, TimeSpan interval)
        {
            StartTime = startTime;
            Interval = interval;
        }

        public DateTime StartTime { get; }

        public TimeSpan Interval { get; }
    }

    public class OptionalAlarm
    {
        /// <summary>
        /// A single alarm, deleted as the options say.
        /// </summary>
        public OptionalAlarm(string alarmName, DateTime startTime, TimeZoneInfo timeZone, DeleteOptions deleteOptions)
            : this(alarmName, startTime, timeZone, TimeSpan.Zero)
        {
        }

        public OptionalAlarm(string alarmName, DateTime startTime, TimeZoneInfo timeZone, TimeSpan interval)
        {
            AlarmName = alarmName;
            StartTime = startTime;
            Interval = interval;
        }

        public string AlarmName { get; private set; }

        public DateTime StartTime { get; private set; }

        public TimeSpan Interval { get; private set; }
    }

    public enum DeleteOptions
    {
        AfterAlarm
    }
}
