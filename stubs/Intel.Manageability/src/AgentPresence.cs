// Stands in for the Intel AMT High-Level API (Intel.Manageability), the SDK of a device: the AMT
// firmware. This machine has no AMT device: AMTInstanceFactory.CreateEX throws a
// ManageabilityException saying so, and nothing here acts like a device.
using System.Collections.Generic;

namespace Intel.Manageability.AgentPresence
{
    /// <summary>
    /// Agent watchdogs: Remote defines them, Local sends an application's heartbeats.
    /// </summary>
    public interface IAgentPresence
    {
        IAgentPresenceRemote Remote { get; }

        IAgentPresenceLocal Local { get; }
    }

    public interface IAgentPresenceRemote
    {
        void CreateOrUpdateAgent(Agent agent);

        void DeleteAgent(string applicationName);

        void DeleteAllAgents();

        IEnumerable<Agent> GetAllAgents();
    }

    public interface IAgentPresenceLocal
    {
        void StartPresence(string applicationName);

        void ShutdownPresence(string applicationName);
    }

    /// <summary>
    /// One watchdog: the application's name, its actions and its timeouts in seconds.
    /// </summary>
    public class Agent
    {
        public Agent(string applicationName, List<AgentAction> actions, ushort startupInterval, ushort timeoutInterval)
        {
            ApplicationName = applicationName;
            StartupInterval = startupInterval;
            TimeoutInterval = timeoutInterval;
        }

        public string ApplicationName { get; private set; }

        public ushort StartupInterval { get; private set; }

        public ushort TimeoutInterval { get; private set; }

        /// <summary>
        /// The state the device reports for the watchdog.
        /// </summary>
        public AgentState CurrentState { get; private set; }
    }

    /// <summary>
    /// What the device does when a watchdog goes from one state to another.
    /// </summary>
    public class AgentAction
    {
        public AgentAction(AgentState fromState, AgentState toState, bool createEvent)
        {
        }
    }

    public enum AgentState
    {
        HeartbeatLost,
        Resurrected
    }
}
