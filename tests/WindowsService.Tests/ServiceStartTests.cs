/*
 * Starts the Windows service under mono-service and checks from its log that its parts were
 * composed, that it started and that it stopped. It also round-trips the signed configuration
 * file, detects tampering, and shows that a WMI provider failing to build does not stop the others
 * from registering. Tests that touch the service's data folder hold RunningService.Exclusive while
 * they run.
 */
using System;
using System.IO;
using System.Reflection;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.WindowsService.Tests
{
    public class ServiceStartTests
    {
        [Fact]
        public void ServiceStartsUnderMonoServiceComposesItsPartsAndStops()
        {
            using (var service = new RunningService())
            {
                // Waits for the last registration message, then checks that earlier entries in the
                // same log text are present.
                var log = service.WaitForLog("Registered MessageEvent");
                Assert.Contains("Registered Enrollment", log);
                Assert.Contains("Started Intel.EVLEVIA.ServiceManager.Service.ServiceManager", log);
                service.Stop();
                // The stop message is read from the log file after Stop returns, using the same
                // localized text the service writes.
                Assert.Contains(LocalizedMessages.GetMessage(MessagesId.ServiceStop), File.ReadAllText(RunningService.ServiceLog));
            }
        }

        [Fact]
        public void ConfigurationFileIsSignedWrittenAndReadBack()
        {
            using (RunningService.Exclusive())
                SignedConfigurationRoundTrip();
        }

        [Fact]
        public void AProviderThatCannotBeCreatedLeavesTheOthersToRegister()
        {
            // The host type is not public, so it is created and wired up through reflection.
            var host = Activator.CreateInstance(Type.GetType("Intel.EVLEVIA.WindowsService.WmiProviderHost, Intel.SmallBusinessAdvantage.WindowsService"), true);
            host.GetType().GetField("_logger", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, EvleviaLogger.Instance);
            var registered = new Provider();
            // The first provider throws as soon as it is created; the second one records whether
            // it was registered.
            host.GetType().GetProperty("Providers").SetValue(host, new[] { new Lazy<IWmiProvider>(() => { throw new InvalidOperationException("no part"); }),
                                                                           new Lazy<IWmiProvider>(() => registered) });
            // Register must keep going past the provider that failed, or registered.Registered
            // stays false.
            host.GetType().GetMethod("Register").Invoke(host, null);
            Assert.True(registered.Registered);
        }

        private sealed class Provider : IWmiProvider
        {
            public bool Registered;
            public string Name { get { return "Test"; } }
            public void Register() { Registered = true; }
            public void Unregister() { }
        }

        private static void SignedConfigurationRoundTrip()
        {
            // Starting with no file makes Load report NoFile, and the next Save writes a new
            // signed file.
            File.Delete(ServiceData.Filename);
            var data = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.NoFile, data.FileLoadStatus);
            data.UpdateData.LastCheckForUpdate = "2026-12-01";
            data.Save();

            var reread = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.Success, reread.FileLoadStatus);
            Assert.Equal("2026-12-01", reread.UpdateData.LastCheckForUpdate);

            // Editing one value without re-signing must make Load report BadFile and drop the
            // stored data, so LastCheckForUpdate comes back null.
            File.WriteAllText(ServiceData.Filename, File.ReadAllText(ServiceData.Filename).Replace("2026-12-01", "2026-12-02"));
            var tampered = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.BadFile, tampered.FileLoadStatus);
            Assert.Null(tampered.UpdateData.LastCheckForUpdate);
            File.Delete(ServiceData.Filename);
        }
    }
}
