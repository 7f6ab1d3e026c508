using System;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;

namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// The backup's state as the applet shows it: from EVLEVIA_BackupRecover (Windows Backup), or
    /// from the user's File History configuration and its last run.
    /// </summary>
    internal class BackupSettings
    {
        public string ExternalBackupTarget { get; set; }

        public string WindowsBackupTarget { get; set; }

        public DateTime LastTimeTaskRun { get; set; }

        public DateTime NextTimeScheduled { get; set; }

        public TaskStatus BackupStatus { get; set; }

        public BackupRecoverConfigurationState State { get; set; }

        public WindowsTaskSchedulerTask.ScheduledData ScheduledData { get; set; }

        public bool IsConfigured { get; set; }

        public bool RestoreOptionAvailable { get; set; }

        public bool FileHistoryEnabled { get; set; }

        /// <summary>
        /// Seconds between two File History runs.
        /// </summary>
        public int FileHistoryFrequency { get; set; }

        public string FileHistoryTargetName { get; set; }

        public string FileHistoryTargetLetter { get; set; }
    }
}
