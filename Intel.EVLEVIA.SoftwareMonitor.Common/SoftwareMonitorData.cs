using System.Collections.Generic;

namespace Intel.EVLEVIA.SoftwareMonitor.Common
{
    /// <summary>
    /// Software-monitor section of the service data file: the check interval, the monitored
    /// software and whether File History monitoring has been set up.
    /// </summary>
    public class SoftwareMonitorData
    {
        /// <summary>
        /// Seconds between checks unless changed; must stay above 0 (it is a timer interval).
        /// </summary>
        public const ushort DefaultTimeout = 60;

        public SoftwareMonitorData()
        {
            Timeout = DefaultTimeout;
            SoftwareData = new List<SoftwareData>();
        }

        /// <summary>
        /// Seconds between checks.
        /// </summary>
        public ushort Timeout { get; set; }

        public List<SoftwareData> SoftwareData { get; set; }

        public bool FileHistoryConfigured { get; set; }
    }
}
