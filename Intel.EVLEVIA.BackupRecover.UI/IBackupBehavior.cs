using System.Collections.Generic;
using System.Security;
using Intel.EVLEVIA.BackupRecover.UI.ViewModel;

namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// How the backup is read and opened on this Windows version: Windows Backup (Vista and
    /// Windows 7) or File History (later versions).
    /// </summary>
    internal interface IBackupBehavior
    {
        /// <summary>
        /// The application id whose service messages make the settings be read again.
        /// </summary>
        string WatcherString { get; }

        BackupSettings Settings { get; set; }

        BackupSettings LoadSettings();

        List<BackupAndRestoreTaskViewModel> Tasks { get; }

        void LaunchBackup(SecureString password);

        void BrowseRestoredFiles();
    }
}
