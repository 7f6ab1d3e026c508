using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The "MailConfigData" section of ServiceData: per-application mail settings and the
    /// computer name put in mails.
    /// </summary>
    public class MailConfigData
    {
        public MailConfigData()
        {
            AppMailSettings = new List<AppMailSettings>();
        }

        public List<AppMailSettings> AppMailSettings { get; set; }

        public string ComputerName { get; set; }
    }

    /// <summary>
    /// Who gets the mails of one application, and how often.
    /// </summary>
    public class AppMailSettings
    {
        public AppMailSettings()
        {
            RecipientMails = new List<string>();
        }

        public Guid ApplicationId { get; set; }

        public List<string> RecipientMails { get; set; }

        public bool SendAlerts { get; set; }

        public SendMailFrequency SendMailFrequency { get; set; }
    }
}
