using System;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// The product's licence term: the program carries the date on which it ends, and from that
    /// day on the product counts as expired.
    /// </summary>
    public static class Conditions
    {
        /// <summary>
        /// The first day (UTC) on which the product is expired.
        /// </summary>
        private static readonly DateTime ExpirationDate = new DateTime(2027, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        public static bool IsExpired()
        {
            return DateTime.UtcNow >= ExpirationDate;
        }
    }
}
