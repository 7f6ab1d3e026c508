using System;
using System.Collections.Generic;
using Intel.EVLEVIA.ServiceManager.Common.constants;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.Service
{
    /// <summary>
    /// A device as SetupAPI reports it, and whether the blocker blocks it.
    /// </summary>
    public class UsbInfoObject
    {
        /// <param name="instanceId">Device instance id.</param>
        /// <param name="name">Device description.</param>
        /// <param name="classId">USB base class of the device.</param>
        /// <param name="deviceType">Setup class name (SPDRP_CLASS), as read, NUL padded.</param>
        /// <param name="deviceService">Driver service name (SPDRP_SERVICE), as read, NUL padded.</param>
        /// <param name="game">A game device of the HID bus.</param>
        public UsbInfoObject(string instanceId, string name, UsbEnums.USB_DCLASS_ID classId, string deviceType, string deviceService, bool game)
        {
            Device = new UsbDevice
            {
                DeviceInstanceId = instanceId,
                DeviceName = name,
                DeterminedId = game ? UsbDevice.DeviceClassId.DeviceGame : (UsbDevice.DeviceClassId)classId
            };
            DeviceType = UpToNul(deviceType);
            DeviceService = UpToNul(deviceService);
        }

        public UsbDevice Device { get; private set; }

        /// <summary>
        /// Setup class name (e.g. "DiskDrive", "MEDIA", "Image").
        /// </summary>
        public string DeviceType { get; private set; }

        /// <summary>
        /// Driver service name (e.g. "USBSTOR", "usbaudio", "usbvideo").
        /// </summary>
        public string DeviceService { get; private set; }

        /// <summary>
        /// A whitelisted device is never blocked; any other is blocked when the policy blocks its
        /// class, known by its USB class or by its driver service. Game devices belong to none of
        /// the policy's classes.
        /// </summary>
        public bool BlockThisDevice(UsbPolicy policy, List<UsbDevice> whiteList)
        {
            if (policy == null || policy.None)
            {
                return false;
            }

            if (whiteList != null && whiteList.Contains(Device))
            {
                return false;
            }

            return (policy.MassStorage && Is(UsbDevice.DeviceClassId.DeviceStorage, "usbstor"))
                   || (policy.Audio && Is(UsbDevice.DeviceClassId.DeviceAudio, "usbaudio"))
                   || (policy.Video && Is(UsbDevice.DeviceClassId.DeviceVideo, "usbvideo"));
        }

        private bool Is(UsbDevice.DeviceClassId classId, string service)
        {
            return Device.DeterminedId == classId
                   || string.Equals(DeviceService, service, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A registry string read into a fixed buffer ends at its first NUL.
        /// </summary>
        private static string UpToNul(string value)
        {
            return value == null ? string.Empty : value.Split('\0')[0];
        }
    }
}
