using System.Collections.Generic;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    /// <summary>
    /// Sends alert mails and test mails.
    /// </summary>
    public interface IMailClient
    {
        void SendMail(EvleviaMessage message);
        void SendTestMail(SmtpData smtpSettings, string subject, string body);
    }

    /// <summary>
    /// The SMTP server settings.
    /// </summary>
    public interface IMailSetting
    {
        void SetSmtpConfiguration(SmtpData smtpData, string computerName);
        string HostName { get; }
        int Port { get; }
        string Login { get; }
        MailServerAuthentication ServerAuthentication { get; }
        bool EnableSsl { get; }
        string ComputerName { get; }
    }

    /// <summary>
    /// Who receives each application's alerts, and how often.
    /// </summary>
    public interface IAppMailSettings
    {
        void SetRecipientMailSettingConfiguration(AppMailSettings appMailSettings);
        IEnumerable<AppMailSettings> EnumerateAppMailSettings();
    }
}
