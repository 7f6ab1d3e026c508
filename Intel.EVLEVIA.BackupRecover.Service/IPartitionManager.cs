/*
 * Contract for creating, deleting and extending disk partitions identified by drive letter.
 */
namespace Intel.EVLEVIA.BackupRecover.Service
{
    interface IPartitionManager
    {
        char CreatePartition(long partitionSize, string newPartitionLabelName);

        void DeletePartition(char driveName);

        void ExtendPartition(int size);
    }
}
