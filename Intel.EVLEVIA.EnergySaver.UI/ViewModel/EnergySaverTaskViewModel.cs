/*
 * Wraps one day's energy-saver configuration item for editing as a row. Reads and writes go
 * straight through to the item held in ConfigurationItem, so edits change the caller's object in
 * place. The day is read and written as a resource string, and a wake time and a sleep time are
 * kept from holding the same value. ShortTimeStrings supplies the list of times to choose from,
 * spaced by the minute step passed in.
 */
namespace Intel.EVLEVIA.EnergySaver.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Properties;
    using Intel.EVLEVIA.EnergySaver.Common;

    /// <summary>
    /// View model for a line item in the Energy Saver summary view.
    /// </summary>
    internal class EnergySaverTaskViewModel : ViewModelBase
    {
        private EnergySaverConfigurationItem _configurationItem;
        /// <summary>
        /// Minutes between entries of ShortTimeStrings; it divides 1440, so a zero step throws
        /// DivideByZeroException on the first read of that list.
        /// </summary>
        private int _timeOfDayMinuteIncrements;

        public EnergySaverTaskViewModel(EnergySaverConfigurationItem configurationItem, int timeOfDayMinuteIncrements)
        {
            _configurationItem = configurationItem;
            _timeOfDayMinuteIncrements = timeOfDayMinuteIncrements;
        }

        public bool IsSelected
        {
            get
            {
                return ConfigurationItem.IsSelected;
            }
            set
            {
                ConfigurationItem.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public string Day
        {
            get
            {
                // Maps the stored day to its resource string; a value outside Sunday through
                // Saturday, such as a cast integer 7, throws.
                switch (ConfigurationItem.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return Resources.Sunday_day;
                    case DayOfWeek.Monday:
                        return Resources.Monday_day;
                    case DayOfWeek.Tuesday:
                        return Resources.Tuesday_day;
                    case DayOfWeek.Wednesday:
                        return Resources.Wednesday_day;
                    case DayOfWeek.Thursday:
                        return Resources.Thursday_day;
                    case DayOfWeek.Friday:
                        return Resources.Friday_day;
                    case DayOfWeek.Saturday:
                        return Resources.Saturday_day;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                // Text is matched by ordinal string equality against each day's resource string,
                // so any other spelling or language throws instead of leaving the day unchanged.
                if (value == Resources.Sunday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Sunday;
                }
                else if (value == Resources.Monday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Monday;
                }
                else if (value == Resources.Tuesday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Tuesday;
                }
                else if (value == Resources.Wednesday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Wednesday;
                }
                else if (value == Resources.Thursday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Thursday;
                }
                else if (value == Resources.Friday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Friday;
                }
                else if (value == Resources.Saturday_day)
                {
                    ConfigurationItem.DayOfWeek = DayOfWeek.Saturday;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        public DateTime? WakeTime
        {
            get
            {
                return ConfigurationItem.WakeTime;
            }
            set
            {
                ConfigurationItem.WakeTime = value;
                NotifyPropertyChanged("WakeTime");
                // A new wake time equal to the stored sleep time clears the sleep time: with sleep
                // at 22:00, setting wake to 22:00 leaves only wake at 22:00. Setting wake to null
                // never clears the sleep time, because a stored DateTime never equals null.
                if (ConfigurationItem.SleepTime.HasValue && ConfigurationItem.SleepTime.Value.Equals(value))
                {
                    ConfigurationItem.SleepTime = null;
                    NotifyPropertyChanged("SleepTime");
                }
            }
        }

        public DateTime? SleepTime
        {
            get
            {
                return ConfigurationItem.SleepTime;
            }
            set
            {
                ConfigurationItem.SleepTime = value;
                NotifyPropertyChanged("SleepTime");
                // This mirrors the WakeTime rule: the sleep time just set wins, an equal wake time
                // is cleared, and change notices are raised for both.
                if (ConfigurationItem.WakeTime.HasValue && ConfigurationItem.WakeTime.Value.Equals(value))
                {
                    ConfigurationItem.WakeTime = null;
                    NotifyPropertyChanged("WakeTime");
                }
            }
        }

        public EnergySaverConfigurationItem ConfigurationItem
        {
            get
            {
                return _configurationItem;
            }
        }

        public List<string> ShortTimeStrings
        {
            get
            {
                // The leading "-" is the no-time choice, the same text the converters show for an
                // unset time.
                var result = new List<string> { "-" };
                var today = DateTime.Today;

                var timeOfDay = new DateTime(today.Year, today.Month, today.Day);

                // Integer division sets the count. A 30-minute step gives 1440/30 = 48 times from
                // 00:00 to 23:30, plus "-", for 49 entries. A 7-minute step gives 205 times, the
                // last at 204*7 = 1428 minutes, which is 23:48.
                for (int i = 0; i < 1440 / _timeOfDayMinuteIncrements; i++)
                {
                    var time = timeOfDay.AddMinutes(i * _timeOfDayMinuteIncrements);
                    // ToShortTimeString follows the current culture, and the whole list is rebuilt
                    // on every read.
                    result.Add(time.ToShortTimeString());
                }

                return result;
            }
        }
    }
}
