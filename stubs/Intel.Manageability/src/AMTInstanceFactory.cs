// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
using Intel.Manageability.AgentPresence;
using Intel.Manageability.AlarmClock;
using Intel.Manageability.Exceptions;
using Intel.Manageability.PowerPackages;

namespace Intel.Manageability
{
    /// <summary>
    /// Connects to the AMT device behind the given local host and user.
    /// </summary>
    public static class AMTInstanceFactory
    {
        /// <summary>
        /// Always throws: no AMT device is present on this machine.
        /// </summary>
        public static IAMTInstance CreateEX(ConnectionInfoEX connectionInfo)
        {
            throw new ManageabilityException("No Intel AMT device is present on this machine.");
        }
    }

    /// <summary>
    /// Where and as whom to connect to the AMT device.
    /// </summary>
    public class ConnectionInfoEX
    {
        public ConnectionInfoEX(string host, string userName, string password)
        {
        }
    }

    /// <summary>
    /// A connection to one AMT device, by feature.
    /// </summary>
    public interface IAMTInstance
    {
        IPowerPackages PowerPackages { get; }

        ITimeSynchronization TimeSynchronization { get; }

        IAlarmClock AlarmClock { get; }

        IAgentPresence AgentPresence { get; }

        IConfig Config { get; }
    }

    public interface ITimeSynchronization
    {
        /// <summary>
        /// Sets the device clock from the host's UTC time.
        /// </summary>
        void SetUtcNetworkTime();
    }
}
