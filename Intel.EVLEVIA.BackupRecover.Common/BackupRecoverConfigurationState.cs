namespace Intel.EVLEVIA.BackupRecover.Common
{
    /// <summary>
    /// Backup and recover possible configuration states
    /// </summary>
    public enum BackupRecoverConfigurationState
    {
        /// <summary>
        /// First member is 0, so an uninitialized field reads as NotConfigured.
        /// </summary>
        NotConfigured,
        HasPartition,
        ConfiguredInTheOffice,
        ConfiguredOutsideTheOffice,
        /// <summary>
        /// Values follow declaration order; reordering changes their integer values.
        /// </summary>
        ConfiguredFileHistory,
        // Other names of the states above, as the backup applet reads them from the int
        // that crosses WMI.
        FileHistory = ConfiguredFileHistory,
        Not_Configured = NotConfigured,
        AlwaysInOfficeScenario = ConfiguredInTheOffice,
        OutsideOfficeScenario = ConfiguredOutsideTheOffice
    }
}
