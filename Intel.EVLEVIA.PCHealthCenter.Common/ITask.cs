namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    // Enumeration representing the unique types of tasks that can be handled by the Maintenance Service

    public enum TaskType
    {
        /// <summary>
        /// No explicit values are given, so members number from 0 in declaration order; inserting
        /// or reordering members changes the numbers of the ones after them.
        /// </summary>
        WindowsTaskScheduler,
        WindowsUpdate,
        DiskDefrag,
        WindowsBackupAndRestore,
        ServiceTools,
        // Names the health center and backup/recover pieces use; numbered after the
        // members above.
        Default,
        ISV,
        Einstein,
        HeartBeat,
        IntelVersion,
        PrivacyMode,
        WindowsBackupRestore
    }

    // Enumeration representing the various states a task can be in

    public enum TaskStatus
    {
        /// <summary>
        /// As the zero member, None is also the value of any TaskStatus field that was never
        /// assigned.
        /// </summary>
        None,                        //  Base state - only used ONCE for any given task, when first created by the base constructor.
        NotConfigured,               //  Task has never been configured before.
        MisConfigured,               //  Task is not configured properly (i.e. - has errors on Task Scheduler).
        Incomplete,                  //  Task is configured, but not all options have been configured.
        Successful,                  //  Task is configured, and the last run was a success.
        Disabled,                    //  Task is configured, but is currently disabled on the Windows Task Scheduler.
        Configured,                  //  Task is configured.  No additional information as to the result of the last run is available.
        Missed,                      //  TaskScheduler reports that this task missed its fixed run time.
        Corrupted,                   //  This task has been manually touched and has a corrupted configuration file.
        // Names the service pieces and the UIs use; numbered after the members
        // above.
        Success,
        Failure,
        Unsuccessful,
        CannotConfigure,
        Unsupported,
        TaskDisabled,
        Not_Scheduled,
        Misconfigured,
        PcCorrupted,
        Running,
        Failed,
        Ignored
    }

    // Enum used to represent the frequency with which the user has opted to run tasks

    public enum TaskFrequency
    {
        /// <summary>
        /// None is the zero member and the default of an unassigned TaskFrequency field.
        /// </summary>
        None,
        Daily,
        Weekly,
        Monthly,
        LastDayOfTheMonth,
        // Names the service pieces and the backup UI use; numbered after the
        // members above.
        Disable,
        Off,
        Monthly_Last_Day
    }
}
