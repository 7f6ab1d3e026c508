using System.IO;
using Intel.EVLEVIA.Common;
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
                var log = service.WaitForLog("Registered MessageEvent");
                Assert.Contains("Registered Enrollment", log);
                Assert.Contains("Started Intel.EVLEVIA.ServiceManager.Service.ServiceManager", log);
                service.Stop();
                Assert.Contains(LocalizedMessages.GetMessage(MessagesId.ServiceStop), File.ReadAllText(RunningService.ServiceLog));
            }
        }

        [Fact]
        public void ConfigurationFileIsSignedWrittenAndReadBack()
        {
            using (RunningService.Exclusive())
                SignedConfigurationRoundTrip();
        }

        private static void SignedConfigurationRoundTrip()
        {
            File.Delete(ServiceData.Filename);
            var data = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.NoFile, data.FileLoadStatus);
            data.UpdateData.LastCheckForUpdate = "2026-12-01";
            data.Save();

            var reread = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.Success, reread.FileLoadStatus);
            Assert.Equal("2026-12-01", reread.UpdateData.LastCheckForUpdate);

            File.WriteAllText(ServiceData.Filename, File.ReadAllText(ServiceData.Filename).Replace("2026-12-01", "2026-12-02"));
            var tampered = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.BadFile, tampered.FileLoadStatus);
            Assert.Null(tampered.UpdateData.LastCheckForUpdate);
            File.Delete(ServiceData.Filename);
        }
    }
}
