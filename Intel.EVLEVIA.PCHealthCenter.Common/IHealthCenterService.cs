using System.Security;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// The PC health center as the UI reaches it: its tasks with their schedule and state.
    /// </summary>
    public interface IHealthCenterService
    {
        /// <summary>
        /// The applet's model, whose status the views show.
        /// </summary>
        IApplicationModel Application { get; }

        /// <summary>
        /// The tasks the service keeps, with their state and last and next run.
        /// </summary>
        HealthCenterConfiguration Load();

        /// <summary>
        /// The tasks the service recommends.
        /// </summary>
        HealthCenterConfiguration LoadDefaults();

        /// <summary>
        /// Schedules every task as given; needs the service password. A refusal of the service
        /// throws CommunicationLayerException.
        /// </summary>
        void Save(HealthCenterConfiguration configuration, SecureString password);

        /// <summary>
        /// Runs a task now; needs the service password.
        /// </summary>
        void RunTask(string name, SecureString password);
    }
}
