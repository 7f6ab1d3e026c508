namespace Intel.EVLEVIA.BackupRecover.Common
{
    /// <summary>
    /// The backup partition: the drive letter of the one made for backups, or the letter and size
    /// proposed for a new one. A struct, so a copy read over WMI can be filled field by field.
    /// </summary>
    public struct BackupPartitionInfo
    {
        /// <summary>
        /// The proposed partition's share of all fixed disk space, in percent.
        /// </summary>
        public const int NewPartitionSizeRatio = 10;

        /// <summary>
        /// The volume label a new backup partition gets.
        /// </summary>
        public static readonly string NewPartitionLabelName = "Backup";

        /// <summary>
        /// The backup partition's letter; null when there is none.
        /// </summary>
        public char? DriveLetter;

        /// <summary>
        /// The first free letter for a new partition; null when none is free.
        /// </summary>
        public char? CandidateDriveLetter;

        /// <summary>
        /// Proposed size in bytes; 0 when it does not fit in the largest free space of one drive.
        /// </summary>
        public long Size;
    }
}
