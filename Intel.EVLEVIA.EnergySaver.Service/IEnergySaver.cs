using System.Collections.Generic;
using System.Management.Instrumentation;
using Intel.EVLEVIA.EnergySaver.Common;
using ServiceProcess = System.ServiceProcess;

namespace Intel.EVLEVIA.EnergySaver.Service
{
    /// <summary>
    /// Service operations the WMI classes reach through Imports.EnergySaver.
    /// </summary>
    public interface IEnergySaver
    {
        /// <summary>
        /// Get current configuration status
        /// </summary>
        ConfigurationStatus ConfigurationStatus { get; }
        /// <summary>
        /// stops the service.
        /// </summary>
        void ServiceStop();

        /// <summary>
        /// starts the service, inits the logger and update settings.
        /// </summary>
        void ServiceStart();

        /// <summary>
        /// Update schedule task
        /// </summary>
        void ScheduleTask(TaskData taskData,string submissionID);

        /// <summary>
        /// Gets schedule task
        /// </summary>
        List<EnergySaverDataItem> EnumerateTasks();


        /// <summary>
        /// Triggers bg updates
        /// </summary>
        bool OnPowerEvent(ServiceProcess.PowerBroadcastStatus powerStatus = ServiceProcess.PowerBroadcastStatus.ResumeAutomatic);
    }
}
