using System;
using System.Net.Mail;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// Checks of the e-mail settings: the sender address and the SMTP server name.
    /// </summary>
    internal static class MailValidation
    {
        public static bool IsValidEmail(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;
            try
            {
                return new MailAddress(address).Address == address.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// A DNS host name or an IP address.
        /// </summary>
        public static bool IsValidHostName(string hostName)
        {
            return !string.IsNullOrWhiteSpace(hostName) && Uri.CheckHostName(hostName.Trim()) != UriHostNameType.Unknown;
        }
    }
}
