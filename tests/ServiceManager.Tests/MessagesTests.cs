/*
 * Tests the service's message store, message filters, alert mail and message events end to end,
 * against a running service and a local MailServer. Each test gets its own MailServer, and
 * StartConfigured gives it a fresh enrolled service, optionally on a fake clock so the noon digest
 * comes within seconds. Messages are added over WMI under one application id shared by the class.
 * Results are read back through the client, through WMI instances or from the mails in the
 * Maildir. Dispose stops the mail server and then the service, if one was started.
 */
using System;
using System.Linq;
using System.Threading;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;

namespace Intel.EVLEVIA.ServiceManager.Tests
{
    /// <summary>
    /// Messages, their filters, alert mail and message events, through EVLEVIA_ServiceManager,
    /// EVLEVIA_Messages, EVLEVIA_MessagesFilterSettings and EVLEVIA_MailSetting.
    /// </summary>
    public sealed class MessagesTests : IDisposable
    {
        /// <summary>
        /// This field is static, so every test in the class tags its messages with the same id.
        /// List lookups filter on it, which leaves out messages the service posts for itself.
        /// </summary>
        private static readonly Guid App = Guid.NewGuid();
        /// <summary>
        /// Stays null until StartConfigured runs. The filter-rules test never starts a service,
        /// which is why Dispose checks for null.
        /// </summary>
        private RunningService _service;
        private readonly Common.ServiceManager _client = new Common.ServiceManager();
        private readonly MailServer _smtp = new MailServer();

        public void Dispose()
        {
            _smtp.Dispose();
            if (_service != null)
                _service.Dispose();
        }

        /// <summary>
        /// The optional fake time goes to RunningService as a date and time string, for example
        /// today at 11:59:40. Enrolling right after the start makes the service configured, so
        /// password-protected calls can succeed.
        /// </summary>
        private void StartConfigured(string fakeTime = null)
        {
            _service = new RunningService(true, fakeTime);
            Enroll();
        }

        /// <summary>
        /// Uses the given severity as both the event and the application severity, event id 7, and
        /// a message text built from the title. The default password is the one Enroll sets, so
        /// passing another value exercises the access-denied path.
        /// </summary>
        private static Status AddMessage(string title, SeverityLevel severity, string password = Password)
        {
            return Call("AddMessage", "servicePassword", password.ToCharArray(), "applicationName", "Test application",
                        "applicationId", App.ToString(), "eventId", 7, "eventTitle", title, "message", "text of " + title,
                        "eventSeverityLevel", (int)severity, "applicationSeverityLevel", (int)severity);
        }

        /// <summary>
        /// Points SMTP at the local MailServer under the computer name office-pc, which the mail
        /// subjects are checked for. It then makes one recipient the alert target for App at the
        /// given frequency, and asserts that this call succeeds.
        /// </summary>
        private void MailAlertsTo(SendMailFrequency frequency)
        {
            _client.SetSmtpConfiguration(Secure(Password), new SmtpData { Hostname = "localhost", Port = _smtp.Port, Login = "alerts@example.com", Password = "secret" }, "office-pc");
            Assert.Equal(Status.Success, CallOn("EVLEVIA_MailSetting", "SetRecipientMailSettings", "servicePassword", Password.ToCharArray(),
                "applicationId", App.ToString(), "recipientMails", new[] { "admin@example.com" }, "sendAlerts", true, "sendMailFrequency", (int)frequency));
        }

        [Fact]
        public void MessagesAreAddedListedIgnoredAndKeptAcrossARestart()
        {
            StartConfigured();
            Assert.Equal(Status.Success, AddMessage("Disk full", SeverityLevel.Error));
            var message = Common.ServiceManager.GetMessageList().Single(m => m.ApplicationId == App);
            Assert.Equal("Disk full", message.EventTitle);
            Assert.Equal(SeverityLevel.Error, message.EventSeverityLevel);

            // The ignore flag is set and checked in a freshly read list. It is then cleared and
            // the message repaired before the restart, so the restarted service is checked for
            // keeping the cleared flag.
            _client.IgnoreMessage(message, true);
            Assert.True(Common.ServiceManager.GetMessageList().Single(m => m.ApplicationId == App).Ignore);
            _client.IgnoreMessage(message, false);
            _client.Repair(message);

            _service.Restart();
            var kept = Common.ServiceManager.GetMessageList().Single(m => m.ApplicationId == App);
            Assert.False(kept.Ignore);
        }

