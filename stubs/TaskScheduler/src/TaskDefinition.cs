// Stands in for the Task Scheduler 2.0 COM interop (Interop.TaskScheduler, from taskschd.dll), a
// host: the Windows Task Scheduler service. This file holds the task definition: triggers, the
// program it starts and whether it is enabled, kept as XML in the task's file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_MONTHLYDOW = 5
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public interface ITaskDefinition
    {
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }
        ITaskSettings Settings { get; }
    }

    public interface ITaskSettings
    {
        bool Enabled { get; set; }
    }

    public interface ITriggerCollection : IEnumerable
    {
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    public interface ITrigger
    {
        _TASK_TRIGGER_TYPE2 Type { get; }

        /// <summary>Local date and time, "yyyy-MM-ddTHH:mm:ss": the first run and the time of day of every run.</summary>
        string StartBoundary { get; set; }
    }

    public interface IDailyTrigger : ITrigger
    {
        short DaysInterval { get; set; }
    }

    /// <summary>DaysOfWeek: bit 0 Sunday .. bit 6 Saturday.</summary>
    public interface IWeeklyTrigger : ITrigger
    {
        short DaysOfWeek { get; set; }
        short WeeksInterval { get; set; }
    }

    /// <summary>DaysOfMonth: bit 0 the 1st .. bit 30 the 31st; MonthsOfYear: bit 0 January .. bit 11 December.</summary>
    public interface IMonthlyTrigger : ITrigger
    {
        int DaysOfMonth { get; set; }
        short MonthsOfYear { get; set; }
        bool RunOnLastDayOfMonth { get; set; }
    }

    /// <summary>WeeksOfMonth: bit 0 the first week (days 1-7) .. bit 3 the fourth.</summary>
    public interface IMonthlyDOWTrigger : ITrigger
    {
        short DaysOfWeek { get; set; }
        short WeeksOfMonth { get; set; }
        short MonthsOfYear { get; set; }
        bool RunOnLastWeekOfMonth { get; set; }
    }

    public interface IActionCollection : IEnumerable
    {
        IAction Create(_TASK_ACTION_TYPE type);
    }

    public interface IAction
    {
        _TASK_ACTION_TYPE Type { get; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
    }

    internal sealed class TaskDefinition : ITaskDefinition, ITaskSettings
    {
        private readonly TriggerCollection _triggers = new TriggerCollection();
        private readonly ActionCollection _actions = new ActionCollection();

        public TaskDefinition()
        {
            Enabled = true;
        }

        public ITriggerCollection Triggers => _triggers;
        public IActionCollection Actions => _actions;
        public ITaskSettings Settings => this;
        public bool Enabled { get; set; }

        internal IEnumerable<ExecAction> ExecActions => _actions;

        /// <summary>The first run of any trigger after <paramref name="now"/>; null when none.</summary>
        internal DateTime? NextRun(DateTime now)
        {
            return _triggers.Select(t => t.NextRun(now)).Where(t => t.HasValue).DefaultIfEmpty().Min();
        }

        internal XElement ToXml()
        {
            // The XML written here uses this stub's own layout (Task, Settings, Triggers, Exec
            // with Command), not the Task Scheduler task schema that the real service stores, so
            // task files written by Windows cannot be read back through FromXml.
            return new XElement("Task",
                new XElement("Settings", new XElement("Enabled", Enabled)),
                new XElement("Triggers", _triggers.Select(t => t.ToXml())),
                new XElement("Actions", _actions.Select(a => new XElement("Exec", new XElement("Command", a.Path), new XElement("Arguments", a.Arguments)))));
        }

        internal static TaskDefinition FromXml(XElement task)
        {
            var definition = new TaskDefinition { Enabled = (bool)task.Element("Settings").Element("Enabled") };
            definition._triggers.AddRange(task.Element("Triggers").Elements().Select(Trigger.FromXml));
            definition._actions.AddRange(task.Element("Actions").Elements("Exec").Select(e => new ExecAction { Path = (string)e.Element("Command"), Arguments = (string)e.Element("Arguments") }));
            return definition;
        }

        private sealed class TriggerCollection : List<Trigger>, ITriggerCollection
        {
            public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
            {
                var trigger = new Trigger(type);
                Add(trigger);
                return trigger;
            }
        }

        private sealed class ActionCollection : List<ExecAction>, IActionCollection
        {
            public IAction Create(_TASK_ACTION_TYPE type)
            {
                var action = new ExecAction();
                Add(action);
                return action;
            }
        }
    }

    internal sealed class ExecAction : IExecAction
    {
        public _TASK_ACTION_TYPE Type => _TASK_ACTION_TYPE.TASK_ACTION_EXEC;
        public string Path { get; set; }
        public string Arguments { get; set; }
    }

    /// <summary>One trigger of any of the four calendar kinds; the members of the other kinds are unused.</summary>
    internal sealed class Trigger : IDailyTrigger, IWeeklyTrigger, IMonthlyTrigger, IMonthlyDOWTrigger
    {
        private const string Format = "yyyy-MM-ddTHH:mm:ss";

        public Trigger(_TASK_TRIGGER_TYPE2 type)
        {
            Type = type;
            DaysInterval = 1;
            WeeksInterval = 1;
            MonthsOfYear = 0xFFF;
        }

        public _TASK_TRIGGER_TYPE2 Type { get; }
        public string StartBoundary { get; set; }
        public short DaysInterval { get; set; }
        public short DaysOfWeek { get; set; }
        public short WeeksInterval { get; set; }
        public int DaysOfMonth { get; set; }
        public short MonthsOfYear { get; set; }
        public bool RunOnLastDayOfMonth { get; set; }
        public short WeeksOfMonth { get; set; }
        public bool RunOnLastWeekOfMonth { get; set; }

        internal DateTime? NextRun(DateTime now)
        {
            DateTime start;
            // Only this exact local form parses. The real service also accepts a StartBoundary
            // with a time zone offset or a trailing Z, which this stub treats as having no start,
            // so it gives no next run.
            if (!DateTime.TryParseExact(StartBoundary, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                return null;
            }
            // Every calendar trigger fires at most once a day, at the start's time of day: the
            // first day after now (or after the start) that the trigger names is the next run.
            for (DateTime day = (now > start ? now : start).Date; day < now.Date.AddYears(2); day = day.AddDays(1))
            {
                DateTime run = day + start.TimeOfDay;
                if (run >= start && run > now && FiresOn(day, start.Date))
                {
                    return run;
                }
            }
            return null;
        }

        private bool FiresOn(DateTime day, DateTime startDay)
        {
            bool month = (MonthsOfYear & (1 << (day.Month - 1))) != 0;
            bool lastWeek = day.AddDays(7).Month != day.Month;
            switch (Type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                    return (day - startDay).Days % Math.Max((short)1, DaysInterval) == 0;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                    return (DaysOfWeek & (1 << (int)day.DayOfWeek)) != 0
                           && (day.AddDays(-(int)day.DayOfWeek) - startDay.AddDays(-(int)startDay.DayOfWeek)).Days / 7 % Math.Max((short)1, WeeksInterval) == 0;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                    return month && ((DaysOfMonth & (1 << (day.Day - 1))) != 0 || (RunOnLastDayOfMonth && day.AddDays(1).Month != day.Month));
                default:
                    return month && (DaysOfWeek & (1 << (int)day.DayOfWeek)) != 0
                           && ((WeeksOfMonth & (1 << ((day.Day - 1) / 7))) != 0 || (RunOnLastWeekOfMonth && lastWeek));
            }
        }

        internal XElement ToXml()
        {
            return new XElement("Trigger", new XAttribute("Type", Type), new XAttribute("StartBoundary", StartBoundary ?? string.Empty),
                new XAttribute("DaysInterval", DaysInterval), new XAttribute("DaysOfWeek", DaysOfWeek), new XAttribute("WeeksInterval", WeeksInterval),
                new XAttribute("DaysOfMonth", DaysOfMonth), new XAttribute("MonthsOfYear", MonthsOfYear), new XAttribute("RunOnLastDayOfMonth", RunOnLastDayOfMonth),
                new XAttribute("WeeksOfMonth", WeeksOfMonth), new XAttribute("RunOnLastWeekOfMonth", RunOnLastWeekOfMonth));
        }

        internal static Trigger FromXml(XElement e)
        {
            return new Trigger((_TASK_TRIGGER_TYPE2)Enum.Parse(typeof(_TASK_TRIGGER_TYPE2), (string)e.Attribute("Type")))
            {
                StartBoundary = (string)e.Attribute("StartBoundary"),
                DaysInterval = (short)(int)e.Attribute("DaysInterval"),
                DaysOfWeek = (short)(int)e.Attribute("DaysOfWeek"),
                WeeksInterval = (short)(int)e.Attribute("WeeksInterval"),
                DaysOfMonth = (int)e.Attribute("DaysOfMonth"),
                MonthsOfYear = (short)(int)e.Attribute("MonthsOfYear"),
                RunOnLastDayOfMonth = (bool)e.Attribute("RunOnLastDayOfMonth"),
                WeeksOfMonth = (short)(int)e.Attribute("WeeksOfMonth"),
                RunOnLastWeekOfMonth = (bool)e.Attribute("RunOnLastWeekOfMonth")
            };
        }
    }
}
