/*
 * Supplies the send-mail description by filling the product name into a resource format string.
 */
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;

namespace Intel.EVLEVIA.UI.ViewModels
{
    class EmailSettingsViewModel : ViewModelBase
    {
        public string DefaultSendMailDescription
        {
            get { return string.Format(Common.UI.Properties.Resources.EmailSettingsViewModel_SendMailDescription, ProductName); }
        }

    }
}
