using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.BackupRecover.UI.View;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Common.UI.ViewModels;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    /// <summary>
    /// The backup's summary: last and next backup (or File History's state and frequency) and the
    /// schedule; it follows the service's changes. Setup opens the scenario wizard, Back up now
    /// the system's backup, Restore files the restore page (when File History is on).
    /// </summary>
    [Export]
    internal class SummaryViewModel : StatusViewModelBase<BackupAndRestoreTasksViewModel>
    {
        private readonly IBackupRecover _service;

        [ImportingConstructor]
        public SummaryViewModel(IBackupRecover service, BackupAndRestoreTasksViewModel tasksViewModel)
        {
            _service = service;
            SummaryTitleText = service.Application.ApplicationName;
            SummaryText = service.Application.ShortDescription;
            ShowSetupButton = true;
            TasksViewModel = tasksViewModel;
            Refresh();
            service.PropertyChanged += OnServiceChanged;
        }

        public bool RestoreOptionAvailable
        {
            get { return _service.BackupSettings.RestoreOptionAvailable; }
        }

        public override bool IsAdminRequired
        {
            get { return true; }
        }

        public override bool IsUserLocalAdmin
        {
            get { return base.IsUserLocalAdmin || LoginService.CheckServiceConfigured(); }
        }

        /// <summary>
        /// Opens the setup dialog once the service has a password.
        /// </summary>
        public override ICommand SetupCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (LoginService.CheckServiceConfigured() || _service.ApplicationSettings.CheckConfiguredAndDirectToSetPasswordDialog())
                    {
                        var window = new SetupView { DataContext = new SetupViewModel(_service), Owner = Application.Current.MainWindow };
                        window.ShowDialog();
                        Refresh();
                    }
                });
            }
        }

        /// <summary>
        /// Opens the system's backup (Windows Backup or File History) with the service password.
        /// </summary>
        public ICommand BackupNowCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    SecureString password;
                    if (new LoginService().GetPassword(out password))
                    {
                        _service.LaunchBackup(password);
                    }
                });
            }
        }

        /// <summary>
        /// Opens the restore page.
        /// </summary>
        public ICommand RestoreFilesCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var restore = new RestoreFilesViewModel();
                    restore.DetailsViewModel.Service = _service;
                    new RestoreFilesView { DataContext = restore, Owner = Application.Current.MainWindow }.ShowDialog();
                });
            }
        }

        private void OnServiceChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            IsConfigured = _service.BackupSettings.IsConfigured;
            SetupEditSettingsText = IsConfigured ? string.Empty : Resources.BackupRecover_SummaryViewModel_NotYetSetUp;
            NotifyPropertyChanged("RestoreOptionAvailable");
        }
    }
}
