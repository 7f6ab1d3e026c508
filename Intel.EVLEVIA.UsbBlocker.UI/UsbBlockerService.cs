namespace Intel.EVLEVIA.UsbBlocker.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Management;
    using Intel.EVLEVIA.ServiceManager.Common;
    using Intel.EVLEVIA.UsbBlocker.Common;

    /// <summary>
    /// The USB blocker as the applet reaches it: the WMI class EVLEVIA_UsbBlocker of root\SynoLor
    /// (the policy as its properties; SetPolicy, SetWhiteList, GetWhiteList, GetConnectedDevices,
    /// CheckUsbDeviceInstalled). A device list crosses WMI as three arrays: instance ids, names
    /// and classes. Watching and blocking devices is the service's own work: those members are not
    /// offered here.
    /// </summary>
    [Export(typeof(IUsbBlocker))]
    internal class UsbBlockerService : IUsbBlocker
    {
        private const string UsbBlockerPath = @"root\SynoLor:EVLEVIA_UsbBlocker";

        public UsbPolicy Policy
        {
            get
            {
                using (var usbBlocker = new ManagementClass(UsbBlockerPath))
                {
                    var instance = usbBlocker.GetInstances().Cast<ManagementBaseObject>().First();
                    return new UsbPolicy
                    {
                        MassStorage = (bool)instance["MassStorage"],
                        Audio = (bool)instance["Audio"],
                        Video = (bool)instance["Video"]
                    };
                }
            }
        }

        public List<UsbDevice> WhiteList
        {
            get { return GetWhiteList(); }
        }

        public void SetPolicy(UsbPolicy newPolicy)
        {
            Invoke("SetPolicy", "massStorage", newPolicy.MassStorage, "audio", newPolicy.Audio, "video", newPolicy.Video);
        }

        public void SetWhiteList(List<UsbDevice> whiteList)
        {
            Invoke("SetWhiteList", "deviceInstanceIds", whiteList.Select(d => d.DeviceInstanceId).ToArray(),
                   "deviceNames", whiteList.Select(d => d.DeviceName).ToArray(),
                   "deviceClassIds", whiteList.Select(d => (int)d.DeterminedId).ToArray());
        }

        public List<UsbDevice> GetWhiteList()
        {
            return ToDevices(Invoke("GetWhiteList"));
        }

        public List<UsbDevice> GetConnectedDevices()
        {
            return ToDevices(Invoke("GetConnectedDevices"));
        }

        public bool CheckUsbDeviceInstalled(UsbPolicy newPolicy, List<UsbDevice> whiteList)
        {
            return (bool)Invoke("CheckUsbDeviceInstalled", "massStorage", newPolicy.MassStorage, "audio", newPolicy.Audio, "video", newPolicy.Video,
                                "deviceInstanceIds", whiteList.Select(d => d.DeviceInstanceId).ToArray(),
                                "deviceNames", whiteList.Select(d => d.DeviceName).ToArray(),
                                "deviceClassIds", whiteList.Select(d => (int)d.DeterminedId).ToArray())["deviceInstalled"];
        }

        public HashSet<string> BlockedDevices
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool IsSearchForDriversUpdatesEnabled
        {
            get { throw new NotSupportedException(); }
        }

        public void EnumDevices()
        {
            throw new NotSupportedException();
        }

        public void ScanUsbDevices(bool enable)
        {
            throw new NotSupportedException();
        }

        public void DisableUsbDevices()
        {
            throw new NotSupportedException();
        }

        public void RemoveDevice()
        {
            throw new NotSupportedException();
        }

        public void DeviceArrival(string deviceId, string status)
        {
            throw new NotSupportedException();
        }

        public void DeviceChanged(string deviceId, string newStatus, string oldStatus)
        {
            throw new NotSupportedException();
        }

        public void DisableSearchForDriversUpdates()
        {
            throw new NotSupportedException();
        }

        public void StartUsbBlocker()
        {
            throw new NotSupportedException();
        }

        public void StopUsbBlocker()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The devices of a device-list answer; the arrays are of the same length.
        /// </summary>
        internal static List<UsbDevice> ToDevices(ManagementBaseObject answer)
        {
            var ids = (string[])answer["deviceInstanceIds"] ?? new string[0];
            var names = (string[])answer["deviceNames"] ?? new string[0];
            var classes = (int[])answer["deviceClassIds"] ?? new int[0];
            return ids.Select((id, i) => new UsbDevice { DeviceInstanceId = id, DeviceName = names[i], DeterminedId = (UsbDevice.DeviceClassId)classes[i] }).ToList();
        }

        /// <summary>
        /// Calls a method of EVLEVIA_UsbBlocker with its parameters as name, value pairs; a return
        /// code other than success throws.
        /// </summary>
        private static ManagementBaseObject Invoke(string method, params object[] namesAndValues)
        {
            using (var usbBlocker = new ManagementClass(UsbBlockerPath))
            {
                var inParameters = usbBlocker.GetMethodParameters(method);
                for (var i = 0; i < namesAndValues.Length; i += 2)
                {
                    inParameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
                }
                var outParameters = usbBlocker.InvokeMethod(method, inParameters, null);
                var status = (Status)Convert.ToInt32(outParameters["ReturnValue"]);
                if (status != Status.Success)
                {
                    throw new CommunicationLayerException(status);
                }
                return outParameters;
            }
        }
    }
}
