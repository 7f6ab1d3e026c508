namespace SynoLor
{
    /// <summary>
    /// One firmware agent-presence watchdog: an application name of at most 16 characters and its
    /// startup and heartbeat timeouts in seconds.
    /// </summary>
    public class Agent
    {
        public Agent(string applicationName, ushort startupTimeout, ushort heartbeatTimeout)
        {
            ApplicationName = applicationName;
            StartupTimeout = startupTimeout;
            HeartbeatTimeout = heartbeatTimeout;
        }

        /// <summary>
        /// An agent as the firmware reports it; its current state is not kept, no caller reads it.
        /// </summary>
        internal Agent(string applicationName, ushort startupTimeout, ushort heartbeatTimeout,
            Intel.Manageability.AgentPresence.AgentState currentState)
            : this(applicationName, startupTimeout, heartbeatTimeout)
        {
        }

        public string ApplicationName { get; private set; }

        public ushort StartupTimeout { get; private set; }

        public ushort HeartbeatTimeout { get; private set; }
    }
}
