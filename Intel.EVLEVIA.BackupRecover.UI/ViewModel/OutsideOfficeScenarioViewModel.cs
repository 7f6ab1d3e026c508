/*
 * Runs the outside-office setup wizard as a sequence of named steps kept on a stack. The first
 * read of CurrentWorkflowStep builds the stack from the Show flags set in the constructor, then
 * pops and shows the first step. Each OnNext hides the panels, shows the one for the given step,
 * pops the following step into NextWorkflowStep and raises Next for the owning view model. The
 * volume-creation step calls the partition service on a BackgroundWorker. A creation failure or a
 * missing password pushes steps back and returns the wizard to drive selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Input;
using Intel.EVLEVIA.BackupRecover.Common;

using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using Intel.EVLEVIA.BackupRecover.UI.View;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    internal sealed class OutsideOfficeScenarioViewModel : ScenarioViewModel, IDisposable
    {
        /// <summary>
        /// Each step name equals the name of its Show property, and those properties raise their
        /// change notification under these constants, so renaming a step breaks the binding of its
        /// panel.
        /// </summary>
        public const string PartitionDriveStep = "ShowPartitionDrive";
        public const string CreatingVolumeStep = "ShowCreatingVolume";
        public const string StorageVolumeCompleteStep = "ShowStorageVolumeComplete";
        public const string WindowsBackupCompleteStep = "ShowWindowsBackupComplete";
        public const string SetupCompleteStep = "ShowSetupComplete";
        public const string ExternalBackupStep = "ShowExternalBackup";

        private readonly BackgroundWorker _createPartitionbackgroundWorker = new BackgroundWorker();
        private string _currentWorkflowStep;
        private string _nextWorkflowStep;

        private bool _showCreatingVolume;
        private bool _showExternalBackup;
        private bool _showNextStep;
        private bool _showPartitionDrive;
        private bool _showSetupComplete;
        private bool _showStorageVolumeComplete;
        private bool _showWindowsBackupComplete;

        private bool _showWorkflowDebug;
        private ObservableCollection<StorageDeviceViewModel> _storageDevices;

        /// <summary>
        /// Built on the first AdvanceWorkflow call. After each OnNext, the top holds the step that
        /// follows NextWorkflowStep, unless a failure path has pushed steps back.
        /// </summary>
        private Stack<string> _workflowSteps;

        public OutsideOfficeScenarioViewModel(IBackupRecover service)
        {
            Service = service;
            CanMoveToNextStep = true;
            ShowNextStep = true;

            _createPartitionbackgroundWorker.DoWork += CreatePartitionbackgroundWorkerDoWork;
            _createPartitionbackgroundWorker.RunWorkerCompleted +=
                CreatePartitionbackgroundWorkerRunWorkerCompleted;

            // These flags decide which steps the stack will hold, because AdvanceWorkflow reads
            // them when it first builds it. If the backup partition already has a drive letter,
            // drive selection and volume creation are left out, and the wizard starts at the
            // storage-volume-complete step.
            ShowPartitionDrive = !Service.BackupPartitionInfo.DriveLetter.HasValue;

            ShowCreatingVolume = ShowPartitionDrive;

            ShowStorageVolumeComplete = true;
            ShowExternalBackup = true;
            ShowWindowsBackupComplete = true;
        }

        public IBackupRecover Service { get; set; }

        /// <summary>
        /// Filled from the system drives on the first read. The field is assigned before
        /// RefreshStorageDevices runs, so the Clear and Add calls it makes through this getter find
        /// the field set and do not trigger another refresh.
        /// </summary>
        public ObservableCollection<StorageDeviceViewModel> StorageDevices
        {
            get
            {
                if (_storageDevices == null)
                {
                    _storageDevices = new ObservableCollection<StorageDeviceViewModel>();
                    RefreshStorageDevices();
                }

                return _storageDevices;
            }
        }

        public bool ShowPartitionDrive
        {
            get { return _showPartitionDrive; }
            set
            {
                _showPartitionDrive = value;
                NotifyPropertyChanged(PartitionDriveStep);
            }
        }

        public bool ShowCreatingVolume
        {
            get { return _showCreatingVolume; }
            set
            {
                _showCreatingVolume = value;
                NotifyPropertyChanged(CreatingVolumeStep);
            }
        }

        public bool ShowStorageVolumeComplete
        {
            get { return _showStorageVolumeComplete; }
            set
            {
                _showStorageVolumeComplete = value;
                NotifyPropertyChanged(StorageVolumeCompleteStep);
            }
        }

        public bool ShowWindowsBackupComplete
        {
            get { return _showWindowsBackupComplete; }
            set
            {
                _showWindowsBackupComplete = value;
                NotifyPropertyChanged(WindowsBackupCompleteStep);
            }
        }

        public bool ShowExternalBackup
        {
            get { return _showExternalBackup; }
            set
            {
                _showExternalBackup = value;
                NotifyPropertyChanged(ExternalBackupStep);
            }
        }

        public bool ShowSetupComplete
        {
            get { return _showSetupComplete; }
            set
            {
                _showSetupComplete = value;
                NotifyPropertyChanged(SetupCompleteStep);
            }
        }

        public bool ShowNextStep
        {
            get { return _showNextStep; }
            set
            {
                _showNextStep = value;
                NotifyPropertyChanged("ShowNextStep");
            }
        }
        public ICommand BrowseNetworkDevicesCommand
        {
            get
            {
                return new RelayCommand(param => MessageBoxView.Inform("Browse Network"));
            }
        }

        public ICommand RefreshStorageDevicesCommand
        {
            get { return new RelayCommand(param => RefreshStorageDevices()); }
        }

        public override ICommand NextCommand
        {
            // A null parameter becomes an empty string, which matches no step in OnNext. Every
            // panel is hidden, yet a step is still popped, and the next read of
            // CurrentWorkflowStep sees the empty value and advances again.
            get { return new RelayCommand(param => OnNext(new EventArgs<string>(param == null ? string.Empty : param.ToString()))); }
        }

        public bool ShowWorkflowDebug
        {
            get { return _showWorkflowDebug; }
            set
            {
                _showWorkflowDebug = value;
                NotifyPropertyChanged("ShowWorkflowDebug");
            }
        }

        public string NextWorkflowStep
        {
            get { return _nextWorkflowStep; }
            set
            {
                _nextWorkflowStep = value;
                NotifyPropertyChanged("NextWorkflowStep");
            }
        }

        public string CurrentWorkflowStep
        {
            get
            {
                // The first read starts the wizard. AdvanceWorkflow must run before OnNext,
                // because OnNext clears the Show flags the stack is built from. For example, with
                // no drive letter this pops drive selection, and OnNext then pops volume creation
                // into NextWorkflowStep.
                if (string.IsNullOrEmpty(_currentWorkflowStep))
                {
                    CurrentWorkflowStep = AdvanceWorkflow();
                    OnNext(new EventArgs<string>(CurrentWorkflowStep));
                }

                return _currentWorkflowStep;
            }
            set
            {
                _currentWorkflowStep = value;
                NotifyPropertyChanged("CurrentWorkflowStep");
            }
        }

        private void CreatePartitionbackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowPartitionProgressBar = false;
            // Result is read only when the work was neither cancelled nor failed, because
            // RunWorkerCompletedEventArgs.Result throws in those cases; the short-circuit order of
            // the checks guarantees this. A false return from the service also counts as failure.
            if (e.Cancelled || e.Error != null || !(bool)e.Result)
            {
                MessageBoxView.Error(Resources.BackupRecover_OutsideOfficeScenarioViewModel_CreatePartitionFailed);
                if (e.Error != null) EvleviaLogger.Instance.Error(e.Error.ToString());

                // The creating step and the step popped after it go back on the stack so that,
                // after the user picks a drive again, the next step is another creation attempt.
                _workflowSteps.Push(NextWorkflowStep);
                _workflowSteps.Push(CreatingVolumeStep);
                OnNext(new EventArgs<string>(PartitionDriveStep));
                return;
            }

            // On success the wizard moves to the step popped when volume creation was shown, which
            // with the constructor's flags is the storage-volume-complete step.
            OnNext(new EventArgs<string>(NextWorkflowStep));
        }

        private void CreatePartitionbackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
             // Runs on a worker thread with the password passed to RunWorkerAsync; the completion
             // handler reads back the boolean the service returns.
             e.Result = Service.CreatePartition((string)e.Argument);
        }

        private string AdvanceWorkflow()
        {
            // The stack is built only once, with steps pushed in reverse so they pop in wizard
            // order: drive selection, volume creation, storage volume complete, Windows backup
            // complete, external backup, setup complete. Only flagged steps are pushed, except
            // setup complete, which always sits at the bottom.
            if (_workflowSteps == null)
            {
                _workflowSteps = new Stack<string>();
                _workflowSteps.Push(SetupCompleteStep);

                if (ShowExternalBackup)
                {
                    _workflowSteps.Push(ExternalBackupStep);
                }

                if (ShowWindowsBackupComplete)
                {
                    _workflowSteps.Push(WindowsBackupCompleteStep);
                }

                if (ShowStorageVolumeComplete)
                {
                    _workflowSteps.Push(StorageVolumeCompleteStep);
                }

                if (ShowCreatingVolume)
                {
                    _workflowSteps.Push(CreatingVolumeStep);
                }

                if (ShowPartitionDrive)
                {
                    _workflowSteps.Push(PartitionDriveStep);
                }
            }

            if (_workflowSteps.Count > 0)
            {
                return _workflowSteps.Pop();
            }

            return string.Empty;
        }

        protected override void OnNext(EventArgs<string> e)
        {
            // Five panels are hidden and CanMoveToNextStep is set before the switch, so each step
            // starts from the same state. Only the volume-creation and Windows-backup cases turn
            // Next off again.
            CurrentWorkflowStep = e.Value;

            ShowPartitionDrive = false;
            ShowCreatingVolume = false;
            ShowStorageVolumeComplete = false;
            ShowWindowsBackupComplete = false;
            ShowExternalBackup = false;
            CanMoveToNextStep = true;

            switch (CurrentWorkflowStep)
            {
                case PartitionDriveStep:
                    ShowPartitionDrive = true;
                    break;

                case CreatingVolumeStep:
                    CanMoveToNextStep = false;
                    ShowCreatingVolume = true;
                    ShowPartitionProgressBar = true;
                    CreatePartition();
                    break;

                case StorageVolumeCompleteStep:
                    ShowStorageVolumeComplete = true;
                    NextStepText = Resources.ScenarioSelectionView_Launch_Windows_Backup;
                    break;

                case WindowsBackupCompleteStep:
                    BackupRecover.LaunchWindowsBackup();
                    ShowWindowsBackupComplete = true;
                    NextStepText = Resources.Next_Button;
                    CanMoveToNextStep = false;
                    break;

                case ExternalBackupStep:
                    ShowExternalBackup = true;
                    break;

                case SetupCompleteStep:
                    ShowSetupComplete = true;
                    ShowNextStep = false;
                    break;
            }

            // A step that already sent the wizard elsewhere (creation that cannot start goes back
            // to drive selection) has popped the following step and raised Next itself.
            if (_currentWorkflowStep != e.Value) return;

            // Popping after the step is shown keeps NextWorkflowStep one step ahead of
            // CurrentWorkflowStep. base.OnNext then raises Next with the step just shown, not the
            // following one.
            NextWorkflowStep = AdvanceWorkflow();

            base.OnNext(e);
        }

        bool _showPartitionProgressBar;
        public bool ShowPartitionProgressBar
        {
            get { return _showPartitionProgressBar; }
            set
            {
                _showPartitionProgressBar = value;
                NotifyPropertyChanged("ShowPartitionProgressBar");
            }
        }

        

        private void CreatePartition()
        {
            var loginService = new LoginService();
            string password;
            // If no stored password is available, the user is sent to set one, and it is read
            // again. Only if both checks fail does the wizard return to drive selection.
            if(loginService.GetPassword(out password) || 
                (Service.ApplicationSettings.CheckConfiguredAndDirectToSetPasswordDialog() && loginService.GetPassword(out password)))            
            {
                // The password goes to the worker as its argument and reaches
                // Service.CreatePartition on a background thread.
                _createPartitionbackgroundWorker.RunWorkerAsync(password);
            }
            else
            {
                // Unlike the completion handler, this pushes back only the creating step. It runs
                // inside OnNext for that step, before the following step has been popped, so that
                // step is still on the stack. The nested OnNext then pops the creating step into
                // NextWorkflowStep.
                _workflowSteps.Push(CreatingVolumeStep);
                OnNext(new EventArgs<string>(PartitionDriveStep));
            }
        }

        private void RefreshStorageDevices()
        {
            StorageDevices.Clear();

            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo driveInfo in drives)
            {
                // IsReady is checked first because reading the size of a drive that is not ready
                // throws. A ready CD-ROM drive is still skipped by the type check.
                if (driveInfo.IsReady && IsDriveTypeSupportedForBackup(driveInfo.DriveType))
                {
                    var storageDeviceViewModel = new StorageDeviceViewModel
                    {
                        TotalSpace = driveInfo.TotalSize,
                        FreeSpace = driveInfo.AvailableFreeSpace,
                        Destination = driveInfo.Name
                    };

                    StorageDevices.Add(storageDeviceViewModel);
                }
            }
        }

        /// <summary>
        /// Removable, fixed and network drives are accepted; every other type, including CDRom,
        /// Ram, NoRootDirectory and Unknown, returns false.
        /// </summary>
        private static bool IsDriveTypeSupportedForBackup(DriveType driveTypeToCheck)
        {
            switch (driveTypeToCheck)
            {
                case DriveType.Removable:
                    return true;
                case DriveType.Fixed:
                    return true;
                case DriveType.Network:
                    return true;
            }

            return false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            _createPartitionbackgroundWorker.Dispose();
        }

        #endregion
    }
}
