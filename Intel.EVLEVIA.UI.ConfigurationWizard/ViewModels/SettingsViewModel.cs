using System;
using System.Collections.Generic;
using System.Linq;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.ConfigurationWizard.Properties;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.ViewModels
{
    /// <summary>
    /// The step that sets the OEM's branding and choices the main window reads: UiSettingsData
    /// (licence text, background, logos, icons, contact details), HybridSettingsData (welcome
    /// pane, bottom application), HybridCommonSettingData (carousel hidden) and
    /// CommonUiSettingsData ("not configured" reminder).
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        public string Title
        {
            get { return Resources_Wizard.SettingsStepTitle; }
        }

        public IEnumerable<BackgroundColorTheme> BackgroundColors
        {
            get { return Enum.GetValues(typeof(BackgroundColorTheme)).Cast<BackgroundColorTheme>(); }
        }

        public UiSettingsData UiSettings { get; private set; }
        public HybridSettingsData Hybrid { get; private set; }
        public HybridCommonSettingData HybridCommon { get; private set; }
        public CommonUiSettingsData CommonUi { get; private set; }

        /// <summary>
        /// Reads the saved settings; what is not saved yet shows as the main window's default.
        /// </summary>
        public void Load()
        {
            UiSettings = UiSettingsData.Load(UiSettingsData.Filename);
            UiSettings.ContactDetails = UiSettings.ContactDetails ?? new ContactDetails();
            Hybrid = HybridSettingsData.Load(HybridSettingsData.Filename);
            HybridCommon = HybridCommonSettingData.Load();
            bool useDefault;
            CommonUi = CommonUiSettingsData.Load(out useDefault);
            if (useDefault)
            {
                // The main window shows the reminder while no setting is saved.
                CommonUi.ShowUnconfigurePopup = true;
            }
            NotifyPropertyChanged("UiSettings");
            NotifyPropertyChanged("Hybrid");
            NotifyPropertyChanged("HybridCommon");
            NotifyPropertyChanged("CommonUi");
        }

        public void Save()
        {
            // Without contact details the help window shows the built-in ones, so empty details
            // are not saved.
            var contact = UiSettings.ContactDetails;
            if (new[] { contact.CompanyName, contact.CompanyWebsite, contact.SupportEmail, contact.SupportPhoneNumber, contact.CompanyMailingAddress }
                .All(StringUtils.IsTrimmedStringNullOrEmpty))
            {
                UiSettings.ContactDetails = null;
            }
            UiSettings.Save();
            UiSettings.ContactDetails = contact;
            Hybrid.Save();
            HybridCommon.Save();
            CommonUi.Save();
        }
    }
}
