using System;
using System.Globalization;
using Microsoft.Win32;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// The product's licence term: the installation records the date on which it ends. Without a
    /// recorded date, or once it has passed, the product counts as expired.
    /// </summary>
    public static class Conditions
    {
        private const string ProductKey = @"Software\Intel\EVLEVIA";
        private const string ExpirationDateValue = "ExpirationDate";

        public static bool IsExpired()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                DateTime expirationDate;
                var recorded = key == null ? null : key.GetValue(ExpirationDateValue) as string;
                return recorded == null
                       || !DateTime.TryParse(recorded, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out expirationDate)
                       || DateTime.UtcNow >= expirationDate.ToUniversalTime();
            }
        }
    }
}
