using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.UsbBlocker.Service
{
    /// <summary>
    /// Device-level operations of the USB blocker (SetupAPI and the configuration manager). A
    /// device list handle comes from InitializeDeviceList or ScanUsbDeviceList; the device
    /// data is a boxed SP_DEVINFO_DATA of that list.
    /// </summary>
    public interface IUsbPinvokeLayer
    {
        /// <summary>
        /// Re-enumerates the device tree; true when it succeeded.
        /// </summary>
        bool EnumUsbDevices();

        /// <summary>
        /// The present devices of the USB bus, or the game devices of the HID bus.
        /// </summary>
        List<UsbInfoObject> GetUsbDeviceList(bool game);

        IEnumerable<USBInstanceInfoData> ScanUsbDeviceList(bool game, bool connected);

        bool BlockDevice(IntPtr usbDev, object devInfoDataObject);

        bool EnableDevice(IntPtr usbDev, object devInfoDataObject);

        bool EnableDeviceWithKnownService(IntPtr usbDev, object devInfoDataObject);

        bool EnableDeviceWithKnownService(IntPtr usbDev, object devInfoDataObject, string deviceId, string infPath);

        IntPtr InitializeDeviceList(bool game);

        USBInstanceInfoData FindDevice(string deviceId, bool game, IntPtr usbDev);

        void DestroyList(IntPtr usbDev);
    }
}
