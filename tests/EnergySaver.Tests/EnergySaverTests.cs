using System;
using System.Linq;
using System.Management;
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
        public void ScheduledDaysAreStoredReadBackAndArmTheAlarmClockAndTheTimers()
        {
            // Monday 09:00: Monday's wake has passed and Friday is unselected, so the next wake is
            // next Monday; the next sleep is tonight, its timer 15 minutes before.
            Start("2025-01-06 09:00:00");
            Assert.Equal((int)ConfigurationStatus.NotConfigured, Instances("EVLEVIA_EnergySaver").Single()["ConfigurationStatus"]);
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Monday, true, 480, 1320));
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Friday, false, 420, 1200));
            Assert.Contains(ServiceManagerClient.GetMessageList(), m => m.ApplicationId == EnergySaverImpl.ApplicationId && m.EventId == (int)MessagesId.TaskScheduled
                            && m.ApplicationName == LocalizedMessages.GetMessage(MessagesId.EnergySaverApplicationName));

            var log = _service.WaitForLog("Setting sleep timer expiration");
            Assert.Contains("Setting Energy Saver alarm clock: " + At(new DateTime(2025, 1, 13, 8, 0, 0)), log);
            Assert.Contains("Setting wake timer expiration: " + At(new DateTime(2025, 1, 13, 8, 0, 0)) + ".", log);
            Assert.Contains("(minus warning time of 900 seconds): " + At(new DateTime(2025, 1, 6, 21, 45, 0)) + ".", log);

            // Stored: the days and the status come back after a restart.
            _service.Restart();
            var days = Instances("EVLEVIA_EnergySaverTasks").ToDictionary(t => (DayOfWeek)(int)t["DayOfWeek"]);
            Assert.Equal(2, days.Count);
            Assert.True((bool)days[DayOfWeek.Monday]["IsSelected"]);
            Assert.Equal(480d, days[DayOfWeek.Monday]["WakeTimeOfDayInMinutes"]);
            Assert.Equal(1320d, days[DayOfWeek.Monday]["SleepTimeOfDayInMinutes"]);
            Assert.False((bool)days[DayOfWeek.Friday]["IsSelected"]);
            Assert.Equal((int)ConfigurationStatus.Active, Instances("EVLEVIA_EnergySaver").Single()["ConfigurationStatus"]);

            // An instance read by its key path shows the same.
            var monday = new ManagementObject(@"root\SynoLor:EVLEVIA_EnergySaverTasks.DayOfWeek=1");
            Assert.True((bool)monday["IsSelected"]);
            Assert.Equal(1320d, monday["SleepTimeOfDayInMinutes"]);
            Assert.Equal((int)ConfigurationStatus.Active, new ManagementObject(@"root\SynoLor:EVLEVIA_EnergySaver.Version=""1.0.0""")["ConfigurationStatus"]);
        }

        [Fact]
        public void NextWakeAndSleepSkipPassedUnselectedAndUnsetTimesAndTakeTheMinutesAsGiven()
        {
            // Monday 09:00. Wednesday has no wake and sleeps at minute 1500, that is Thursday 01:00;
            // nothing checks a sleep before the wake or a minute past the day.
            Start("2025-01-06 09:00:00");
            ScheduleTask(DayOfWeek.Monday, true, 480, 300);
            ScheduleTask(DayOfWeek.Tuesday, false, 420, 1200);
            ScheduleTask(DayOfWeek.Wednesday, true, -1, 1500);
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Thursday, true, 450, 1380));

            // Each call arms the timers again: the last ones count.
            var log = _service.WaitForLog("Setting wake timer expiration: " + At(new DateTime(2025, 1, 9, 7, 30, 0)) + ".");
            Assert.EndsWith("(minus warning time of 900 seconds): " + At(new DateTime(2025, 1, 9, 0, 45, 0)) + ".", LastLine(log, "Setting sleep timer expiration"));
        }

        [Fact]
        public void TheWakeTimerFiresAtTheWakeTime()
        {
            Start("2025-01-06 07:59:30");
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Monday, true, 480, 1320));
            var log = _service.WaitForLog("Wake timer is due.");
            Assert.Contains("Setting wake timer expiration: " + At(new DateTime(2025, 1, 6, 8, 0, 0)) + ".", log);
        }

        [Fact]
        public void TheSleepTimerWarnsFifteenMinutesBeforeTheSleepTime()
        {
            // Monday 21:44:30; the sleep at 22:00 warns at 21:45 and asks for a suspend 900 seconds later.
            Start("2025-01-06 21:44:30");
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Monday, true, 480, 1320));
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Tuesday, true, 480, 1350));
            _service.WaitForLog("Sleep timer is due.");
            // The warning is posted right after that log line.
            Assert.True(WaitFor(() => ServiceManagerClient.GetMessageList().Any(m => m.ApplicationId == EnergySaverImpl.ApplicationId && m.EventId == (int)MessagesId.SleepTimeReached),
                                warned => warned));
            // Then the timer is armed for the next day's sleep.
            _service.WaitForLog("(minus warning time of 900 seconds): " + At(new DateTime(2025, 1, 7, 22, 15, 0)) + ".");
        }

        [Fact]
        public void UnconfigureClearsTheDays()
        {
            // Both timers are due at 21:46, a minute after the start.
            Start("2025-01-06 21:45:00");
            var started = DateTime.Now;
            Assert.Equal(Status.Success, ScheduleTask(DayOfWeek.Monday, true, 1306, 1321));
            Assert.NotEmpty(Instances("EVLEVIA_EnergySaverTasks"));

            new ServiceManagerClient().UnconfigureService(Secure(Password));
            Assert.Empty(Instances("EVLEVIA_EnergySaverTasks"));
            Assert.Equal((int)ConfigurationStatus.NotConfigured, Instances("EVLEVIA_EnergySaver").Single()["ConfigurationStatus"]);
            System.Threading.Thread.Sleep(started.AddSeconds(70) - DateTime.Now);
            var log = _service.WaitForLog("Setting sleep timer expiration");
            Assert.DoesNotContain("Wake timer is due.", log);
            Assert.DoesNotContain("Sleep timer is due.", log);
        }

        /// <summary>
        /// Starts the service on a clear data folder and configures it.
        /// </summary>
        private void Start(string fakeTime)
        {
            _service = new RunningService(true, fakeTime);
            Enroll();
        }

        private static string LastLine(string log, string text)
        {
            return log.Split('\n').Last(line => line.Contains(text)).TrimEnd('\r');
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
