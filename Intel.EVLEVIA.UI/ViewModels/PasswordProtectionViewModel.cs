/*
 * Supplies two texts for the password protection view: the create-password description formatted
 * with the product name, and the PC health app name from the global application info.
 */
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    /// PasswordProtectionViewModel
    /// </summary>
    class PasswordProtectionViewModel : ViewModelBase
    {
        public string CreatePasswordDescription
        {
            get { return string.Format(Resources.PasswordProtectionViewModel_CreatePasswordDescription, ProductName); }
        }

        public string PcHealthName
        {
            get { return GlobalApplicationInfo.PcHealthAppName; }
        }
    }
}
