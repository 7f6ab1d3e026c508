using System.Collections.Generic;
using System.ServiceProcess;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.PCHealthCenter.Service
{
    /// <summary>
    /// The PC health center: its scheduled tasks, started and stopped with the service.
    /// </summary>
    public interface IHealthCenter
    {
        void HealthCenterStart();

        void HealthCenterStop();

        /// <summary>
        /// Creates, replaces or (with TaskFrequency.Disable) removes a task.
        /// </summary>
        void ScheduleTask(TaskData taskData);

        List<HealthCenterTaskBase> EnumerateTasks();

        bool IsTaskEnabled(TaskData taskData);

        TaskStatus ConfigurationStatus { get; }

        /// <summary>
        /// A null status stands for the service's own start.
        /// </summary>
        bool OnPowerEvent(PowerBroadcastStatus? powerStatus);
    }
}
