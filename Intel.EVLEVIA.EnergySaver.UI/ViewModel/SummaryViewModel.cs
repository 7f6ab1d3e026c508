/*
 * Drives the energy-saver tile on the summary screen. It takes its title and text from the
 * application model, reads IsConfigured from the service at construction, and always shows the
 * setup button. SetupCommand opens the setup window modally, replaces the tasks view model so its
 * rows reload from the service, and reads the configured state again. The imported TasksViewModel
 * is passed straight through to the base class.
 */
namespace Intel.EVLEVIA.EnergySaver.UI.ViewModel
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Input;
    using Common;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Controls;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Microsoft.Win32;
    using Utils;
    using View;

    /// <summary>
    /// Exports the Summary VM.
    /// </summary>
    [Export]
    internal class SummaryViewModel : StatusViewModelBase<EnergySaverTasksViewModel>
    {
        private readonly IApplicationSettings _applicationSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryViewModel" /> class.
        /// </summary>
        /// <param name="service">The Service.</param>
        /// <param name="application">The application model.</param>
        /// <param name="applicationSettings">The application settings handler.</param>
        [ImportingConstructor]
        public SummaryViewModel(IEnergySaverService service, ApplicationModel application, IApplicationSettings applicationSettings)
        {
            _applicationSettings = applicationSettings;
            Service = service;
            ApplicationModel = application;

            // The constructor accepts a null application or service and only uses each when
            // present; SetupCommand, by contrast, calls Service directly.
            if (application != null)
            {
                SummaryTitleText = application.ApplicationName;
                SummaryText = application.ShortDescription;
            }

            if (Service != null)
            {
                IsConfigured = Service.Load().IsConfigured;
            }

            this.ShowSetupButton = true;
        }

        #region Properties

        private ApplicationModel ApplicationModel { get; set; }

        /// <summary>
        /// Gets or sets the energy saver task view model.
        /// </summary>
        [Import]
        public override EnergySaverTasksViewModel TasksViewModel
        {
            get
            {
                return base.TasksViewModel;
            }

            set
            {
                base.TasksViewModel = value;
            }
        }      

        #region ICommands

        #region SetupCommand

        /// <inheritdoc/>
        public override ICommand SetupCommand
        {
            get
            {
                return new RelayCommand(param =>
                    {
                        var login = new LoginService();
                        
                        // Setup opens only if the service is already configured or the settings
                        // check returns true; otherwise no window is shown and only IsConfigured
                        // is read again below.
                        if (LoginService.CheckServiceConfigured() || _applicationSettings.CheckConfiguredAndDirectToSetPasswordDialog())
                        {
                            var window = new SetupView { DataContext = new SetupViewModel(Service, ApplicationModel), Owner = Application.Current.MainWindow };
                            window.ShowDialog();
                            // A fresh EnergySaverTasksViewModel has no cached rows, so the next
                            // read of its Tasks calls Load and shows what the dialog saved.
                            this.TasksViewModel = new EnergySaverTasksViewModel(Service);
                        }

                        // This is read again whether or not the dialog was shown or saved, so a
                        // cancelled setup leaves the flag as the service reports it.
                        this.IsConfigured = Service.Load().IsConfigured;

                        // Only a configured result clears the edit-settings text and raises the
                        // IsConfigured and ShowApplicationSummary notices.
                        if (this.IsConfigured)
                        {
                            this.SetupEditSettingsText = string.Empty;
                            this.NotifyPropertyChanged("IsConfigured");
                            this.NotifyPropertyChanged("ShowApplicationSummary");
                        }
                    });
            }
        }

        #endregion
        #endregion

        private IEnergySaverService Service { get; set; }

        /// <summary>
        /// The tile always reports that administrator rights are needed, whatever the configured
        /// state.
        /// </summary>
        public override bool IsAdminRequired
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserLocalAdmin
        {
            get
            {
                // The user counts as local admin when the base check passes or, failing that, when
                // the service is already configured.
                return base.IsUserLocalAdmin || Intel.EVLEVIA.Common.UI.LoginService.CheckServiceConfigured();
            }
        }
        
        #endregion
    }
}
