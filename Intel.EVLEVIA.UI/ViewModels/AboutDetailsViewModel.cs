/*
 * View model for the about view, exposing version, attribution and description strings built from
 * localized resources.
 */
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Utils;
using System.Reflection;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class AboutDetailsViewModel : ViewModelBase
    {
        public string ApplicationVersion
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format(Common.UI.Properties.Resources.AboutDetailsView_AppVersion, version.Major, version.Minor, version.Build, version.Revision);
            }
        }

        public string PoweredBy { get { return LocalizedMessages.GetMessage(MessagesId.PoweredBy); } }

        /// <summary>
        /// Settable flag that nothing in this class reads.
        /// </summary>
        public bool UseCustomProductName { get; set; }

        public string AboutDescription
        {
            get
            {
                return string.Format(Common.UI.Properties.Resources.AboutDetailsView_AppDescription, ProductName);
            }
        }

        public bool ShowUpAppString
        {
            get
            {
                //if the user should not see a custom string then no point in it being shipped.
                return false;
            }
        }
    }
}
