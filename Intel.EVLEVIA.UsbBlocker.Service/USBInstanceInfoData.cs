using System;

namespace Intel.EVLEVIA.UsbBlocker.Service
{
    /// <summary>
    /// A device of a SetupAPI device list: the list handle, the device's SP_DEVINFO_DATA (boxed)
    /// and what the blocker knows of it.
    /// </summary>
    public class USBInstanceInfoData
    {
        /// <summary>
        /// The device's SP_DEVINFO_DATA, boxed.
        /// </summary>
        public object DevInfoData { get; set; }

        /// <summary>
        /// The device list that holds the device.
        /// </summary>
        public IntPtr Devs { get; set; }

        /// <summary>
        /// The device; null for a device of the HID bus that is not a game device.
        /// </summary>
        public UsbInfoObject usbInfoObject { get; set; }

        /// <summary>
        /// The device's configuration-manager problem number (28: no driver installed).
        /// </summary>
        public uint Status { get; set; }

        public bool Connected { get; set; }
    }
}
