using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Security;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.Service.WMI
{
    /// <summary>
    /// The USB blocker for the UI: one instance (key Version) whose properties are the policy, and
    /// tasks that set the policy and the whitelist and list the whitelist and the connected
    /// devices. A device list crosses WMI as three arrays of the same length: instance ids, names
    /// and classes (UsbDevice.DeviceClassId).
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_UsbBlocker", Singleton = false)]
    public class EVLEVIA_UsbBlocker : WmiImportedBase<UsbBlockerWmiImports>
    {
        private const string ComponentVersion = "1.0.0";

        /// <summary>
        /// Binding by the version reads the current policy.
        /// </summary>
        [ManagementBind]
        public EVLEVIA_UsbBlocker([ManagementName("Version")] string version)
        {
            var policy = Imports.UsbBlocker.Policy;
            MassStorage = policy.MassStorage;
            Audio = policy.Audio;
            Video = policy.Video;
        }

        [ManagementKey]
        public string Version
        {
            get { return ComponentVersion; }
        }

        /// <summary>
        /// Mass-storage devices are blocked.
        /// </summary>
        [ManagementProbe]
        public bool MassStorage { get; set; }

        [ManagementProbe]
        public bool Audio { get; set; }

        [ManagementProbe]
        public bool Video { get; set; }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_UsbBlocker> Enumerate()
        {
            EVLEVIA_UsbBlocker usbBlocker = null;
            try
            {
                usbBlocker = new EVLEVIA_UsbBlocker(ComponentVersion);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            yield return usbBlocker;
        }

        /// <summary>
        /// Sets which device classes are blocked; the service must be configured.
        /// </summary>
        [ManagementTask]
        public static int SetPolicy(bool massStorage, bool audio, bool video)
        {
            var policy = new UsbPolicy { MassStorage = massStorage, Audio = audio, Video = video };
            return SafeRunWmiTask(() => Imports.UsbBlocker.SetPolicy(policy), (SecureString)null, false);
        }

        /// <summary>
        /// Sets the devices that are never blocked; the service must be configured.
        /// </summary>
        [ManagementTask]
        public static int SetWhiteList(string[] deviceInstanceIds, string[] deviceNames, int[] deviceClassIds)
        {
            return SafeRunWmiTask(() => Imports.UsbBlocker.SetWhiteList(ToDevices(deviceInstanceIds, deviceNames, deviceClassIds)),
                                  (SecureString)null, false);
        }

        /// <summary>
        /// The devices that are never blocked. The first read after the policy data was cleared
        /// whitelists the devices connected at that moment.
        /// </summary>
        [ManagementTask]
        public static int GetWhiteList(out string[] deviceInstanceIds, out string[] deviceNames, out int[] deviceClassIds)
        {
            List<UsbDevice> devices = null;
            var result = SafeRunWmiTask(() => devices = Imports.UsbBlocker.GetWhiteList(), (SecureString)null, false, true, false);
            FromDevices(devices, out deviceInstanceIds, out deviceNames, out deviceClassIds);
            return result;
        }

        /// <summary>
        /// The USB devices (and game devices) connected now.
        /// </summary>
        [ManagementTask]
        public static int GetConnectedDevices(out string[] deviceInstanceIds, out string[] deviceNames, out int[] deviceClassIds)
        {
            List<UsbDevice> devices = null;
            var result = SafeRunWmiTask(() => devices = Imports.UsbBlocker.GetConnectedDevices(), (SecureString)null, false, true, false);
            FromDevices(devices, out deviceInstanceIds, out deviceNames, out deviceClassIds);
            return result;
        }

        /// <summary>
        /// Whether a connected device would be blocked by the given policy and whitelist but is
        /// not blocked now, so the UI can warn before applying them.
        /// </summary>
        [ManagementTask]
        public static int CheckUsbDeviceInstalled(bool massStorage, bool audio, bool video,
                                                  string[] deviceInstanceIds, string[] deviceNames, int[] deviceClassIds,
                                                  out bool deviceInstalled)
        {
            var installed = false;
            var policy = new UsbPolicy { MassStorage = massStorage, Audio = audio, Video = video };
            var result = SafeRunWmiTask(
                () => installed = Imports.UsbBlocker.CheckUsbDeviceInstalled(policy, ToDevices(deviceInstanceIds, deviceNames, deviceClassIds)),
                (SecureString)null, false, true, false);
            deviceInstalled = installed;
            return result;
        }

        /// <summary>
        /// The three arrays as devices; arrays of different lengths are an invalid argument. No
        /// array (an empty list) is no device.
        /// </summary>
        private static List<UsbDevice> ToDevices(string[] deviceInstanceIds, string[] deviceNames, int[] deviceClassIds)
        {
            deviceInstanceIds = deviceInstanceIds ?? new string[0];
            deviceNames = deviceNames ?? new string[0];
            deviceClassIds = deviceClassIds ?? new int[0];
            if (deviceNames.Length != deviceInstanceIds.Length || deviceClassIds.Length != deviceInstanceIds.Length)
            {
                throw new ArgumentException("The device arrays differ in length.");
            }

            return deviceInstanceIds.Select((id, i) => new UsbDevice
            {
                DeviceInstanceId = id,
                DeviceName = deviceNames[i],
                DeterminedId = (UsbDevice.DeviceClassId)deviceClassIds[i]
            }).ToList();
        }

        private static void FromDevices(List<UsbDevice> devices, out string[] deviceInstanceIds, out string[] deviceNames, out int[] deviceClassIds)
        {
            devices = devices ?? new List<UsbDevice>();
            deviceInstanceIds = devices.Select(d => d.DeviceInstanceId).ToArray();
            deviceNames = devices.Select(d => d.DeviceName).ToArray();
            deviceClassIds = devices.Select(d => (int)d.DeterminedId).ToArray();
        }
    }
}
