/*
 * Formats next-run times for display: non-DateTime values and null pass through unchanged, and
 * dates at or before 1900-01-01 become empty text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Intel.EVLEVIA.PCHealthCenter.UI
{
    /// <summary>
    /// Handles null values if next time is not applicable for the health check
    /// </summary>
    public class NextTimeConverter : IValueConverter
    {


        #region IValueConverter Members

        /// <summary>
        /// The cutoff is exclusive, so exactly 1900-01-01 also yields an empty string.
        /// </summary>
        private readonly DateTime MinValue = new DateTime(1900, 1, 1);
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is DateTime)) return value;
            var time = (DateTime)value;
            // DateTime.MinValue compares below the cutoff and yields an empty string.
            if (time.CompareTo(MinValue) > 0)
            {
                return time.ToString("g"); // general date/short time
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way, so bindings must not write back.
            throw new NotImplementedException();
        }

        #endregion
    }
    
}
