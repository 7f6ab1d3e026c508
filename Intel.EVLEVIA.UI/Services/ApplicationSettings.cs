using System.ComponentModel.Composition;
using System.Windows;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Contracts;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.UI.Views;

namespace Intel.EVLEVIA.UI.Services
{
    /// <summary>
    /// Leads the user to set the service password when the service is not configured yet: the
    /// settings window opens at the password tab. The applets reach it through
    /// IApplicationSettings.
    /// </summary>
    [Export(typeof(IApplicationSettings))]
    public class ApplicationSettings : IApplicationSettings
    {
        private const int PasswordTabIndex = 0;

        /// <summary>
        /// True when the service has a password (already, or set in the window).
        /// </summary>
        public bool CheckConfiguredAndDirectToSetPasswordDialog()
        {
            if (LoginService.CheckServiceConfigured())
                return true;

            var viewModel = new ApplicationSettingsViewModel();
            viewModel.DetailsViewModel.SelectedTabIndex = PasswordTabIndex;
            var settingsDialog = new ApplicationSettingsView { DataContext = viewModel };
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                settingsDialog.Owner = Application.Current.MainWindow;
            settingsDialog.ShowDialog();
            return viewModel.PasswordSet;
        }
    }
}
