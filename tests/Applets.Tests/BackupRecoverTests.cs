/*
 * Drives the backup applet's view models against a fake service. The nested Service implements
 * IBackupRecover with settable BackupSettings and BackupPartitionInfo. Its Changed method raises
 * PropertyChanged for "BackupSettings", so a page built earlier is told to read the new settings.
 * Most tests therefore build the view model first, then swap the settings, then call Changed, and
 * the assertions depend on the page picking up that event. The alerts round trip runs a real
 * service through RunningService instead, using the helpers imported statically from the
 * service-manager tests: Enroll, Secure, Password and InvokeOn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.BackupRecover.UI;
using Intel.EVLEVIA.BackupRecover.UI.ViewModel;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Contracts;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using Res = Intel.EVLEVIA.Common.UI.Properties.Resources;

namespace Intel.EVLEVIA.Applets.Tests
{
    /// <summary>
    /// The backup applet's screens: the scenario page shows the scenario the service keeps, the
    /// outside-office wizard starts where the backup partition leaves it, the summary's File
    /// History frequency and times, and the e-mail alerts' addresses and their round trip to the
    /// service.
    /// </summary>
    public class BackupRecoverTests
    {
        /// <summary>
        /// Each row gives the stored state and the expected flags. NotConfigured ticks no scenario
        /// and shows a next step that cannot be taken. AlwaysInOfficeScenario ticks in-office and
        /// shows the next step. OutsideOfficeScenario ticks outside-office and hides it.
        /// </summary>
        [Theory]
        [InlineData(BackupRecoverConfigurationState.NotConfigured, false, false, true)]
        [InlineData(BackupRecoverConfigurationState.AlwaysInOfficeScenario, true, false, true)]
        [InlineData(BackupRecoverConfigurationState.OutsideOfficeScenario, false, true, false)]
        public void TheScenarioPageShowsTheScenarioTheServiceKeeps(BackupRecoverConfigurationState state, bool inOffice, bool outsideOffice, bool next)
        {
            // The page is built over a default settings object, so the state under test arrives
            // only through the change event below.
            var service = new Service { BackupSettings = new BackupSettings() };
            var page = new ScenarioSelectionViewModel(service);

            // The page follows the service: a scenario saved after it opened is read back.
            service.BackupSettings = new BackupSettings { State = state };
            service.Changed();

            Assert.Equal(inOffice, page.ScenarioAlwaysInOffice);
            Assert.Equal(outsideOffice, page.ScenarioOutsideOffice);
            Assert.Equal(next, page.ShowNextStep);
            // Moving on is allowed exactly when one of the two scenarios is ticked.
            Assert.Equal(inOffice || outsideOffice, page.CanMoveToNextStep);
        }

        /// <summary>
        /// The page opens on the first state and is then told of the second. The named flag belongs
        /// to the scenario being left, e.g. OutsideOfficeScenarioConfigIsVisible when
        /// OutsideOfficeScenario gives way to AlwaysInOfficeScenario.
        /// </summary>
        [Theory]
        [InlineData(BackupRecoverConfigurationState.AlwaysInOfficeScenario, BackupRecoverConfigurationState.OutsideOfficeScenario, "AlwaysInOfficeScenarioConfigIsVisible")]
        [InlineData(BackupRecoverConfigurationState.OutsideOfficeScenario, BackupRecoverConfigurationState.AlwaysInOfficeScenario, "OutsideOfficeScenarioConfigIsVisible")]
        public void TheScenarioPageHidesTheConfigOfTheScenarioTheServiceLeaves(BackupRecoverConfigurationState before, BackupRecoverConfigurationState after, string config)
        {
            var service = new Service { BackupSettings = new BackupSettings { State = before } };
            var page = new ScenarioSelectionViewModel(service);
            // This stays null unless the page raises PropertyChanged for that very property, so
            // the final assertion also proves the event was raised, not only that the value is
            // false.
            bool? shown = null;
            // The property is read by reflection at the moment of the event, under the name the
            // data row gives.
            page.PropertyChanged += (sender, e) => { if (e.PropertyName == config) shown = (bool)page.GetType().GetProperty(config).GetValue(page); };

            service.BackupSettings = new BackupSettings { State = after };
            service.Changed();

            Assert.Equal(false, shown);
        }

        /// <summary>
        /// With no drive letter, the wizard starts by partitioning and then creates a volume. With
        /// an existing partition on E, it starts at the completed storage volume and goes on to
        /// Windows Backup.
        /// </summary>
        [Theory]
        [InlineData(null, OutsideOfficeScenarioViewModel.PartitionDriveStep, OutsideOfficeScenarioViewModel.CreatingVolumeStep)]
        [InlineData('E', OutsideOfficeScenarioViewModel.StorageVolumeCompleteStep, OutsideOfficeScenarioViewModel.WindowsBackupCompleteStep)]
        public void TheOutsideOfficeWizardCreatesAPartitionOnlyWhenThereIsNone(char? partition, string first, string then)
        {
            // Only the drive letter of the partition info matters here; a null letter means there
            // is no backup partition.
            var service = new Service { BackupSettings = new BackupSettings(), BackupPartitionInfo = new BackupPartitionInfo { DriveLetter = partition } };
            var wizard = new OutsideOfficeScenarioViewModel(service);

            Assert.Equal(first, wizard.CurrentWorkflowStep);
            Assert.Equal(then, wizard.NextWorkflowStep);
        }

        /// <summary>
        /// Seconds map to the largest unit that divides them. For example, 600 is 10 minutes, 7200
        /// is 2 hours, 86400 is one day and 172800 is 2 days. A zero frequency or disabled File
        /// History gives Not_Scheduled.
        /// </summary>
        [Theory]
        [InlineData(true, 0, "Not_Scheduled", 0)]
        [InlineData(false, 600, "Not_Scheduled", 0)]
        [InlineData(true, 600, "Every_Minutes", 10)]
        [InlineData(true, 3600, "Every_hour", 0)]
        [InlineData(true, 7200, "Every_x_Hours", 2)]
        [InlineData(true, 86400, "Daily", 0)]
        [InlineData(true, 172800, "Every_x_Days", 2)]
        public void TheSummaryShowsFileHistoryFrequencyInTheLargestWholeUnit(bool enabled, int seconds, string text, int count)
        {
            var fileHistory = new FileHistoryBehavior { Settings = new BackupSettings { FileHistoryEnabled = enabled, FileHistoryFrequency = seconds } };

            // Resources without a placeholder ignore the count in string.Format, so rows with
            // count 0 compare the plain text.
            Assert.Equal(string.Format(Res.ResourceManager.GetString(text), count), fileHistory.FileHistoryFrequencyString);
        }

        [Fact]
        public void AlertsNeedWellFormedAddressesOnceTurnedOnAndShowTheErrorAfterSave()
        {
            // With alerts off, the form is valid even though no recipients are given.
            var alerts = new AlertsViewModel(BackupRecoverImpl.ApplicationId);
            Assert.True(alerts.IsValid);

            alerts.SendAlerts = true;
            Assert.False(alerts.IsValid);
            // IsValid already fails, but the indexer gives no error text for Recipients until
            // InvalidateFields is called.
            Assert.Null(alerts["Recipients"]);
            alerts.InvalidateFields();
            Assert.Equal(Res.EmailSettingsRequiredField, alerts["Recipients"]);

            // One malformed address among well-formed ones turns the message from "required" into
            // "invalid".
            alerts.Recipients = "it@example.com; boss";
            Assert.Equal(Res.EmailSettingsInvalidField, alerts["Recipients"]);

            alerts.Recipients = "it@example.com, boss@example.com";
            Assert.True(alerts.IsValid);
            // The comma-separated list comes back as separate addresses, with the space after the
            // comma dropped.
            Assert.Equal(new[] { "it@example.com", "boss@example.com" }, alerts.RecipientMails);
        }

        [Fact]
        public void TheAlertsTabSavesTheRecipientsToTheServiceAndShowsThemAgain()
        {
            // The service runs only for the using block; Enroll must come before Save.
            using (new RunningService())
            {
                Enroll();
                // Saving needs the service password as a SecureString.
                new AlertsViewModel(BackupRecoverImpl.ApplicationId) { SendAlerts = true, Recipients = "it@example.com, boss@example.com" }
                    .Save(Secure(Password));

                var alerts = new AlertsViewModel(BackupRecoverImpl.ApplicationId);
                Assert.True(alerts.SendAlerts);
                Assert.Equal(new[] { "it@example.com", "boss@example.com" }, alerts.RecipientMails);
                // The frequency is read straight from the mail-settings WMI class. It is
                // Immediately although the test never set it.
                Assert.Equal((int)SendMailFrequency.Immediately, (int)InvokeOn("EVLEVIA_MailSetting", "GetRecipientMailSettings",
                    "applicationId", BackupRecoverImpl.ApplicationId.ToString())["sendMailFrequency"]);
            }
        }

        /// <summary>
        /// The service as the screens see it, with the settings a test gives.
        /// </summary>
        private sealed class Service : IBackupRecover
        {
            /// <summary>
            /// This is invoked without a null check, so Changed throws NullReferenceException
            /// unless a page subscribed first.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            public void Changed()
            {
                PropertyChanged(this, new PropertyChangedEventArgs("BackupSettings"));
            }

            public BackupSettings BackupSettings { get; set; }
            public BackupPartitionInfo BackupPartitionInfo { get; set; }
            /// <summary>
            /// The remaining members return fixed empty values, so the screens under test must not
            /// depend on them.
            /// </summary>
            public IApplicationModel Application { get { return null; } }
            public string PartitionDrive { get { return null; } }
            public string CandidatePartitionDrive { get { return null; } }
            public long PartitionSize { get { return 0; } }
            public int PartitionSizeRatio { get { return 0; } }
            public List<BackupAndRestoreTaskViewModel> Tasks { get { return null; } }
            public string BackupScheduleString { get { return null; } }
            public IApplicationSettings ApplicationSettings { get { return null; } }
            public bool CreatePartition(string password) { return false; }
            public void LaunchBackup(SecureString password) { }
            public void BrowseRestoredFiles() { }
        }
    }
}
