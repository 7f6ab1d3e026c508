using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.UI.ConfigurationWizard.Properties;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.ViewModels.Shell
{
    /// <summary>
    /// The licence agreement shown before the wizard: Accept ends the dialog with true, Decline
    /// with false; closing it otherwise leaves no result, which the host takes as declined.
    /// </summary>
    public class IntelLicenseAgreementViewModel : ViewModelBase
    {
        public IntelLicenseAgreementViewModel()
        {
            AcceptCommand = new RelayCommand<Window>(window => window.DialogResult = true);
            DeclineCommand = new RelayCommand<Window>(window => window.DialogResult = false);
        }

        public string Title
        {
            get { return Resources_Wizard.LicenseAgreementTitle; }
        }

        public string LicenseAgreement
        {
            get { return LocalizedMessages.GetMessage(MessagesId.IntelLicenseAgreement); }
        }

        public ICommand AcceptCommand { get; private set; }
        public ICommand DeclineCommand { get; private set; }
    }
}
