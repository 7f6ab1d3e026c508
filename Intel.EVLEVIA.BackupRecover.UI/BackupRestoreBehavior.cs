/*
 * Reads backup state from the WMI BackupRecover instances into a BackupSettings object kept in
 * Settings. The Tasks rows read that object directly, so LoadSettings must run before Tasks. The
 * class also opens the system backup setup elevated and waits for it to close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.BackupRecover.Common.WMI;
using Intel.EVLEVIA.BackupRecover.UI.ViewModel;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.PCHealthCenter.Common;
using static Intel.EVLEVIA.ServiceManager.PCHealthCenter;
using Intel.EVLEVIA.Utils;
using WmiBackupRecover = Intel.EVLEVIA.BackupRecover.Common.WMI.BackupRecover;

namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// Behavior for Vista and Windows 7. It reads the backup schedule from the WMI BackupRecover
    /// provider and opens the system backup setup.
    /// </summary>
    class BackupRestoreBehavior : IBackupBehavior
    {
        public string WatcherString
        {
            get
            {
                // Key handed to the message watcher in BackupRecover, taken from PCHealthId of the
                // statically imported PCHealthCenter.
                return PCHealthId.ToString();
            }
        }

        public BackupSettings Settings { get; set; }

        public BackupSettings LoadSettings()
        {
            WmiBackupRecover.BackupRecoverCollection backups = EvleviaServiceController.ServiceGetInstancesRestarter(WmiBackupRecover.GetInstances);

            // A null collection returns the previous Settings unchanged, which is still null if no
            // load has succeeded yet.
            if (null == backups) return Settings;

            // Each instance overwrites Settings, so with several instances the last one enumerated
            // wins. The numeric WMI fields are cast straight to the matching enums and to
            // DayOfWeek.
            foreach (WmiBackupRecover current in backups)
            {
                Settings = new BackupSettings
                {
                    ExternalBackupTarget = current.ExternalBackupTarget,
                    LastTimeTaskRun = current.LastTimeTaskRun,
                    BackupStatus = (Intel.EVLEVIA.PCHealthCenter.Common.TaskStatus)current.Status,
                    WindowsBackupTarget = current.WindowsBackupTarget,
                    NextTimeScheduled = current.NextTimeScheduled,
                    State = (BackupRecoverConfigurationState)current.State,
                    ScheduledData = new WindowsTaskSchedulerTask.ScheduledData()
                    {
                        ScheduledDayOfMonth = current.ScheduledDayOfMonth,
                        ScheduledDayOfWeek = (DayOfWeek)current.ScheduledDayOfWeek,
                        ScheduledInterval = (Intel.EVLEVIA.PCHealthCenter.Common.TaskFrequency)current.ScheduledInterval,
                        ScheduledTimeOfDay = current.ScheduledTimeOfDay
                    }
                };
            }

            // With no instance at all, the previous Settings stay; on the first load they start
            // empty (not configured).
            if (null == Settings) Settings = new BackupSettings();

            // Any state other than Not_Configured counts as configured, and this behavior never
            // offers restore.
            Settings.IsConfigured = (Settings.State != BackupRecoverConfigurationState.Not_Configured);
            Settings.RestoreOptionAvailable = false;

            return Settings;
        }

        
        public List<BackupAndRestoreTaskViewModel> Tasks
        {
            get
            {
                // A new list on every read: a last-backup row that carries the task status and a
                // next-backup row. Both show the not-yet-set-up text when unconfigured, and both
                // need Settings to be loaded.
                return new List<BackupAndRestoreTaskViewModel>
                {
                    new BackupAndRestoreTaskViewModel
                    {
                        Name = Resources.BackupRecover_Tasks_Last_Backup,
                        Details = Settings.IsConfigured ? Settings.LastTimeTaskRun.ToTaskTime() : Resources.BackupRecover_SummaryViewModel_NotYetSetUp,
                        TaskStatus = Settings.BackupStatus
                    },
                    new BackupAndRestoreTaskViewModel
                    {
                        Name = Resources.BackupRecover_Tasks_Next_Backup,
                        Details = Settings.IsConfigured ? Settings.NextTimeScheduled.ToTaskTime() : Resources.BackupRecover_SummaryViewModel_NotYetSetUp
                    }
                };
            }
        }
        /// <summary>
        /// The password is not used. UseShellExecute must be true for the runas verb, which asks
        /// Windows for elevation, and WaitForExit blocks the caller until the setup window closes.
        /// </summary>
        public void LaunchBackup(SecureString password)
        {
            var wow64Value = new IntPtr();

            // Paired with the revert in finally, which runs even when Start throws, for example
            // when the elevation prompt is declined.
            WindowsRedirectionHelper.Wow64DisableWow64FsRedirection(ref wow64Value);
            var backupConfigProcess = new Process
            {
                StartInfo = 
                {
                    UseShellExecute = true,
                    FileName = Environment.SystemDirectory + @"\sdclt.exe",
                    Arguments = @"/configure",
                    CreateNoWindow = true,
                    Verb = "runas",
                }
            };
            try
            {
                backupConfigProcess.Start();
                backupConfigProcess.WaitForExit();
            }
            catch (Exception exception)
            {
                // The failure is logged, not rethrown, so the caller cannot tell a failed launch
                // from a completed one.
                EvleviaLogger.Instance.Error(exception, SupportInfo.LaunchWindowsBackupFails);
            }
            finally
            {
                backupConfigProcess.Dispose();
                WindowsRedirectionHelper.Wow64RevertWow64FsRedirection(wow64Value);
            }
        }

        public void BrowseRestoredFiles()
        {
            // This case should not happen. Files are restored using the Windows Restore wizard
        }

    }
}
