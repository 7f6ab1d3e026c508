using System.Collections.Generic;
using Intel.EVLEVIA.SoftwareMonitor.Service.WMI;

namespace Intel.EVLEVIA.SoftwareMonitor.Service
{
    /// <summary>
    /// The software monitor: watches the listed processes and services and reports when they stop.
    /// </summary>
    public interface ISoftwareMonitor
    {
        /// <summary>
        /// Seconds between checks.
        /// </summary>
        ushort Timeout { get; set; }

        void StartMonitorService();

        /// <summary>
        /// Replaces the monitored list, saves it and checks it at once.
        /// </summary>
        void SetObjectsToMonitor(List<EVLEVIA_MonitoredSoftware> softwaresToMonitor);

        List<EVLEVIA_MonitoredSoftware> EnumerateSoftwaresToMonitor();
    }
}
