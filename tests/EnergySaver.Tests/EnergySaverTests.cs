using System;
using System.Linq;
using System.Management;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.EnergySaver.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using ServiceManagerClient = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.EnergySaver.Tests
{
    /// <summary>
    /// The energy saver's jobs through EVLEVIA_EnergySaver and EVLEVIA_EnergySaverTasks from this
    /// process, and its timers in the service log, while the service runs under mono-service.
    /// </summary>
    public sealed class EnergySaverTests : IDisposable
    {
        private RunningService _service;

        public void Dispose()
        {
            if (_service != null)
                _service.Dispose();
        }

        [Fact]
        public void SchedulingADayIsRefusedAsThisMachineCannotSuspend()
        {
            _service = new RunningService();
            var log = _service.WaitForLog("Started Intel.EVLEVIA.EnergySaver.Service.EnergySaverServicePiece");
            Assert.Contains("Registered EnergySaver", log);
            Enroll();

            // The suspend check comes first, so a sleep before the wake is refused the same way.
            Assert.Equal(Status.GeneralError, ScheduleTask(DayOfWeek.Monday, true, 480, 1320));
            Assert.Equal(Status.GeneralError, ScheduleTask(DayOfWeek.Tuesday, true, 1320, 480));
            Assert.Empty(Instances("EVLEVIA_EnergySaverTasks"));
            Assert.Equal((int)ConfigurationStatus.NotConfigured, Instances("EVLEVIA_EnergySaver").Single()["ConfigurationStatus"]);
            Assert.Contains(ServiceManagerClient.GetMessageList(),
                            m => m.ApplicationId == EnergySaverImpl.ApplicationId && m.EventId == (int)MessagesId.SuspendNotSupported);
        }

        [Fact]
        public void StoredDaysAreReadBackAndArmTheAlarmClockAndTheTimers()
        {
            // Monday 09:00: Monday's wake has passed and Friday is unselected, so the next wake is
            // next Monday; the next sleep is tonight, its timer 15 minutes before.
            StartWithDays("2025-01-06 09:00:00", Day(DayOfWeek.Monday, true, 480, 1320), Day(DayOfWeek.Friday, false, 420, 1200));

            var days = Instances("EVLEVIA_EnergySaverTasks").ToDictionary(t => (DayOfWeek)(int)t["DayOfWeek"]);
            Assert.Equal(2, days.Count);
            Assert.True((bool)days[DayOfWeek.Monday]["IsSelected"]);
            Assert.Equal(480d, days[DayOfWeek.Monday]["WakeTimeOfDayInMinutes"]);
            Assert.Equal(1320d, days[DayOfWeek.Monday]["SleepTimeOfDayInMinutes"]);
            Assert.False((bool)days[DayOfWeek.Friday]["IsSelected"]);
            Assert.Equal((int)ConfigurationStatus.Active, Instances("EVLEVIA_EnergySaver").Single()["ConfigurationStatus"]);

            var log = _service.WaitForLog("Setting sleep timer expiration");
            Assert.Contains("Setting Energy Saver alarm clock: " + At(new DateTime(2025, 1, 13, 8, 0, 0)), log);
            Assert.Contains("Setting wake timer expiration: " + At(new DateTime(2025, 1, 13, 8, 0, 0)) + ".", log);
            Assert.Contains("(minus warning time of 900 seconds): " + At(new DateTime(2025, 1, 6, 21, 45, 0)) + ".", log);
        }

        [Fact]
        public void NextWakeAndSleepSkipPassedUnselectedAndUnsetTimesAndTakeTheMinutesAsGiven()
        {
            // Monday 09:00. Wednesday has no wake and sleeps at minute 1500, that is Thursday 01:00;
            // nothing checks a sleep before the wake or a minute past the day.
            StartWithDays("2025-01-06 09:00:00",
                          Day(DayOfWeek.Monday, true, 480, 300),
                          Day(DayOfWeek.Tuesday, false, 420, 1200),
                          Day(DayOfWeek.Wednesday, true, -1, 1500),
                          Day(DayOfWeek.Thursday, true, 450, 1380));

            var log = _service.WaitForLog("Setting sleep timer expiration");
            Assert.Contains("Setting wake timer expiration: " + At(new DateTime(2025, 1, 9, 7, 30, 0)) + ".", log);
            Assert.Contains("(minus warning time of 900 seconds): " + At(new DateTime(2025, 1, 9, 0, 45, 0)) + ".", log);
        }

        [Fact]
        public void TheWakeTimerFiresAtTheWakeTime()
        {
            StartWithDays("2025-01-06 07:59:30", Day(DayOfWeek.Monday, true, 480, 1320));
            var log = _service.WaitForLog("Wake timer is due.");
            Assert.Contains("Setting wake timer expiration: " + At(new DateTime(2025, 1, 6, 8, 0, 0)) + ".", log);
            // Deferring the idle timer is a Windows power call: its own handling logs its absence.
            _service.WaitForLog("Windows power management is not available");
        }

        [Fact]
        public void UnconfigureClearsTheDays()
        {
            StartWithDays(null, Day(DayOfWeek.Monday, true, 480, 1320));
            Assert.NotEmpty(Instances("EVLEVIA_EnergySaverTasks"));

            new ServiceManagerClient().UnconfigureService(Secure(Password));
            Assert.Empty(Instances("EVLEVIA_EnergySaverTasks"));
            Assert.Equal((int)ConfigurationStatus.NotConfigured, Instances("EVLEVIA_EnergySaver").Single()["ConfigurationStatus"]);
        }

        /// <summary>
        /// Starts the service configured, with the days stored as ScheduleTask stores them: that
        /// call is refused here (see the first test), so the test writes the service's data file.
        /// </summary>
        private void StartWithDays(string fakeTime, params EnergySaverDataItem[] days)
        {
            _service = new RunningService(true, fakeTime);
            Enroll();
            _service.Stop();
            var data = ServiceData.Load(EvleviaLogger.Instance);
            data.EnergySaverData.ConfigurationStatus = ConfigurationStatus.Active;
            data.EnergySaverData.TasksData.AddRange(days);
            data.Save();
            _service.Start();
        }

        private static EnergySaverDataItem Day(DayOfWeek day, bool selected, double wake, double sleep)
        {
            return new EnergySaverDataItem { DayOfWeek = day, IsSelected = selected, WakeTimeOfDayInMinutes = wake, SleepTimeOfDayInMinutes = sleep };
        }

        private static Status ScheduleTask(DayOfWeek day, bool selected, double wake, double sleep)
        {
            return CallOn("EVLEVIA_EnergySaver", "ScheduleTask", "IsSelected", selected, "DayOfWeek", (int)day,
                          "WakeTimeOfDayInMinutes", wake, "SleepTimeOfDayInMinutes", sleep, "SubmissionID", Guid.NewGuid().ToString());
        }

        private static ManagementBaseObject[] Instances(string className)
        {
            using (var managementClass = new ManagementClass(@"root\SynoLor:" + className))
            {
                return managementClass.GetInstances().Cast<ManagementBaseObject>().ToArray();
            }
        }

        /// <summary>
        /// A time as the service logs it.
        /// </summary>
        internal static string At(DateTime time)
        {
            return string.Format("{0}, {1} {2}", time.DayOfWeek, time.ToShortDateString(), time.ToShortTimeString());
        }
    }
}
