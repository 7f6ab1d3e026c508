/*
 * Drives the USB blocker's summary pane. At construction and after each setup click, Load rebuilds
 * the category list from the service. It marks the pane configured when the policy is not None,
 * and sets the shared ApplicationModel's status from the base class's severity for the blocker's
 * id.
 */
namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Input;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.UsbBlocker.Common;
    using Intel.EVLEVIA.UsbBlocker.UI.View;

    /// <summary>
    /// The USB blocker's summary: which device categories are allowed, once a policy blocks one;
    /// the tile's status follows the service's severity for the blocker.
    /// </summary>
    [Export]
    internal class SummaryViewModel : StatusViewModelBase<UsbBlockerTasksViewModel>
    {
        private readonly IUsbBlocker _service;
        private readonly ApplicationModel _application;
        private readonly IApplicationSettings _applicationSettings;

        [ImportingConstructor]
        public SummaryViewModel(IUsbBlocker service, ApplicationModel application, IApplicationSettings applicationSettings)
        {
            _service = service;
            _application = application;
            _applicationSettings = applicationSettings;
            SummaryTitleText = application.ApplicationName;
            SummaryText = application.ShortDescription;
            ShowSetupButton = true;
            Load();
        }

        public override bool IsAdminRequired
        {
            get { return true; }
        }

        public override bool IsUserLocalAdmin
        {
            // A user who is not a local administrator still counts as one once the login service
            // reports it is configured.
            get { return base.IsUserLocalAdmin || LoginService.CheckServiceConfigured(); }
        }

        /// <summary>
        /// Opens the setup dialog (once the service has a password) and reads the policy again.
        /// </summary>
        public override ICommand SetupCommand
        {
            get
            {
                // A new RelayCommand is built on each read of this property.
                return new RelayCommand(param =>
                {
                    if (LoginService.CheckServiceConfigured() || _applicationSettings.CheckConfiguredAndDirectToSetPasswordDialog())
                    {
                        // The main window owns the dialog, so it stays above that window while
                        // ShowDialog blocks until it closes.
                        var window = new SetupView { DataContext = new SetupViewModel(_service, _application), Owner = Application.Current.MainWindow };
                        window.ShowDialog();
                    }
                    // Load runs whether or not the dialog was shown, so the list, configured flag
                    // and status are read afresh after every click.
                    Load();
                });
            }
        }

        private void Load()
        {
            TasksViewModel = new UsbBlockerTasksViewModel(_service);
            IsConfigured = !_service.Policy.None;
            _application.Status = GetApplicationSeverity(UsbBlockerImpl.ApplicationId);
        }
    }
}
