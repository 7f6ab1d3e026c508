/*
 * Runs each USB blocker job, such as setting and reading the policy, the whitelist and the
 * connected devices, through WMI calls on the live service. Each test gets a fresh RunningService,
 * because xUnit creates a new instance for every test, and Dispose stops it. Tests first enroll,
 * then call the jobs, and some restart the service to prove that state was persisted. Parallel
 * runs are disabled for the whole assembly because every test shares one service and one data
 * folder.
 */
using System;
using System.Linq;
using System.Management;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Tests;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using ServiceManagerClient = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.UsbBlocker.Tests
{
    /// <summary>
    /// The USB blocker's jobs, each called through EVLEVIA_UsbBlocker from this process while the
    /// service runs under mono-service on a clear data folder.
    /// </summary>
    public sealed class UsbBlockerTests : IDisposable
    {
        private const string UsbBlocker = "EVLEVIA_UsbBlocker";
        /// <summary>
        /// Class ids sent with whitelist entries, which must come back unchanged from GetWhiteList.
        /// </summary>
        private const int Mass = 0x08, Audio = 0x01;

        private readonly RunningService _service = new RunningService();

        public void Dispose()
        {
            _service.Dispose();
        }

        [Fact]
        public void PolicySurvivesARestart()
        {
            Assert.Equal(0, Enroll());
            Assert.Equal(Status.Success, CallOn(UsbBlocker, "SetPolicy", "massStorage", true, "audio", false, "video", true));

            _service.Restart();
            // Waits until the USB blocker piece has started again, so the policy read does not
            // race the restart.
            _service.WaitForLog("Started Intel.EVLEVIA.UsbBlocker.Service.UsbBlockerServicePiece");
            Assert.Equal(new[] { true, false, true }, Policy());
        }

        [Fact]
        public void WhiteListIsSetAndReadAfterARestart()
        {
            Enroll();
            Assert.Equal(Status.Success, SetWhiteList(new[] { @"USB\VID_0781&PID_5567\4C53", @"USB\VID_046D&PID_0A44\5&1" },
                                                      new[] { "Cruzer", "Headset" }, new[] { Mass, Audio }));

            _service.Restart();
            // The whitelist comes back as three parallel arrays, matched by index to the arrays
            // sent in.
            var whiteList = InvokeOn(UsbBlocker, "GetWhiteList");
            Assert.Equal(new[] { @"USB\VID_0781&PID_5567\4C53", @"USB\VID_046D&PID_0A44\5&1" }, (string[])whiteList["deviceInstanceIds"]);
            Assert.Equal(new[] { "Cruzer", "Headset" }, (string[])whiteList["deviceNames"]);
            Assert.Equal(new[] { Mass, Audio }, (int[])whiteList["deviceClassIds"]);
        }

        [Fact]
        public void UnconfigureResetsPolicyAndWhiteList()
        {
            Enroll();
            CallOn(UsbBlocker, "SetPolicy", "massStorage", true, "audio", true, "video", true);
            SetWhiteList(new[] { @"USB\VID_0781&PID_5567\4C53" }, new[] { "Cruzer" }, new[] { Mass });

            // Unconfiguring through the service manager must clear both the policy flags and the
            // whitelist.
            new ServiceManagerClient().UnconfigureService(Secure(Password));
            Assert.Equal(new[] { false, false, false }, Policy());
            Assert.Empty((string[])InvokeOn(UsbBlocker, "GetWhiteList")["deviceInstanceIds"]);
        }

        /// <summary>
        /// SetupAPI is not on this machine: the listing ends in UsbPinvokeLayer's own catch, with no
        /// device.
        /// </summary>
        [Fact]
        public void ListingConnectedDevicesEndsInTheCodesOwnHandling()
        {
            Enroll();
            var devices = InvokeOn(UsbBlocker, "GetConnectedDevices");
            // ReturnValue 0 and an empty id list mean the failed device enumeration was absorbed,
            // and the next assertion shows the service stayed configured.
            Assert.Equal(0, Convert.ToInt32(devices["ReturnValue"]));
            Assert.Empty((string[])devices["deviceInstanceIds"]);
            Assert.True(new ServiceManagerClient().IsServiceConfigured());
        }

        /// <summary>
        /// Sends the three parallel arrays as named arguments of SetWhiteList.
        /// </summary>
        private static Status SetWhiteList(string[] ids, string[] names, int[] classIds)
        {
            return CallOn(UsbBlocker, "SetWhiteList", "deviceInstanceIds", ids, "deviceNames", names, "deviceClassIds", classIds);
        }

        /// <summary>
        /// Reads the policy straight from the WMI class instance rather than through a method;
        /// Single fails the test if there is not exactly one instance.
        /// </summary>
        private static bool[] Policy()
        {
            using (var usbBlocker = new ManagementClass(@"root\SynoLor:" + UsbBlocker))
            {
                var instance = usbBlocker.GetInstances().Cast<ManagementBaseObject>().Single();
                return new[] { (bool)instance["MassStorage"], (bool)instance["Audio"], (bool)instance["Video"] };
            }
        }
    }
}
