/*
 * Turns an energy-saver configuration item into the time to show, picked by the string converter
 * parameter "WakeTime" or "SleepTime". A selected item with that time unset shows "-", while an
 * unselected item or any other parameter gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Intel.EVLEVIA.EnergySaver.UI
{
    using Intel.EVLEVIA.EnergySaver.Common;

    public class IsSelectedTaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            // A non-null value of any other type makes this cast throw InvalidCastException.
            EnergySaverConfigurationItem energySaverConfigurationItem = (EnergySaverConfigurationItem)value;
            if (energySaverConfigurationItem.IsSelected)
            {
                string dateTimeType = (string) parameter;
                if (dateTimeType == "WakeTime") 
                    result = energySaverConfigurationItem.WakeTime != null ? (object)energySaverConfigurationItem.WakeTime.Value : "-";

                else if (dateTimeType == "SleepTime") 
                    result = energySaverConfigurationItem.SleepTime != null ? (object)energySaverConfigurationItem.SleepTime.Value : "-";
            }
            
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back is not supported, so a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
