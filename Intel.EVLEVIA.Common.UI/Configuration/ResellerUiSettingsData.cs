/*
 * Loads the reseller contact settings from an XML file in the application data folder through the
 * XmlFile base, and tells whether they hold anything worth showing. Exists and Load both go
 * through Filename, so callers can check for the file before Load reads it.
 */
using System.IO;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// A reseller's contact details (ResellerUiSettingsData.xml); when set they come before the
    /// OEM's in the help window.
    /// </summary>
    [XmlRoot("ResellerUiSettingsData")]
    public sealed class ResellerUiSettingsData : XmlFile<ResellerUiSettingsData>
    {
        public static string Filename
        {
            // The path is a plain concatenation, so it only forms a valid path if
            // ApplicationDataPath ends with a separator or the message starts with one.
            get { return GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.ResellerUiSettingsDataXmlFile); }
        }

        public ContactDetails ContactDetails { get; set; }

        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                var details = ContactDetails;
                // Empty means there are no ContactDetails, or all five fields are null, empty or
                // blank as StringUtils.IsTrimmedStringNullOrEmpty judges. A single filled field,
                // such as only a phone number, makes it non-empty. XmlIgnore keeps this computed
                // value out of the file.
                return details == null ||
                       (StringUtils.IsTrimmedStringNullOrEmpty(details.CompanyName) &&
                        StringUtils.IsTrimmedStringNullOrEmpty(details.CompanyWebsite) &&
                        StringUtils.IsTrimmedStringNullOrEmpty(details.SupportEmail) &&
                        StringUtils.IsTrimmedStringNullOrEmpty(details.SupportPhoneNumber) &&
                        StringUtils.IsTrimmedStringNullOrEmpty(details.CompanyMailingAddress));
            }
        }

        public static bool Exists()
        {
            return File.Exists(Filename);
        }

        public static ResellerUiSettingsData Load()
        {
            return Load(Filename);
        }
    }
}
