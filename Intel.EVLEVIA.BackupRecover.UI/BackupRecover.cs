/*
 * Gives the UI the backup state by delegating to one of two backup behaviors, chosen once from the
 * Windows version. A message watcher built from the behavior's WatcherString calls LoadSettings on
 * every event. LoadSettings reloads BackupSettings from the behavior, drops the cached Tasks list
 * and raises change notifications so that bindings read again. Partition data and the
 * create-partition and configure operations are static WMI calls wrapped in
 * EvleviaServiceController.ServiceRestarter, and they use the scope the constructor sets. Settings
 * and Tasks load on first read, and Dispose releases the watcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Security;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Contracts;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.BackupRecover.Common.WMI;
using Intel.EVLEVIA.BackupRecover.UI.ViewModel;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.ServiceManager.Common;
using static Intel.EVLEVIA.ServiceManager.PCHealthCenter;
using System.Management;
using System.Text;
using TaskFrequency = Intel.EVLEVIA.PCHealthCenter.Common.TaskFrequency;
using WmiBackupRecover = Intel.EVLEVIA.BackupRecover.Common.WMI.BackupRecover;


namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// This is responsible to retrieve the state of the Backup Recover service
    /// </summary>
    [Export(typeof(IBackupRecover))]
    class BackupRecover : IBackupRecover, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Returned by Application; it starts in Getting_Status, and the constructor replaces the
        /// ShortDescription that ApplicationModel set.
        /// </summary>
        private readonly IApplicationModel _application;

        /// <summary>
        /// Created and started once in the constructor, and set to null by Dispose.
        /// </summary>
        private MessageEventWatcherImpl _watcher;

        private BackupSettings _backupSettings;
        /// <summary>
        /// Set once in the constructor and never replaced, so every settings load, task list,
        /// launch and browse for this object goes to the same behavior.
        /// </summary>
        private IBackupBehavior backupBehavior;

        /// <summary>
        /// Cache behind Tasks; null means the next read asks the behavior to build the rows again.
        /// </summary>
        private List<BackupAndRestoreTaskViewModel> _tasks;

        /// <summary>
        /// Filled in place on each BackupPartitionInfo read, so it holds the most recent WMI
        /// result.
        /// </summary>
        private BackupPartitionInfo _backupPartitionInfo;

        /// <summary>
        /// The behavior is picked by Windows version. Vista and Windows 7 get the backup schedule;
        /// Windows 8 and later get File History. Status stays Getting_Status until
        /// ApplicationViewModel sets it.
        /// </summary>
        public BackupRecover()
        {
            _application = new ApplicationModel
            {
                Status = ApplicationStatus.Getting_Status,
            };

            // Settings to show Backup or File History
            if (WindowsVersion.Version < Intel.EVLEVIA.Utils.Version.Windows8)
            {
                _application.ShortDescription = Resources
                    .ApplicationModel_ApplicationModel_Backup_ShortDescription;
                backupBehavior = new BackupRestoreBehavior();
            } else
            {
                _application.ShortDescription = Resources
                    .FileHistoryDescription;
                backupBehavior = new FileHistoryBehavior();
            }

            if (null == _watcher)
            {
                // Each event this watcher raises goes to HandleAlert, which reloads everything.
                _watcher = new MessageEventWatcherImpl(backupBehavior.WatcherString);
                _watcher.EventArrived += HandleAlert;
            }
            _watcher.Start();

            // The scope is stored statically on the WMI wrapper class, so later static calls such
            // as GetBackupPartitionInfo, CreatePartition and Configure all use this namespace.
            var scope = new ManagementScope(@"root\SynoLor");
            WmiBackupRecover.StaticScope = scope;
        }

        /// <summary>
        /// The message content is ignored; any event triggers a full reload.
        /// </summary>
        private void HandleAlert(EvleviaMessage alert)
        {
            LoadSettings();
        }

        public BackupSettings BackupSettings
        {
            get
            {
                // Loaded on first read; after that only watcher events refresh the value.
                if (null == _backupSettings) LoadSettings();
                return _backupSettings;
            }
            private set
            {
                _backupSettings = value;
                NotifyPropertyChanged("BackupSettings");
            }
        }

        public BackupPartitionInfo BackupPartitionInfo
        {
            get
            {
                // Nothing is cached: every read of this property queries WMI again, so
                // PartitionDrive, CandidatePartitionDrive and PartitionSize each make their own
                // call.
                Func<BackupPartitionInfo> func = () =>
                {
                    char driveLetter;
                    char candidateDriveLetter;

                    WmiBackupRecover.GetBackupPartitionInfo(out candidateDriveLetter, out driveLetter, out _backupPartitionInfo.Size);

                    // WMI reports "no letter" as '\0', which becomes an empty Nullable rather than
                    // a '\0' character.
                    _backupPartitionInfo.DriveLetter = (driveLetter != '\0') ? driveLetter : (char?)null;
                    _backupPartitionInfo.CandidateDriveLetter = (candidateDriveLetter != '\0') ? candidateDriveLetter : (char?)null;

                    return _backupPartitionInfo;
                };

                return EvleviaServiceController.ServiceRestarter(func);
            }
            private set
            {
                _backupPartitionInfo = value;
            }
        }

        public string PartitionDrive
        {
            get
            {
                // When there is no drive letter, Nullable.ToString gives an empty string, so the
                // text starts with a quote followed directly by the colon.
                return PartitionDriveString(BackupPartitionInfo.DriveLetter.ToString());
            }
        }

        public string CandidatePartitionDrive
        {
            get
            {
                return PartitionDriveString(BackupPartitionInfo.CandidateDriveLetter.ToString());
            }
        }

        /// <summary>
        /// Example: letter "e" becomes a quoted "E:\ " followed by NewPartitionLabelName; the
        /// letter is upper-cased, and a space follows the backslash.
        /// </summary>
        private static string PartitionDriveString(string letter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('"');
            sb.Append(letter.ToUpper());
            sb.Append(@":\ ");
            sb.Append(BackupPartitionInfo.NewPartitionLabelName);
            sb.Append("\"");
            return sb.ToString();
        }

        public Int64 PartitionSize
        {

            get
            {
                // Integer division by a fixed divisor, so any remainder is dropped and a Size
                // below the divisor gives 0.
                return BackupPartitionInfo.Size / 1069547520L;
            }
        }

        public int PartitionSizeRatio
        {
            get
            {
                return BackupPartitionInfo.NewPartitionSizeRatio;
            }
        }

        /// <summary>
        /// Order matters: the settings are replaced first, then Tasks is cleared so its next read
        /// builds rows from the new settings. The BackupSettings setter has already raised one
        /// notification, and a second one follows "Service".
        /// </summary>
        private void LoadSettings()
        {
            BackupSettings = backupBehavior.LoadSettings();
            Tasks = null;
            NotifyPropertyChanged("Service");
            NotifyPropertyChanged("BackupSettings");
        }

        public IApplicationModel Application
        {
            get { return _application; }
        }

        /// <summary>
        /// The main UI's settings dialog (exported by the main UI).
        /// </summary>
        [Import]
        public IApplicationSettings ApplicationSettings { get; set; }

        /// <summary>
        /// Creates the backup partition through the service (EVLEVIA_BackupRecover.CreatePartition
        /// with the service password); true when the service returns 0.
        /// </summary>
        public bool CreatePartition(string password)
        {
            Func<bool> func = () => WmiBackupRecover.CreatePartition(password.ToCharArray()) == 0;

            return EvleviaServiceController.ServiceRestarter(func);
        }

        /// <summary>
        /// Opens Windows Backup's setup (sdclt.exe /configure, elevated) and waits until it closes;
        /// a failure to start it is logged.
        /// </summary>
        public static void LaunchWindowsBackup()
        {
            new BackupRestoreBehavior().LaunchBackup(null);
        }

        /// <summary>
        /// True only when the WMI Configure call returns 0; like the instance operations, it runs
        /// through ServiceRestarter.
        /// </summary>
        public static bool ConfigureState()
        {
            
            Func<bool> func = () => WmiBackupRecover.Configure() == 0;

            return EvleviaServiceController.ServiceRestarter(func);
        }

        public List<BackupAndRestoreTaskViewModel> Tasks
        {
            get
            {
                // Kept until LoadSettings clears it. The behaviors build their rows from their own
                // Settings, which is filled by their LoadSettings.
                if (null != _tasks) return _tasks;
                _tasks = backupBehavior.Tasks;
                return _tasks;
            }
            private set
            {
                _tasks = value;
                NotifyPropertyChanged("Tasks");
            }
        }

        public string BackupScheduleString
        {
            get
            {
                // Reading BackupSettings loads the settings if none have been loaded yet.
                var time = BackupSettings.NextTimeScheduled.ToShortTimeString();
                var schedulingOptions = BackupSettings.ScheduledData;

                // Example: Weekly with Monday and a 9:00 next run fills the weekly text with the
                // day first and the short time second. Intervals outside the four cases give null.
                switch (schedulingOptions.ScheduledInterval)
                {
                    case TaskFrequency.Daily:
                        return String.Format(Resources.BackupRecover_BackupScheduleString_You_are_backing_up_files_daily, time);
                    case TaskFrequency.Weekly:
                        return String.Format(Resources.BackupRecover_BackupScheduleString_You_are_backing_up_weekly, BackupSettings.ScheduledData.ScheduledDayOfWeek, time);
                    case TaskFrequency.Monthly:
                        return String.Format(Resources.BackupRecover_BackupScheduleString_You_are_backing_up_files_on_the__0__of_each_month, BackupSettings.ScheduledData.ScheduledDayOfMonth, time);
                    case TaskFrequency.Monthly_Last_Day:
                        return String.Format(Resources.BackupRecover_BackupScheduleString_You_are_backing_up_files_on_the_last_day_of_each_month_, time);
                    default:
                        return null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers there is nothing to raise.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Backup Interface Implementation
        /// <summary>
        /// The password is passed on unchanged; both behaviors shown ignore it.
        /// </summary>
        public void LaunchBackup(SecureString password)
        {
            backupBehavior.LaunchBackup(password);
        }

        public void BrowseRestoredFiles()
        {
            backupBehavior.BrowseRestoredFiles();
        }

        #endregion // BackupInterface

        #region IDisposable Members

        /// <summary>
        /// Private pointer to say whether we have disposed our resources
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Internal implementation of the IDiposable Dispose logic
        /// </summary>
        /// <param name="disposing">Whether we are disposing or not</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            // The watcher is released only on the Dispose path; the finalizer passes false and
            // leaves managed objects alone.
            if (disposing && null != _watcher)
            {
                _watcher.Dispose();
                _watcher = null;
            }

            // Set on both paths, so any later call returns at once.
            _disposed = true;
        }

        /// <summary>
        /// Implementation of the Dispose of the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Dispose has already done the cleanup, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of the finalize part of the IDisposable interface
        /// </summary>
        ~BackupRecover()
        {
            Dispose(false);
        }

        #endregion
    }
}
