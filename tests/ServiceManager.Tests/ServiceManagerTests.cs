/*
 * Tests the service manager's enrollment, password, remediation, lock, unconfigure, firmware,
 * culture, update and error-code behaviour against a service started fresh for each test and
 * stopped in Dispose. Calls go either through the client, which throws CommunicationLayerException
 * carrying a Status on failure, or through the raw WMI helpers, which return the Status. The
 * assembly attribute runs the tests one at a time, since each one starts its own service.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.ServiceManager.Tests
{
    /// <summary>
    /// The service manager's jobs, each called through its WMI class from this process while the
    /// service runs under mono-service on a clear data folder.
    /// </summary>
    public sealed class ServiceManagerTests : IDisposable
    {
        /// <summary>
        /// Created for every test, so each test begins with a new service that is not yet
        /// configured. Tests that need a configured service call Enroll themselves.
        /// </summary>
        private readonly RunningService _service = new RunningService();
        private readonly Common.ServiceManager _client = new Common.ServiceManager();

        public void Dispose()
        {
            _service.Dispose();
        }

        [Fact]
        public void EnrollConfiguresTheServiceAndTheStateSurvivesARestart()
        {
            Assert.False(_client.IsServiceConfigured());
            // Enroll returns 0 on success. The restart below checks that the configuration, the
            // password and the question were saved.
            Assert.Equal(0, Enroll());
            Assert.True(_client.IsServiceConfigured());

            _service.Restart();
            Assert.True(_client.IsServiceConfigured());
            Assert.True(_client.IsServicePasswordOk(Secure(Password)));
            string question;
            _client.GetRemediationQuestion(out question);
            Assert.Equal("Pet?", question);
        }

        [Fact]
        public void ServicePasswordIsCheckedChangedAndResetWithTheRemediationAnswer()
        {
            Enroll();
            Assert.False(_client.IsServicePasswordOk(Secure("wrong")));
            _client.ChangeServicePassword(Secure(Password), Secure("N3w-Passw0rd"));
            Assert.True(_client.IsServicePasswordOk(Secure("N3w-Passw0rd")));

            // Resetting the password needs the remediation answer and no current password. A wrong
            // answer is denied, and the right one succeeds.
            Assert.Equal(Status.AccessDenied, Call("ResetServicePassword", "newServicePassword", "An0ther-Pass".ToCharArray(), "remediationAnswer", "wrong".ToCharArray()));
            Assert.Equal(Status.Success, Call("ResetServicePassword", "newServicePassword", "An0ther-Pass".ToCharArray(), "remediationAnswer", Answer.ToCharArray()));
            Assert.True(_client.IsServicePasswordOk(Secure("An0ther-Pass")));
        }

        [Fact]
        public void RemediationInformationIsReset()
        {
            Enroll();
            // Arguments are the new answer, the new question and then the current service
            // password. The new answer must then work for a password reset.
            _client.ResetRemediationInfo(Secure("Blue-Sky42"), "Colour?", Secure(Password));
            string question;
            _client.GetRemediationQuestion(out question);
            Assert.Equal("Colour?", question);
            Assert.Equal(Status.Success, Call("ResetServicePassword", "newServicePassword", "An0ther-Pass".ToCharArray(), "remediationAnswer", "Blue-Sky42".ToCharArray()));
        }

        [Fact]
        public void RepeatedWrongPasswordsLockThePasswordEntryAcrossARestart()
        {
            Enroll();
            // Two wrong passwords return false. The third throws ServiceIsLocked, and after that
            // even the right password gets ServiceLockedForMoreTime, also after a restart.
            Assert.False(_client.IsServicePasswordOk(Secure("wrong1")));
            Assert.False(_client.IsServicePasswordOk(Secure("wrong2")));
            Assert.Equal(Status.ServiceIsLocked, Assert.Throws<CommunicationLayerException>(() => _client.IsServicePasswordOk(Secure("wrong3"))).Status);
            Assert.Equal(Status.ServiceLockedForMoreTime, Assert.Throws<CommunicationLayerException>(() => _client.IsServicePasswordOk(Secure(Password))).Status);

            _service.Restart();
            Assert.Equal(Status.ServiceLockedForMoreTime, Assert.Throws<CommunicationLayerException>(() => _client.IsServicePasswordOk(Secure(Password))).Status);
        }

        [Fact]
        public void UnconfigureNeedsThePasswordAndClearsTheConfiguration()
        {
            Enroll();
            Assert.Equal(Status.AccessDenied, Assert.Throws<CommunicationLayerException>(() => _client.UnconfigureService(Secure("wrong"))).Status);
            _client.UnconfigureService(Secure(Password));
            Assert.False(_client.IsServiceConfigured());
            // After unconfiguring, enrolling again succeeds with 0.
            Assert.Equal(0, Enroll());
        }

        [Fact]
        public void FirmwareStateOnTheStubbedPlatform()
        {
            // Output parameters are read by name from the returned object. The firmware user
            // password comes back as a char array equal to the one Enroll sent.
            Assert.True((bool)Invoke("IsEvleviaMachine")["isEvleviaMachine"]);
            Enroll();
            Assert.True((bool)Invoke("IsFwConfigured")["isFwConfigured"]);
            Assert.Equal("Fw-User-Pass1", new string((char[])Invoke("GetFwUserPassword", "servicePassword", Password.ToCharArray())["fwUserPassword"]));
        }

        [Fact]
        public void ServiceCultureSwitchesToSupportedLanguagesOnly()
        {
            _client.SwitchServiceCulture("en-US");
            Assert.Equal(Status.InvalidArgument, Assert.Throws<CommunicationLayerException>(() => _client.SwitchServiceCulture("xx-XX")).Status);
        }

        [Fact]
        public void CheckForUpdateFindsAnUpdateInTheUpdateFolder()
        {
            // The update folder path comes from the service executable's own configuration file,
            // so the test uses the same folder as the service.
            var folder = ConfigurationManager.OpenExeConfiguration(Path.Combine(RunningService.Bin, "Intel.SmallBusinessAdvantage.WindowsService.exe"))
                                             .AppSettings.Settings["UpdateFolder"].Value;
            // Removing the folder first means the first check finds no update.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Enroll();
            Assert.False(_client.CheckForAvailableUpdate());
            Assert.False(_client.IsUpdateAvailable());

            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "evlevia-2.0.update"), "update");
            // Events come in on the watcher's thread, so the ids are collected in a concurrent
            // queue.
            var eventIds = new ConcurrentQueue<int>();
            using (var watcher = new MessageEventWatcherImpl())
            {
                watcher.EventArrived += message => eventIds.Enqueue(message.EventId);
                watcher.Start();
                Assert.True(_client.CheckForAvailableUpdate());
                // The tray's NotificationIcon offers the update on event id 134.
                Assert.Contains(134, WaitFor(() => eventIds.ToArray(), ids => ids.Contains(134)));
                watcher.Stop();
            }
            Assert.True(_client.IsUpdateAvailable());
            // Zeroing the last update date makes IsUpdateAvailable false even though the update
            // file is still in the folder.
            _client.ZeroLastUpdateDate();
            Assert.False(_client.IsUpdateAvailable());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WrongOrEmptyInputGetsTheDocumentedCodes()
        {
            // Before enrollment, changing the password gives ServiceNotConfigured. A second Enroll
            // also returns that code, and destinationId 7 with a valid password is expected to be
            // refused as InvalidArgument.
            Assert.Equal(Status.ServiceNotConfigured, Call("ChangeServicePassword", "newServicePassword", "N3w-Passw0rd".ToCharArray(), "currentServicePassword", Password.ToCharArray()));
            Enroll();
            Assert.Equal(Status.ServiceNotConfigured, (Status)Enroll());
            Assert.Equal(Status.AccessDenied, Call("ChangeServicePassword", "newServicePassword", "N3w-Passw0rd".ToCharArray(), "currentServicePassword", "wrong".ToCharArray()));
            Assert.Equal(Status.InvalidArgument, Call("SetMessageFilter", "servicePassword", Password.ToCharArray(), "destinationId", 7, "applicationId", Guid.NewGuid().ToString(), "blockedSeverityLevel", 1));
        }
    }
}
