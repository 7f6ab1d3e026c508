namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The SMTP server the service mails through (ServiceData element "SmptData"); also the shape
    /// of the UI's mail provider list and of the test-mail settings.
    /// </summary>
    public class SmtpData
    {
        public string Hostname { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// The mail account; an empty login means no mail settings.
        /// </summary>
        public string Login { get; set; }

        public string Password { get; set; }

        public bool EnableSsl { get; set; }

        public MailServerAuthentication ServerAuthentication { get; set; }
    }

    /// <summary>
    /// How the service signs in to the SMTP server. Crosses WMI as int, checked with Enum.IsDefined.
    /// </summary>
    public enum MailServerAuthentication
    {
        None = 0,
        Plain = 1
    }
}
