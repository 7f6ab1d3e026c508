namespace Intel.EVLEVIA.SoftwareMonitor.Common
{
    public enum SoftwareState : int
    {
        NotMonitoredYet = 0,
        // Service states
        Stopped = 1,
        /// <summary>
        /// Values 1 to 7 follow the Windows service state codes, so a reported service status casts
        /// directly to this enum.
        /// </summary>
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        // System states
        Initialized = 8,
        /// <summary>
        /// The system states keep fixed numbers; inserting a member before them would shift every
        /// later value already stored.
        /// </summary>
        Ready = 9,
        Standby = 10,
        Terminated = 11,
        // Common states
        Suspended = 12,
        // Transition state
        Transition = 13,
        NoThreads = 14,
        NotExist = 15,
        InTransitionTooLong = 16,
        UnInstalled = 17,
        Unknown = 18,

        NotConfigured = 19,
        Incomplete = 20,
        Successful = 21,

        Disabled = 22,

        Corrupted = 23,

        // States the software monitor reports; new values after the last, since the
        // numbers are stored.
        Blocked = 24,
        Removed = 25,
        NotResponding = 26,
        PendingDisable = 27,
        PendingEnable = 28,
        Kill = 29,
        NotFound = 30,
        PartiallyRunning = 31,
        Waiting = 32
    }
}
