using System.Collections.Generic;

namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// Energy-saver section of the service data file (element "EnergySaver"): configuration
    /// status and at most one entry per weekday.
    /// </summary>
    public class EnergySaverData
    {
        public EnergySaverData()
        {
            ConfigurationStatus = ConfigurationStatus.NotConfigured;
            TasksData = new List<EnergySaverDataItem>();
        }

        public ConfigurationStatus ConfigurationStatus { get; set; }

        public List<EnergySaverDataItem> TasksData { get; set; }
    }
}
