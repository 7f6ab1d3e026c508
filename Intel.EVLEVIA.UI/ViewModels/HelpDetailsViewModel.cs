/*
 * Supplies the text for a help and contact panel. Three localized sentences are each split into
 * the text before and after an embedded phrase, and that phrase is also exposed on its own.
 * Company contact fields are exposed with their title strings, and each field collapses to an
 * empty string when its value is missing. Contact details come from a static cache that is filled
 * on the first read, in this order: reseller settings, then saved UI settings, then built-in
 * defaults. Each split getter computes its piece once, stores it, and raises a change notification
 * on that first computation.
 */
using System;
using System.Windows;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class HelpDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// These full sentences are the sources that the Starting/Ending getters cut around the
        /// community phrase and the case-studies phrase.
        /// </summary>
        private readonly string _visitEvlevia = Resources.HelpDetailsViewModel_Visit_the_Intel;

        private readonly string _browseCaseStudies = Resources.HelpDetailsViewModel_BrowseCaseStudies;

        private string _learnHowTo = Resources.HelpDetailsViewModel__learnHowTo;

        public string EVLEVIACommunity
        {
            get { return Resources.HelpDetailsView_Intel_Small_Business_Community; }
        }

        public string EVLEVIASupport
        {
            get { return Resources.HelpDetailsViewModel_EVLEVIASupport; }
        }

        public string StartingLine
        {
            get
            {
                if (_startingLine == null)
                {
                    // Each sentence must contain its phrase. Otherwise IndexOf returns -1, and
                    // Substring(0, -1) throws ArgumentOutOfRangeException.
                    int findIndex = _browseCaseStudies.IndexOf(Resources.CaseStudies);
                    _startingLine = _browseCaseStudies.Substring(0, findIndex);

                    // The notification fires only on the first read, when the cache is still null.
                    // Later reads return the stored piece without notifying.
                    NotifyPropertyChanged("StartingLine");
                }
                return _startingLine;
            }
        }

        public string EndingLine
        {
            get
            {
                if (_endingLine == null)
                {
                    int findIndex = _browseCaseStudies.IndexOf(Resources.CaseStudies);
                    // The code skips past the phrase itself. For a sentence "A B C" with the
                    // phrase "B" at index 2 (length 1), StartingLine is "A " and EndingLine is the
                    // text from index 3, " C".
                    _endingLine = _browseCaseStudies.Substring(findIndex + Resources.CaseStudies.Length);
                    NotifyPropertyChanged("EndingLine");
                }
                return _endingLine;
            }
        }

        public string CaseStudies
        {
            get { return Resources.CaseStudies; }
        }

        public string VisitStartingLine
        {
            get
            {
                if (_visitStartingLine == null)
                {
                    // This uses the same split as StartingLine/EndingLine, this time around the
                    // community phrase that EVLEVIACommunity exposes.
                    int findIndex = _visitEvlevia.IndexOf(Resources.HelpDetailsView_Intel_Small_Business_Community);
                    _visitStartingLine = _visitEvlevia.Substring(0, findIndex);
                    NotifyPropertyChanged("VisitStartingLine");
                }
                return _visitStartingLine;
            }
        }

        public string VisitEndingLine
        {
            get
            {
                if (_visitEndingLine == null)
                {
                    int findIndex = _visitEvlevia.IndexOf(Resources.HelpDetailsView_Intel_Small_Business_Community);
                    _visitEndingLine = _visitEvlevia.Substring(findIndex + Resources.HelpDetailsView_Intel_Small_Business_Community.Length);
                    NotifyPropertyChanged("VisitEndingLine");
                }
                return _visitEndingLine;
            }
        }

        public string LearnStartingLine
        {
            get
            {
                if (_learnStartingLine == null)
                {
                    // The split is done around the support phrase, which EVLEVIASupport returns
                    // unchanged, so the three pieces rejoin into the full sentence.
                    int findIndex = _learnHowTo.IndexOf(Resources.HelpDetailsViewModel_EVLEVIASupport);
                    _learnStartingLine = _learnHowTo.Substring(0, findIndex);
                    NotifyPropertyChanged("LearnStartingLine");
                }
                return _learnStartingLine;
            }
        }

        public string LearnEndingLine
        {
            get
            {
                if (_learnEndingLine == null)
                {
                    int findIndex = _learnHowTo.IndexOf(Resources.HelpDetailsViewModel_EVLEVIASupport);
                    _learnEndingLine =
                        _learnHowTo.Substring(findIndex + Resources.HelpDetailsViewModel_EVLEVIASupport.Length);
                    NotifyPropertyChanged("LearnEndingLine");
                }
                return _learnEndingLine;
            }
        }

        public string CompanyNameTitleString => LocalizedMessages.GetMessage(MessagesId.COMPANY_NAME);

        /// <summary>
        /// The title is blanked when there is no website, so the label disappears along with its
        /// empty value.
        /// </summary>
        public string CompanyWebsiteTitleString =>
            string.IsNullOrEmpty(ContactDetails.CompanyWebsite) ? "" : LocalizedMessages.GetMessage(MessagesId.COMPANY_WEBSITE);

        public string CompanySupportEmailTitleString => 
            string.IsNullOrEmpty(ContactDetails.SupportEmail) ? "" : LocalizedMessages.GetMessage(MessagesId.COMPANY_SUPPORT_EMAIL);

        public string CompanyMailingAddressTitleString =>
            LocalizedMessages.GetMessage(MessagesId.NOT_IGNORE_COMPANY_MAILING_ADDRESS);

        public string CompanySupportPhoneNumberTitleString => LocalizedMessages.GetMessage(MessagesId.COMPANY_SUPPORT_PHONE_NUMBER);

        public string CompanyName =>
            string.IsNullOrEmpty(ContactDetails.CompanyName) ? "" : ContactDetails.CompanyName;

        /// <summary>
        /// The title and the number are joined on two lines. When no number is stored, the whole
        /// block is an empty string, with no dangling title.
        /// </summary>
        public string SupportPhoneNumbers => string.IsNullOrEmpty(ContactDetails.SupportPhoneNumber)
            ? ""
            : CompanySupportPhoneNumberTitleString + "\n" + ContactDetails.SupportPhoneNumber;

        public string SupportEmail => string.IsNullOrEmpty(ContactDetails.SupportEmail)
            ? ""
            : ContactDetails.SupportEmail;

        public Uri SupportEmailUri
        {
            // Returns null when the email is missing or Uri.TryCreate rejects it.
            get
            {
                if (string.IsNullOrEmpty(ContactDetails.SupportEmail)) return null;
                Uri emailUri;
                if (Uri.TryCreate(ContactDetails.SupportEmail, UriKind.RelativeOrAbsolute, out emailUri))
                {
                    // A bare address without a scheme parses only as a relative Uri, so "mailto:"
                    // is prepended. A value that already carries a scheme is returned as is.
                    if (!emailUri.IsAbsoluteUri)
                    {
                        emailUri = new Uri("mailto:" + ContactDetails.SupportEmail);
                    }
                    return emailUri;
                }
                return null;
            }
        }

        public string CompanyWebsiteLink => string.IsNullOrEmpty(ContactDetails.CompanyWebsite)
            ? ""
            : ContactDetails.CompanyWebsite;

        public string CompanyMailingAddress => string.IsNullOrEmpty(ContactDetails.CompanyMailingAddress)
            ? ""
            : CompanyMailingAddressTitleString + "\n" + ContactDetails.CompanyMailingAddress;

        /// <summary>
        /// When the email is empty the element becomes Hidden rather than Collapsed, so it still
        /// takes its layout space.
        /// </summary>
        public Visibility ShowSupportEmail => SupportEmail == "" ? Visibility.Hidden : Visibility.Visible;

        /// <summary>
        /// The description appears only when CompanyWebsiteLink is non-empty, which matches the
        /// website title rule above.
        /// </summary>
        public string CompanyWebsiteDescription => string.IsNullOrEmpty(CompanyWebsiteLink)
            ? ""
            : string.Format(LocalizedMessages.GetMessage(MessagesId.COMPANY_WEBSITE_DESCRIPTION));

        /// <summary>
        /// This cache is static, so every instance shares it. It is loaded once per process, and
        /// later changes to the settings files are not picked up.
        /// </summary>
        private static ContactDetails _contactDetails;
        private ContactDetails ContactDetails
        {
            get
            {
                if (_contactDetails == null)
                {
                    // Reseller settings win only if they exist, load, are non-empty and carry
                    // contact details. Each check calls Load again.
                    if (ResellerUiSettingsData.Exists() && ResellerUiSettingsData.Load() != null
                        && !ResellerUiSettingsData.Load().IsEmpty && ResellerUiSettingsData.Load().ContactDetails != null)
                    {
                        _contactDetails = ResellerUiSettingsData.Load().ContactDetails;
                    }
                    else
                    {
                        //load the persistance and fetch the default values from there
                        var tentativeUiSettings = UiSettingsData.Load(out _corrupted);
                        // The malformed-settings error is shown at most once per process, because
                        // the flag is static and is set right after the message box.
                        if (_corrupted && !_criticalErrorHasBeenShown)
                        {
                            MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.PERSIST_MALFORMED_ERROR), ProductName));
                            _criticalErrorHasBeenShown = true;
                        }

                        // The defaults set only the name, website and email from resources. Phone
                        // and mailing address stay unset, so those fields render as empty strings.
                        if (tentativeUiSettings?.ContactDetails == null)//if no settings or no contact details then this is the default
                        {
                            _contactDetails = new ContactDetails();
                            _contactDetails = new ContactDetails
                            {
                                CompanyName = Resources.IntelContactInfo_CompanyName,
                                CompanyWebsite = Resources.IntelContactInfo_Website,
                                SupportEmail = Resources.IntelContactInfo_Email
                            };
                        }
                        
                        else
                        {
                            // Saved contact details are used as loaded, even when some of their
                            // fields are empty. The per-field getters handle blanks.
                            _contactDetails = tentativeUiSettings.ContactDetails;
                        }

                    }
                }
                return _contactDetails;
            }
        }
        private static bool _corrupted;
        private static bool _criticalErrorHasBeenShown;
        /// <summary>
        /// A null value means the piece has not been computed yet. Once set, it is never recomputed
        /// for this instance.
        /// </summary>
        private string _endingLine;
        private string _startingLine;
        private string _visitEndingLine;
        private string _visitStartingLine;
        private string _learnEndingLine;
        private string _learnStartingLine;
    }
}
