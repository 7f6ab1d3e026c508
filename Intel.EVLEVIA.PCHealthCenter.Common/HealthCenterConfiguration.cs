using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// The health center's tasks as the UI shows them, and the day and time they run at.
    /// </summary>
    public class HealthCenterConfiguration
    {
        public HealthCenterConfiguration()
        {
            Items = new List<HealthCenterConfigurationItem>();
        }

        public IEnumerable<HealthCenterConfigurationItem> Items { get; set; }

        public DayOfWeek DayOfWeek { get; set; }

        public TimeSpan TimeOfDay { get; set; }

        public bool IsConfigured { get; set; }
    }

    /// <summary>
    /// One task: what the user picks (selection, frequency), what the service reports (state,
    /// runs, an ignored alert) and what it needs to schedule it again (type and program).
    /// </summary>
    public class HealthCenterConfigurationItem
    {
        public string Name { get; set; }

        public string Help { get; set; }

        public bool Ignore { get; set; }

        public bool? IsSelected { get; set; }

        public TaskStatus Status { get; set; }

        public DateTime? LastTimeTaskRun { get; set; }

        public DateTime? NextTimeScheduled { get; set; }

        public TaskFrequency RunInterval { get; set; }

        public int SortOrder { get; set; }

        public DayOfWeek DayOfWeek { get; set; }

        public TimeSpan TimeOfDay { get; set; }

        public TaskType TaskType { get; set; }

        public string ExecutionCommand { get; set; }

        public string ExecutionCommandArguments { get; set; }
    }
}
