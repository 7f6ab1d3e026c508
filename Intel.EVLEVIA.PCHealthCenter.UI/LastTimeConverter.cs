using System;
using System.Globalization;
using System.Windows.Data;

namespace Intel.EVLEVIA.PCHealthCenter.UI
{

    /// <summary>
    /// Handles DateTime fields in the UI, since it defaults to DateTime.MinValue if never executed
    /// which works in WPF but shows "1/1/0001 12:00 AM" in the cell, instead of an empty string
    /// </summary>

    public class LastTimeConverter : IValueConverter
    {
        /// <summary>
        /// A never-run task holds DateTime.MinValue, which is shown as "--" rather than a year-0001
        /// date.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that is not a DateTime throws InvalidCastException here.
                if (!((DateTime)value).Equals(DateTime.MinValue))
                {
                    return ((DateTime)value).ToString("g"); // general date/short time                    
                }
            }
            return "--";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
