namespace Intel.EVLEVIA.UI.ConfigurationWizard.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The texts of the configuration wizard (Resources_Wizard.resx), looked up in the culture
    /// Culture, else the UI culture.
    /// </summary>
    public class Resources_Wizard
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources_Wizard()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Intel.EVLEVIA.UI.ConfigurationWizard.Properties.Resources_Wizard", typeof(Resources_Wizard).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture of the texts; null for the current UI culture.
        /// </summary>
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string EvleviaNotInstalled
        {
            get { return ResourceManager.GetString("EvleviaNotInstalled", resourceCulture); }
        }

        public static string WizardTitle
        {
            get { return ResourceManager.GetString("WizardTitle", resourceCulture); }
        }

        public static string LicenseAgreementTitle
        {
            get { return ResourceManager.GetString("LicenseAgreementTitle", resourceCulture); }
        }

        public static string Accept
        {
            get { return ResourceManager.GetString("Accept", resourceCulture); }
        }

        public static string Decline
        {
            get { return ResourceManager.GetString("Decline", resourceCulture); }
        }

        public static string Back
        {
            get { return ResourceManager.GetString("Back", resourceCulture); }
        }

        public static string Next
        {
            get { return ResourceManager.GetString("Next", resourceCulture); }
        }

        public static string Finish
        {
            get { return ResourceManager.GetString("Finish", resourceCulture); }
        }

        public static string ApplicationsStepTitle
        {
            get { return ResourceManager.GetString("ApplicationsStepTitle", resourceCulture); }
        }

        public static string ApplicationsStepDescription
        {
            get { return ResourceManager.GetString("ApplicationsStepDescription", resourceCulture); }
        }

        public static string AddApplication
        {
            get { return ResourceManager.GetString("AddApplication", resourceCulture); }
        }

        public static string RemoveApplication
        {
            get { return ResourceManager.GetString("RemoveApplication", resourceCulture); }
        }

        public static string MoveUp
        {
            get { return ResourceManager.GetString("MoveUp", resourceCulture); }
        }

        public static string MoveDown
        {
            get { return ResourceManager.GetString("MoveDown", resourceCulture); }
        }

        public static string ApplicationName
        {
            get { return ResourceManager.GetString("ApplicationName", resourceCulture); }
        }

        public static string LaunchCommand
        {
            get { return ResourceManager.GetString("LaunchCommand", resourceCulture); }
        }

        public static string LaunchCommandArguments
        {
            get { return ResourceManager.GetString("LaunchCommandArguments", resourceCulture); }
        }

        public static string Description
        {
            get { return ResourceManager.GetString("Description", resourceCulture); }
        }

        public static string LargeImage
        {
            get { return ResourceManager.GetString("LargeImage", resourceCulture); }
        }

        public static string DescriptionImage
        {
            get { return ResourceManager.GetString("DescriptionImage", resourceCulture); }
        }

        public static string DescriptionLinkText
        {
            get { return ResourceManager.GetString("DescriptionLinkText", resourceCulture); }
        }

        public static string DescriptionLinkUri
        {
            get { return ResourceManager.GetString("DescriptionLinkUri", resourceCulture); }
        }

        public static string NewApplicationName
        {
            get { return ResourceManager.GetString("NewApplicationName", resourceCulture); }
        }

        public static string SettingsSaved
        {
            get { return ResourceManager.GetString("SettingsSaved", resourceCulture); }
        }

        public static string SettingsStepTitle
        {
            get { return ResourceManager.GetString("SettingsStepTitle", resourceCulture); }
        }

        public static string LicenseAgreement
        {
            get { return ResourceManager.GetString("LicenseAgreement", resourceCulture); }
        }

        public static string BackgroundColor
        {
            get { return ResourceManager.GetString("BackgroundColor", resourceCulture); }
        }

        public static string CustomLogoLeftFile
        {
            get { return ResourceManager.GetString("CustomLogoLeftFile", resourceCulture); }
        }

        public static string CustomLogoRightFile
        {
            get { return ResourceManager.GetString("CustomLogoRightFile", resourceCulture); }
        }

        public static string DesktopIconFile
        {
            get { return ResourceManager.GetString("DesktopIconFile", resourceCulture); }
        }

        public static string TrayIconSuccessFile
        {
            get { return ResourceManager.GetString("TrayIconSuccessFile", resourceCulture); }
        }

        public static string TrayIconWarningFile
        {
            get { return ResourceManager.GetString("TrayIconWarningFile", resourceCulture); }
        }

        public static string TrayIconErrorFile
        {
            get { return ResourceManager.GetString("TrayIconErrorFile", resourceCulture); }
        }

        public static string CompanyName
        {
            get { return ResourceManager.GetString("CompanyName", resourceCulture); }
        }

        public static string CompanyWebsite
        {
            get { return ResourceManager.GetString("CompanyWebsite", resourceCulture); }
        }

        public static string SupportEmail
        {
            get { return ResourceManager.GetString("SupportEmail", resourceCulture); }
        }

        public static string SupportPhoneNumber
        {
            get { return ResourceManager.GetString("SupportPhoneNumber", resourceCulture); }
        }

        public static string CompanyMailingAddress
        {
            get { return ResourceManager.GetString("CompanyMailingAddress", resourceCulture); }
        }

        public static string WelcomeWindowText
        {
            get { return ResourceManager.GetString("WelcomeWindowText", resourceCulture); }
        }

        public static string WelcomeWindowImageFile
        {
            get { return ResourceManager.GetString("WelcomeWindowImageFile", resourceCulture); }
        }

        public static string HybridImage
        {
            get { return ResourceManager.GetString("HybridImage", resourceCulture); }
        }

        public static string HybridImageTooltip
        {
            get { return ResourceManager.GetString("HybridImageTooltip", resourceCulture); }
        }

        public static string HybridLaunchCommand
        {
            get { return ResourceManager.GetString("HybridLaunchCommand", resourceCulture); }
        }

        public static string HybridLaunchCommandArguments
        {
            get { return ResourceManager.GetString("HybridLaunchCommandArguments", resourceCulture); }
        }

        public static string HideCarousel
        {
            get { return ResourceManager.GetString("HideCarousel", resourceCulture); }
        }

        public static string ShowUnconfigurePopup
        {
            get { return ResourceManager.GetString("ShowUnconfigurePopup", resourceCulture); }
        }
    }
}
