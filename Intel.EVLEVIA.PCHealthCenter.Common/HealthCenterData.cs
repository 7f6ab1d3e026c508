using System.Collections.Generic;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// Health-center section of the service data file: configuration status, the scheduled
    /// tasks and the saved severity bookkeeper entries.
    /// </summary>
    public class HealthCenterData
    {
        public HealthCenterData()
        {
            ConfigurationStatus = TaskStatus.NotConfigured;
            TasksData = new List<TaskData>();
            SeverityStateBookkeeper = new List<DataItem>();
        }

        public TaskStatus ConfigurationStatus { get; set; }

        public List<TaskData> TasksData { get; set; }

        public List<DataItem> SeverityStateBookkeeper { get; set; }
    }
}