        [Fact]
        public void AWatcherInAnotherProcessReceivesTheMessageEvent()
        {
            StartConfigured();
            // The watcher only reports events for App. The handler sets the reset event, so the
            // test can wait up to ten seconds without polling.
            using (var watcher = new MessageEventWatcherImpl(App.ToString()))
            using (var arrived = new ManualResetEvent(false))
            {
                EvleviaMessage received = null;
                watcher.EventArrived += message => { received = message; arrived.Set(); };
                watcher.Start();
                AddMessage("Backup failed", SeverityLevel.Warning);
                Assert.True(arrived.WaitOne(10000));
                Assert.Equal("Backup failed", received.EventTitle);
                Assert.Equal(App, received.ApplicationId);
                watcher.Stop();
            }
        }

        [Fact]
        public void FilterSettingsAreSetAndReadBack()
        {
            StartConfigured();
            // Blocking Error for the Email destination must leave exactly one filter instance on
            // the fresh service. Its three properties are read back through WMI.
            Assert.Equal(Status.Success, Call("SetMessageFilter", "servicePassword", Password.ToCharArray(), "destinationId", (int)MessageDestination.Email,
                                              "applicationId", App.ToString(), "blockedSeverityLevel", (int)SeverityLevel.Error));
            using (var filters = new System.Management.ManagementClass(@"root\SynoLor:EVLEVIA_MessagesFilterSettings"))
            {
                var filter = filters.GetInstances().Cast<System.Management.ManagementBaseObject>().Single();
                Assert.Equal(App.ToString(), filter["ApplicationId"]);
                Assert.Equal((int)SeverityLevel.Error, filter["BlockedSeverityLevel"]);
                Assert.Equal((int)MessageDestination.Email, filter["DestinationId"]);
            }
        }

        [Fact]
        public void MailSettingsAreSetReadAndTested()
        {
            StartConfigured();
            MailAlertsTo(SendMailFrequency.Immediately);
            string computer;
            // The computer name comes back as an out argument next to the stored SMTP settings.
            var settings = _client.GetSmtpConfiguration(out computer);
            Assert.Equal("localhost", settings.Hostname);
            Assert.Equal("alerts@example.com", settings.Login);
            Assert.Equal("office-pc", computer);

            // The test mail uses the SMTP data passed here, not the stored settings. WaitForMails
            // also asserts that exactly one mail arrived.
            _client.SendTestMail(new SmtpData { Hostname = "localhost", Port = _smtp.Port, Login = "alerts@example.com", Password = "secret" }, "Test", "Body");
            Assert.Contains("Subject: Test", _smtp.WaitForMails(1)[0]);
        }

        [Fact]
        public void AWarningIsMailedRightAwayAndAnInformationIsNot()
        {
            StartConfigured();
            MailAlertsTo(SendMailFrequency.Immediately);
            AddMessage("All good", SeverityLevel.Info);
            AddMessage("Disk almost full", SeverityLevel.Warning);
            // The first wait lets the warning's mail arrive. The pause then gives any mail for the
            // information message time to come in, so the second wait's exact count of one shows
            // that no such mail was sent.
            _smtp.WaitForMails(1);
            Thread.Sleep(1000);
            var mail = _smtp.WaitForMails(1)[0];
            Assert.Contains("Subject: EVLEVIA: Test application alert on office-pc", mail);
            Assert.Contains("Disk almost full", mail);
        }

        [Fact]
        public void ACriticalAlertIsMailedToTheRecipientsAsAnError()
        {
            StartConfigured();
            MailAlertsTo(SendMailFrequency.Immediately);
            AddMessage("Weekly scan failed", SeverityLevel.Critical);
            var mail = _smtp.WaitForMails(1)[0];
            Assert.Contains("To: admin@example.com", mail);
            Assert.Contains("Weekly scan failed", mail);
            // The mail body must refer to an inline part with content id Error.
            Assert.Contains("cid:Error", mail);
        }

        [Fact]
        public void TheEmailFilterKeepsLowerSeveritiesOfAnApplicationOutOfTheMail()
        {
            StartConfigured();
            MailAlertsTo(SendMailFrequency.Immediately);
            // Blocking Error for App's Email destination means the warning added next must stay
            // out of the mail.
            Call("SetMessageFilter", "servicePassword", Password.ToCharArray(), "destinationId", (int)MessageDestination.Email,
                 "applicationId", App.ToString(), "blockedSeverityLevel", (int)SeverityLevel.Error);
            AddMessage("Disk almost full", SeverityLevel.Warning);
            AddMessage("Disk full", SeverityLevel.Error);
            // The sleep lets both messages be processed before counting. Exactly one mail must
            // hold the error and not the warning.
            Thread.Sleep(2000);
            var mail = _smtp.WaitForMails(1)[0];
            Assert.Contains("Disk full", mail);
            Assert.DoesNotContain("Disk almost full", mail);
        }

