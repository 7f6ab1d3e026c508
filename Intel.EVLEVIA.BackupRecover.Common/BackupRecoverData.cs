namespace Intel.EVLEVIA.BackupRecover.Common
{
    /// <summary>
    /// Backup/recover section of the service data file: the configuration state, the backup
    /// partition's drive letter and whether the backup task is registered with the health center.
    /// </summary>
    public class BackupRecoverData
    {
        public BackupRecoverData()
        {
            BackupRecoverConfigurationState = BackupRecoverConfigurationState.NotConfigured;
        }

        public BackupRecoverConfigurationState BackupRecoverConfigurationState { get; set; }

        /// <summary>
        /// Drive letter of the backup partition; null when there is none.
        /// </summary>
        public char? BackupPartition { get; set; }

        public bool TaskRegistered { get; set; }
    }
}
