using System;
using System.Globalization;
using System.Windows.Data;

namespace Intel.EVLEVIA.PCHealthCenter.UI
{
    /// <summary>
    /// Ties a task's run interval to its radio buttons: a button is checked when the interval is
    /// its parameter (a TaskFrequency name), and checking it sets that interval.
    /// </summary>
    public class RunIntervalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Enum.Parse(targetType, parameter.ToString()) : Binding.DoNothing;
        }
    }
}
