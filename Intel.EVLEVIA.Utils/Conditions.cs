using System;
using System.Globalization;
using Microsoft.Win32;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// The product's licence term: the installation records the date on which it ends under the
    /// product's registry key. Without a recorded date, with one that is not a date, or once it
    /// has passed, the product counts as expired.
    /// </summary>
    public static class Conditions
    {
        private const string ProductKey = @"Software\Intel\Intel(R) Small Business Advantage";
        private const string ExpirationDateValue = "ExpirationDate";

        public static bool IsExpired()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                DateTime expirationDate;
                var recorded = key == null ? null : key.GetValue(ExpirationDateValue) as string;
                return recorded == null
                       || !DateTime.TryParse(recorded, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out expirationDate)
                       || DateTime.UtcNow >= expirationDate;
            }
        }
    }
}
