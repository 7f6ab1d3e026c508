using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Known mail providers' SMTP settings, which the mail settings fill in from the login's domain.
    /// </summary>
    [XmlRoot("MailProvidersData")]
    public sealed class MailProvidersData : XmlFile<MailProvidersData>
    {
        public static readonly string Filename = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.MailProvidersData);

        public MailProvidersData()
        {
            Providers = new List<SmtpData>();
        }

        public List<SmtpData> Providers { get; set; }

        public static MailProvidersData Load()
        {
            return Load(Filename);
        }
    }
}
