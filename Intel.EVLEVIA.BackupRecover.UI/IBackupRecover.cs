using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.BackupRecover.UI.ViewModel;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Contracts;

namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// The backup and recover service as the applet reaches it (the WMI class
    /// EVLEVIA_BackupRecover of root\SynoLor); raises PropertyChanged when the service reports a
    /// change and the settings are read again.
    /// </summary>
    internal interface IBackupRecover : INotifyPropertyChanged
    {
        IApplicationModel Application { get; }

        BackupSettings BackupSettings { get; }

        BackupPartitionInfo BackupPartitionInfo { get; }

        string PartitionDrive { get; }

        string CandidatePartitionDrive { get; }

        long PartitionSize { get; }

        int PartitionSizeRatio { get; }

        /// <summary>
        /// The summary's rows.
        /// </summary>
        List<BackupAndRestoreTaskViewModel> Tasks { get; }

        string BackupScheduleString { get; }

        /// <summary>
        /// The main UI's settings dialog, which leads the user to set the service password.
        /// </summary>
        IApplicationSettings ApplicationSettings { get; }

        /// <summary>
        /// Creates the backup partition with the service password; true on success.
        /// </summary>
        bool CreatePartition(string password);

        void LaunchBackup(SecureString password);

        void BrowseRestoredFiles();
    }
}