        [Fact]
        public void FilterRulesBlockSeveritiesBelowTheSourceOrEventThreshold()
        {
            // A new filter passes everything. App then gets a source threshold of Warning and
            // event 9 an event threshold of Error. Traced: App with event 7 at Info is below
            // Warning and blocked, while Warning passes. Another application with event 7 has no
            // rule, so Info passes. Event 9 from that application is blocked at Warning. App with
            // event 9 at Critical clears both thresholds.
            var filter = new NotificationMessagesFilter();
            var other = Guid.NewGuid();
            Assert.True(filter.DoesMessagePassFilter(App, 7, SeverityLevel.None));
            filter.SetSourceFilter(App, SeverityLevel.Warning);
            filter.SetEventFilter(9, SeverityLevel.Error);
            Assert.False(filter.DoesMessagePassFilter(App, 7, SeverityLevel.Info));
            Assert.True(filter.DoesMessagePassFilter(App, 7, SeverityLevel.Warning));
            Assert.True(filter.DoesMessagePassFilter(other, 7, SeverityLevel.Info));
            Assert.False(filter.DoesMessagePassFilter(other, 9, SeverityLevel.Warning));
            Assert.True(filter.DoesMessagePassFilter(App, 9, SeverityLevel.Critical));
        }

        [Fact]
        public void TheDailyDigestIsMailedAtNoon()
        {
            // The fake clock starts 20 seconds before noon, so the once-a-day digest falls inside
            // the 40-second wait. No mail may exist right after the two messages are added.
            StartConfigured(DateTime.Today.ToString("yyyy-MM-dd") + " 11:59:40");
            MailAlertsTo(SendMailFrequency.OnceAday);
            AddMessage("Disk almost full", SeverityLevel.Warning);
            AddMessage("Backup failed", SeverityLevel.Error);
            Assert.Empty(_smtp.Mails);
            var digest = _smtp.WaitForMails(1, 40)[0];
            Assert.Contains("Disk almost full", digest);
            Assert.Contains("Backup failed", digest);
        }

        [Fact]
        public void AMessageThatArrivesWhileTheDigestIsSentIsMailedLater()
        {
            StartConfigured(DateTime.Today.ToString("yyyy-MM-dd") + " 11:59:40");
            // 23 seconds from now is a few seconds past the fake noon, because the service's clock
            // started at 11:59:40 just before this line.
            var noonPassed = DateTime.Now.AddSeconds(23);
            MailAlertsTo(SendMailFrequency.OnceAday);
            AddMessage("Disk almost full", SeverityLevel.Warning);
            // Freezing the SMTP process holds up the digest, so the second message is added while
            // the digest is still going out. After resuming, the digest arrives. Switching to
            // immediate mailing must then produce a second mail that holds only the late message.
            _smtp.Pause(true);
            Thread.Sleep(noonPassed - DateTime.Now);
            AddMessage("Backup failed", SeverityLevel.Error);
            _smtp.Pause(false);
            _smtp.WaitForMails(1);
            Thread.Sleep(1000);
            MailAlertsTo(SendMailFrequency.Immediately);
            Assert.Contains(_smtp.WaitForMails(2), mail => mail.Contains("Backup failed") && !mail.Contains("Disk almost full"));
        }

        [Fact]
        public void WrongPasswordEmptyTitleAndBadMailServerGetTheDocumentedCodes()
        {
            StartConfigured();
            Assert.Equal(Status.AccessDenied, AddMessage("Disk full", SeverityLevel.Error, "wrong"));
            // An empty title and message on AddIsvMessage must be refused with InvalidArgument.
            Assert.Equal(Status.InvalidArgument, Call("AddIsvMessage", "isvPassword", "x".ToCharArray(), "applicationId", App.ToString(), "eventId", 1,
                                                      "eventTitle", "", "message", "", "eventSeverityLevel", 1));
            // An SMTP configuration with serverAuthentication 99 must be refused with
            // InvalidArgument.
            Assert.Equal(Status.InvalidArgument, CallOn("EVLEVIA_MailSetting", "SetSmtpConfiguration", "servicePassword", Password.ToCharArray(),
                "hostName", "localhost", "port", 25, "login", "alerts@example.com", "password", "secret", "serverAuthentication", 99, "enableSsl", false, "ComputerName", "pc"));
            // A port freed just before has no listener, so the test mail fails. The service then
            // records the localized test-mail error in its message list.
            _client.SendTestMail(new SmtpData { Hostname = "localhost", Port = MailServer.FreePort(), Login = "alerts@example.com", Password = "secret" }, "Test", "Body");
            Assert.Contains(Common.ServiceManager.GetMessageList(), m => m.EventTitle == Utils.LocalizedMessages.GetMessage(Utils.MessagesId.TEST_MAIL_ERROR));
        }
    }
}
