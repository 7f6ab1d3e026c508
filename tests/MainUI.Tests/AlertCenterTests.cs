/*
 * Builds alert view models from messages with set ages, repair flags and severities, then checks
 * what AlertCenterDetailsViewModel lists in Alerts after ApplyFilter or a change of StatusFilter.
 * The first two tests fill AllAlerts and Alerts directly in an initializer, without a service. The
 * ignore test uses the other constructor inside a running service. All alerts share one
 * application id, so messages differ only by event id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.UI.ViewModels;
using Xunit;

namespace Intel.EVLEVIA.UI.Tests
{
    /// <summary>
    /// What the action center lists from the alerts: the past week's alerts that need a repair,
    /// newest first, one row per message; what the alert center's status filter lists; and an
    /// ignore, which reaches the other rows of the same message.
    /// </summary>
    public class AlertCenterTests
    {
        /// <summary>
        /// The application id shared by every alert built below.
        /// </summary>
        private static readonly Guid HealthCenter = new Guid("c24357f1-6923-4202-944b-a76055e9365b");

        [Fact]
        public void ActionCenterListsEachRepairableMessageOnceNewestFirst()
        {
            // Event 1 appears twice, 5 and 1 hours old, and only the newer row stays. Event 3
            // needs no repair and event 4 is 20 days old, outside the week, so both drop out,
            // leaving newest (1 h) then other (3 h).
            var olderCopy = Alert(1, TimeSpan.FromHours(5), true);
            var newest = Alert(1, TimeSpan.FromHours(1), true);
            var other = Alert(2, TimeSpan.FromHours(3), true);
            var noRepair = Alert(3, TimeSpan.FromHours(2), false);
            var lastMonth = Alert(4, TimeSpan.FromDays(20), true);
            var details = new AlertCenterDetailsViewModel
            {
                AllAlerts = new Collection<AlertTaskViewModel> { olderCopy, noRepair, newest, lastMonth, other },
                Alerts = new ObservableCollection<AlertTaskViewModel>()
            };

            // The collection is filled out of order, so the assert checks the newest-first sort
            // and not the insertion order.
            details.ApplyFilter(AlertCenterDetailsViewModel.AllAppsString);

            Assert.Equal(new[] { newest, other }, details.Alerts.ToArray());
        }

        [Fact]
        public void TheStatusFilterListsCriticalAlertsAsErrorsAndSuccessesAsSuccessful()
        {
            var critical = Alert(1, TimeSpan.FromHours(1), true, SeverityLevel.Critical);
            var success = Alert(2, TimeSpan.FromHours(2), false, SeverityLevel.Normal);
            var details = new AlertCenterDetailsViewModel
            {
                AllAlerts = new Collection<AlertTaskViewModel> { critical, success },
                Alerts = new ObservableCollection<AlertTaskViewModel>()
            };
            details.ApplyFilter(AlertCenterDetailsViewModel.AllAppsString);

            // Setting StatusFilter refilters at once: Erroneous lists the Critical alert, and
            // Successful lists the Normal one.
            details.StatusFilter = AlertCenterDetailsViewModel.Erroneous;
            Assert.Equal(new[] { critical }, details.Alerts.ToArray());
            details.StatusFilter = AlertCenterDetailsViewModel.Successful;
            Assert.Equal(new[] { success }, details.Alerts.ToArray());
        }

        [Fact]
        public void AnIgnoreAfterFilterChangesReachesTheOtherRowsOnce()
        {
            using (new RunningService())
            {
                var details = new AlertCenterDetailsViewModel(null);
                var alert = Alert(1, TimeSpan.FromHours(1), true);
                var copy = Alert(1, TimeSpan.FromHours(2), true);
                details.AllAlerts.Add(alert);
                details.AllAlerts.Add(copy);
                // Switching to Erroneous and back to all statuses filters twice before the ignore.
                // The copy must still see exactly one property change, not one per filter pass.
                details.StatusFilter = AlertCenterDetailsViewModel.Erroneous;
                details.StatusFilter = AlertCenterDetailsViewModel.AllStatusString;
                int changes = 0;
                copy.PropertyChanged += (sender, e) => changes++;

                // Ignoring one row sets Ignore on the other row of event 1.
                alert.Ignore = true;

                Assert.True(copy.Ignore);
                Assert.Equal(1, changes);
            }
        }

        private static AlertTaskViewModel Alert(int eventId, TimeSpan age, bool needRepair, SeverityLevel severity = SeverityLevel.Erroneous)
        {
            return new AlertTaskViewModel(new EvleviaMessage
            {
                ApplicationId = HealthCenter,
                ApplicationName = "PC Health Center",
                EventId = eventId,
                Message = "message " + eventId,
                Timestamp = DateTime.Now - age,
                EventSeverityLevel = severity,
                NeedRepair = needRepair,
                RepairAction = "Run again"
            });
        }
    }
}
