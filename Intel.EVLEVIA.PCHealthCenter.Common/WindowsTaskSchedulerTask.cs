/*
 * Keeps one health-center task in the Windows Task Scheduler in step with its TaskData.
 * ScheduleTask and CreateAsDisabledIfTaskNotExist write a definition through Register.
 * IsConfigurationConsistent, ScheduledTaskData, NextScheduleInterval, LastDueRun and
 * DefinitionText read the registered task back through ReadSchedule. Wanted turns the data into
 * the schedule to write, and FallsOn tells whether a date matches a schedule, so the next-run and
 * last-run arithmetic follows the same rules the triggers encode. The registered task, the service
 * connection and the name come from HealthCenterTaskBase.
 */
using System;
using System.Globalization;
using System.Linq;
using Intel.EVLEVIA.Utils;
using TaskScheduler;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// A task in the Task Scheduler that runs a program on a calendar schedule: the health
    /// center's tasks in the product's folder, scheduled from their data.
    /// </summary>
    public class WindowsTaskSchedulerTask : HealthCenterTaskBase
    {
        /// <summary>
        /// The product's folder in the scheduler (removed whole at an unconfigure).
        /// </summary>
        public const string TasksFolder = @"\Intel(R) Small Business Advantage";
        /// <summary>
        /// Start boundaries are written and parsed in this local-time format with no zone. A time
        /// of 02:30 gives a string ending in T02:30:00. A boundary carrying a zone suffix fails the
        /// exact parse in ReadSchedule.
        /// </summary>
        private const string BoundaryFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// The schedule of the task's trigger.
        /// </summary>
        public struct ScheduledData
        {
            public TaskFrequency ScheduledInterval { get; set; }
            public DayOfWeek ScheduledDayOfWeek { get; set; }
            /// <summary>
            /// 1-31 for a monthly run on that day; 0 otherwise.
            /// </summary>
            public int ScheduledDayOfMonth { get; set; }
            /// <summary>
            /// Hour of the day.
            /// </summary>
            public int ScheduledTimeOfDay { get; set; }

            /// <summary>
            /// Daily every day; weekly on its day; monthly on its day of the month, or on the first
            /// of its weekdays in the month; Monthly_Last_Day on the last day.
            /// </summary>
            internal bool FallsOn(DateTime day)
            {
                switch (ScheduledInterval)
                {
                    case TaskFrequency.Daily:
                        return true;
                    case TaskFrequency.Weekly:
                        return day.DayOfWeek == ScheduledDayOfWeek;
                    case TaskFrequency.Monthly:
                        // With no day of month, the first occurrence of the weekday is the one
                        // that falls within days 1 to 7. A Tuesday the 3rd matches; a Tuesday the
                        // 10th does not.
                        return ScheduledDayOfMonth > 0 ? day.Day == ScheduledDayOfMonth : day.DayOfWeek == ScheduledDayOfWeek && day.Day <= 7;
                    case TaskFrequency.Monthly_Last_Day:
                    case TaskFrequency.LastDayOfTheMonth:
                        // A day is the last of its month when the next day starts a new month, so
                        // months of 28, 29, 30 and 31 days are all handled without a length table.
                        return day.AddDays(1).Month != day.Month;
                    default:
                        // Any other frequency falls on no day, so NextScheduleInterval then gives
                        // 0 and LastDueRun gives null.
                        return false;
                }
            }
        }

        public WindowsTaskSchedulerTask(TaskData taskData, ILogger logger) : base(taskData, logger)
        {
        }

        /// <summary>
        /// Register writes the task under this path from the root folder, so it sits in TasksFolder
        /// under its Name.
        /// </summary>
        protected override string TaskPath => TasksFolder + @"\" + Name;

        /// <summary>
        /// The program and arguments the task runs.
        /// </summary>
        protected virtual string Command => TaskData.ExecutionCommand;
        /// <summary>
        /// Overriding Command or Arguments changes both what Register writes and what
        /// IsConfigurationConsistent expects to find in the action.
        /// </summary>
        protected virtual string Arguments => TaskData.ExecutionCommandArguments;

        /// <summary>
        /// Off, Disable and None disable the task in the scheduler.
        /// </summary>
        protected bool WantedEnabled => TaskData.TaskFrequency != TaskFrequency.Disable && TaskData.TaskFrequency != TaskFrequency.Off
                                        && TaskData.TaskFrequency != TaskFrequency.None;

        public ScheduledData ScheduledTaskData
        {
            get
            {
                TimeSpan timeOfDay;
                IRegisteredTask task = RegisteredTask;
                // With no registered task a default ScheduledData is returned. The full time of
                // day that ReadSchedule reports is discarded here.
                return task == null ? new ScheduledData() : ReadSchedule(task, out timeOfDay);
            }
        }

        /// <summary>
        /// Disabling keeps the task's definition; anything else writes it anew from the data.
        /// </summary>
        public override void ScheduleTask()
        {
            if (!WantedEnabled)
            {
                IRegisteredTask task = RegisteredTask;
                if (task != null)
                {
                    // Only the Enabled flag changes; the trigger and action stay as last
                    // registered. If no task is registered, nothing is created.
                    task.Enabled = false;
                }
                return;
            }
            // Register builds a fresh definition and registers it with CREATE_OR_UPDATE, so the
            // existing definition is replaced as a whole rather than edited.
            Register(true);
        }

        public override void CreateAsDisabledIfTaskNotExist()
        {
            // An existing task is left exactly as it is, enabled or not, so this never overwrites
            // an existing schedule.
            if (RegisteredTask == null)
            {
                Register(false);
            }
        }

        public override bool IsConfigurationConsistent
        {
            get
            {
                IRegisteredTask task = RegisteredTask;
                // A missing task, or one whose enabled state differs from WantedEnabled, is
                // inconsistent before any schedule is read.
                if (task == null || task.Enabled != WantedEnabled)
                {
                    return false;
                }
                TimeSpan timeOfDay;
                ScheduledData scheduled = ReadSchedule(task, out timeOfDay);
                ScheduledData wanted = Wanted;
                IExecAction action = task.Definition.Actions.OfType<IExecAction>().FirstOrDefault();
                // A task that should be disabled only has to exist and be disabled. Otherwise
                // these must all match: the interval; the exact time of day, not just the hour;
                // the day of week, except for daily and last-day schedules; and the first exec
                // action's path and arguments, with null arguments counting as empty. The day of
                // month is not compared.
                return !WantedEnabled
                       || (scheduled.ScheduledInterval == wanted.ScheduledInterval && timeOfDay == TaskData.TimeOfDay
                           && (wanted.ScheduledInterval == TaskFrequency.Daily || wanted.ScheduledInterval == TaskFrequency.Monthly_Last_Day
                               || scheduled.ScheduledDayOfWeek == wanted.ScheduledDayOfWeek)
                           && action != null && action.Path == Command && (action.Arguments ?? string.Empty) == (Arguments ?? string.Empty));
            }
        }

        public override int NextScheduleInterval
        {
            get
            {
                DateTime next = NextTimeScheduled;
                ScheduledData scheduled = ScheduledTaskData;
                // Counts the days from the date of NextTimeScheduled to the following day the
                // schedule falls on, trying at most 62 days. Weekly on Monday gives 7; first
                // Tuesday of the month gives 28 or 35; last day of the month gives the length of
                // the next month, 28 to 31. A NextTimeScheduled of DateTime.MinValue skips the
                // loop and gives 0.
                for (int days = 1; next != DateTime.MinValue && days <= 62; days++)
                {
                    if (scheduled.FallsOn(next.Date.AddDays(days)))
                    {
                        return days;
                    }
                }
                return 0;
            }
        }

        protected override DateTime? LastDueRun(DateTime now)
        {
            IRegisteredTask task = RegisteredTask;
            if (task == null)
            {
                return null;
            }
            TimeSpan timeOfDay;
            ScheduledData scheduled = ReadSchedule(task, out timeOfDay);
            // Walks back from today over 62 days, today included, and returns the latest scheduled
            // run that is not after now. For a daily task at 02:00 with now at 01:00, today is
            // skipped because 02:00 is still ahead, and yesterday at 02:00 is returned. The result
            // is null when the task is missing or nothing falls in the window.
            for (DateTime day = now.Date; day > now.Date.AddDays(-62); day = day.AddDays(-1))
            {
                if (day + timeOfDay <= now && scheduled.FallsOn(day))
                {
                    return day + timeOfDay;
                }
            }
            return null;
        }

        protected override string DefinitionText(IRegisteredTask task)
        {
            TimeSpan timeOfDay;
            ScheduledData scheduled = ReadSchedule(task, out timeOfDay);
            // Appends the schedule read from the trigger to the base text, separated by '|'. Two
            // definitions that differ only in interval, day or time therefore give different
            // texts.
            return base.DefinitionText(task) + "|" + scheduled.ScheduledInterval + "|" + scheduled.ScheduledDayOfWeek + "|" + scheduled.ScheduledDayOfMonth + "|" + timeOfDay;
        }

        /// <summary>
        /// The schedule the data asks for. A monthly task runs on the first of its weekdays in the
        /// month.
        /// </summary>
        private ScheduledData Wanted
        {
            get
            {
                // LastDayOfTheMonth and Monthly_Last_Day are written the same way, and
                // ReadSchedule only ever reads back Monthly_Last_Day. Mapping the former here lets
                // IsConfigurationConsistent compare the two intervals directly.
                TaskFrequency interval = TaskData.TaskFrequency == TaskFrequency.LastDayOfTheMonth ? TaskFrequency.Monthly_Last_Day : TaskData.TaskFrequency;
                // ScheduledDayOfMonth stays 0, so a Monthly schedule is always the first-weekday
                // kind, matching the MONTHLYDOW trigger that Register writes. Only the hour goes
                // into ScheduledTimeOfDay; Register still uses the full TaskData.TimeOfDay.
                return new ScheduledData
                {
                    ScheduledInterval = interval,
                    ScheduledDayOfWeek = TaskData.DayOfWeek,
                    ScheduledTimeOfDay = TaskData.TimeOfDay.Hours
                };
            }
        }

        /// <summary>
        /// Writes the task with one trigger for its schedule and one action for its program.
        /// </summary>
        private void Register(bool enabled)
        {
            // This check runs before connecting, so a task with no program fails with
            // ArgumentException and nothing is written to the scheduler.
            if (string.IsNullOrEmpty(Command))
            {
                throw new ArgumentException("The task " + Name + " has no program to run.");
            }
            ITaskService service = Connect();
            ITaskDefinition definition = service.NewTask(0);
            definition.Settings.Enabled = enabled;
            ScheduledData wanted = Wanted;
            // The start boundary is today at the task's time of day. It is formatted with the
            // invariant culture so ReadSchedule can parse it back exactly.
            string start = (DateTime.Today + TaskData.TimeOfDay).ToString(BoundaryFormat, CultureInfo.InvariantCulture);
            // Day-of-week bitmask in Task Scheduler form, with bit n standing for DayOfWeek value
            // n: Sunday (0) gives 1, Monday gives 2, Saturday gives 64.
            short day = (short)(1 << (int)wanted.ScheduledDayOfWeek);
            switch (wanted.ScheduledInterval)
            {
                case TaskFrequency.Daily:
                    ((IDailyTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY)).DaysInterval = 1;
                    break;
                case TaskFrequency.Weekly:
                    var weekly = (IWeeklyTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY);
                    weekly.DaysOfWeek = day;
                    weekly.WeeksInterval = 1;
                    break;
                case TaskFrequency.Monthly:
                    var monthly = (IMonthlyDOWTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW);
                    monthly.DaysOfWeek = day;
                    // WeeksOfMonth 1 selects the first week, so the run falls on the first
                    // occurrence of the weekday, which is the case FallsOn tests with day <= 7.
                    // The value 0xFFF sets all twelve month bits.
                    monthly.WeeksOfMonth = 1;
                    monthly.MonthsOfYear = 0xFFF;
                    break;
                case TaskFrequency.Monthly_Last_Day:
                    var lastDay = (IMonthlyTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY);
                    lastDay.RunOnLastDayOfMonth = true;
                    // All twelve months again. RunOnLastDayOfMonth replaces any day-of-month
                    // selection.
                    lastDay.MonthsOfYear = 0xFFF;
                    break;
            }
            // Every trigger created above, at most one, gets the same start. The time of day lives
            // only in this boundary.
            foreach (ITrigger trigger in definition.Triggers)
            {
                trigger.StartBoundary = start;
            }
            var action = (IExecAction)definition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            action.Path = Command;
            action.Arguments = Arguments;
            // Registered from the root folder under the full TaskPath with CREATE_OR_UPDATE, so an
            // existing task at that path is replaced. It runs as the SYSTEM service account, with
            // no password.
            service.GetFolder(@"\").RegisterTaskDefinition(TaskPath, definition, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, "SYSTEM", null,
                                                           _TASK_LOGON_TYPE.TASK_LOGON_SERVICE_ACCOUNT, null);
        }

        /// <summary>
        /// The schedule of the task's first trigger, and its time of day.
        /// </summary>
        private static ScheduledData ReadSchedule(IRegisteredTask task, out TimeSpan timeOfDay)
        {
            var scheduled = new ScheduledData();
            timeOfDay = TimeSpan.Zero;
            // Only the first trigger is read. A missing trigger, or a start boundary not in
            // BoundaryFormat, gives a default ScheduledData and a zero time of day.
            ITrigger trigger = task.Definition.Triggers.Cast<ITrigger>().FirstOrDefault();
            DateTime start;
            if (trigger == null || !DateTime.TryParseExact(trigger.StartBoundary, BoundaryFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                return scheduled;
            }
            // Keeps both the full time, used for consistency checks and due runs, and the hour
            // alone.
            timeOfDay = start.TimeOfDay;
            scheduled.ScheduledTimeOfDay = start.Hour;
            switch (trigger.Type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                    scheduled.ScheduledInterval = TaskFrequency.Daily;
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                    scheduled.ScheduledInterval = TaskFrequency.Weekly;
                    scheduled.ScheduledDayOfWeek = FirstDay(((IWeeklyTrigger)trigger).DaysOfWeek);
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW:
                    scheduled.ScheduledInterval = TaskFrequency.Monthly;
                    scheduled.ScheduledDayOfWeek = FirstDay(((IMonthlyDOWTrigger)trigger).DaysOfWeek);
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                    var monthly = (IMonthlyTrigger)trigger;
                    scheduled.ScheduledInterval = monthly.RunOnLastDayOfMonth ? TaskFrequency.Monthly_Last_Day : TaskFrequency.Monthly;
                    // A plain monthly trigger yields the lowest day set in its DaysOfMonth
                    // bitmask, where bit d-1 stands for day d. A mask of 0x4 gives 3; a mask with
                    // no bit set gives 0.
                    scheduled.ScheduledDayOfMonth = monthly.RunOnLastDayOfMonth ? 0 : Enumerable.Range(1, 31).FirstOrDefault(d => (monthly.DaysOfMonth & (1 << (d - 1))) != 0);
                    break;
            }
            return scheduled;
        }

        private static DayOfWeek FirstDay(short daysOfWeek)
        {
            // Returns the lowest set bit as a DayOfWeek: 0x02 and 0x06 both give Monday. An empty
            // mask falls back to 0, which is Sunday.
            return (DayOfWeek)Enumerable.Range(0, 7).FirstOrDefault(d => (daysOfWeek & (1 << d)) != 0);
        }
    }
}
