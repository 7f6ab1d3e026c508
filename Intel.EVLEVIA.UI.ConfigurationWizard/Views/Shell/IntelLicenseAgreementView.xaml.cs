using System.Windows;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.Views.Shell
{
    /// <summary>
    /// The licence agreement dialog (IntelLicenseAgreementViewModel).
    /// </summary>
    public partial class IntelLicenseAgreementView : Window
    {
        public IntelLicenseAgreementView()
        {
            InitializeComponent();
        }
    }
}
