/*
 * Holds a pair of bindable flags for each of three setup parts: the storage volume, the local
 * backup and the external backup. One flag says the part was selected and one says it was
 * completed. Every setter stores its value and then raises a property-changed notification under
 * the property's own name, with no equality check. Bound views therefore refresh on each
 * assignment, even one that repeats the current value. Each notification string must match its
 * property name exactly, or bindings miss the change.
 */
using System.Security.AccessControl;
using System.Windows;
using Intel.EVLEVIA.BackupRecover.UI.View;
using Intel.EVLEVIA.Common.UI;
using Microsoft.Win32;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.BackupRecover.Common;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    internal class OutsideOfficeScenarioStepsViewModel : ViewModelBase
    {
        /// <summary>
        /// The six fields start false, so every part reads as neither selected nor completed until
        /// a setter runs.
        /// </summary>
        private bool _externalBackupCompleted;
        private bool _externalBackupSelected;
        private bool _localBackupCompleted;
        private bool _localBackupSelected;
        private bool _storageVolumeCompleted;
        private bool _storageVolumeSelected;

        public bool StorageVolumeSelected
        {
            get { return _storageVolumeSelected; }
            set
            {
                _storageVolumeSelected = value;
                NotifyPropertyChanged("StorageVolumeSelected");
            }
        }

        public bool StorageVolumeCompleted
        {
            get { return _storageVolumeCompleted; }
            set
            {
                _storageVolumeCompleted = value;
                NotifyPropertyChanged("StorageVolumeCompleted");
            }
        }

        public bool LocalBackupSelected
        {
            get { return _localBackupSelected; }
            set
            {
                _localBackupSelected = value;
                NotifyPropertyChanged("LocalBackupSelected");
            }
        }

        public bool LocalBackupCompleted
        {
            get { return _localBackupCompleted; }
            set
            {
                _localBackupCompleted = value;
                NotifyPropertyChanged("LocalBackupCompleted");
            }
        }

        public bool ExternalBackupSelected
        {
            get { return _externalBackupSelected; }
            set
            {
                _externalBackupSelected = value;
                NotifyPropertyChanged("ExternalBackupSelected");
            }
        }

        public bool ExternalBackupCompleted
        {
            get { return _externalBackupCompleted; }
            set
            {
                _externalBackupCompleted = value;
                NotifyPropertyChanged("ExternalBackupCompleted");
            }
        }
    }
}
