/*
 * Checks the energy saver's per-day view model and the service's time conversions. Setting a wake
 * or sleep time on EnergySaverTaskViewModel writes through to its ConfigurationItem.
 * EnergySaverService turns a time into minutes after midnight and back, with -1 for no time.
 */
using System;
using Intel.EVLEVIA.EnergySaver.Common;
using Intel.EVLEVIA.EnergySaver.UI;
using Intel.EVLEVIA.EnergySaver.UI.ViewModel;
using Xunit;

namespace Intel.EVLEVIA.Applets.Tests
{
    /// <summary>
    /// The energy saver's setup rules: a day's wake and sleep times exclude each other, the time
    /// lists, and the minutes the service keeps for a time.
    /// </summary>
    public class EnergySaverTests
    {
        [Fact]
        public void AWakeTimeEqualToTheSleepTimeClearsTheSleepTimeAndTheOtherWayRound()
        {
            var eight = DateTime.Today.AddHours(8);
            // The second argument is the step of the time list in minutes; the day starts with its
            // sleep time at 08:00.
            var day = new EnergySaverTaskViewModel(new EnergySaverConfigurationItem { IsSelected = true, SleepTime = eight }, 30);

            day.WakeTime = eight;
            Assert.Equal(eight, day.ConfigurationItem.WakeTime);
            Assert.Null(day.ConfigurationItem.SleepTime);

            day.SleepTime = eight;
            Assert.Null(day.ConfigurationItem.WakeTime);
            Assert.Equal(eight, day.ConfigurationItem.SleepTime);
        }

        [Fact]
        public void TheTimeListOffersNoTimeThenOneTimePerIncrement()
        {
            var times = new EnergySaverTaskViewModel(new EnergySaverConfigurationItem(), 30).ShortTimeStrings;

            // One "-" entry for no time, then 24 * 60 / 30 = 48 times, from midnight at index 1 to
            // 23:30 at index 48.
            Assert.Equal(49, times.Count);
            Assert.Equal("-", times[0]);
            Assert.Equal(DateTime.Today.ToShortTimeString(), times[1]);
            Assert.Equal(DateTime.Today.AddMinutes(23 * 60 + 30).ToShortTimeString(), times[48]);
        }

        [Fact]
        public void ATimeCrossesToTheServiceAsMinutesAfterMidnight()
        {
            Assert.Equal(DateTime.Today.AddHours(22).AddMinutes(30), EnergySaverService.ToTime(1350d));
            // Only the time of day counts: 22 * 60 + 30 = 1350 minutes, whatever the date.
            Assert.Equal(1350d, EnergySaverService.ToMinutes(new DateTime(2020, 2, 3, 22, 30, 0)));
        }

        [Fact]
        public void NoTimeCrossesAsMinusOne()
        {
            // -1 and null stand for each other in both directions.
            Assert.Null(EnergySaverService.ToTime(-1));
            Assert.Equal(-1d, EnergySaverService.ToMinutes(null));
        }
    }
}
