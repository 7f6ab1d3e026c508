namespace Intel.EVLEVIA.EnergySaver.UI
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converter for dates in short time format.
    /// </summary>
    public class DateTimeAndShortTimeStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of
        /// the binding target property.</param>
        /// <param name="parameter">The converter parameter
        /// to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null,
        /// the valid null value is used.</returns>
        public object Convert(
                                  object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            // A boxed nullable that has a value boxes as a plain DateTime, so this matches any
            // DateTime. A null value fails this test and falls to the next branch.
            if (value is DateTime?)
            {
                // Uses the current thread culture, not the culture argument, so the same time can
                // read 14:30 or 2:30 PM.
                return ((DateTime?)value).Value.ToShortTimeString();
            }
            else if (value == null)
            {
                // A missing time shows as a dash, the same text as the first entry of
                // ShortTimeStrings.
                return "-";
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced
        /// by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter
        /// to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null,
        /// the valid null value is used.</returns>
        public object ConvertBack(
                                  object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            // An empty target maps back to no time.
            if (value == null)
            {
                return null;
            }

            if (!(value is string))
            {
                throw new ArgumentException("value");
            }

            try
            {
                // Parsed with the binding culture. A time-only string such as 07:00 takes today's
                // date. A dash or other text that fails to parse gives null, meaning no time.
                return System.Convert.ToDateTime(value.ToString(), culture);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
