using System;

namespace Intel.EVLEVIA.UsbBlocker.Common
{
    /// <summary>
    /// A USB device as the blocker sees it (whitelist entry, connected device). Two devices are
    /// equal when their instance ids match, ignoring case.
    /// </summary>
    public class UsbDevice : IEquatable<UsbDevice>
    {
        /// <summary>
        /// Device class. The values are the USB-IF base-class codes, so a raw class code casts to
        /// it. The Device* names are other names the service uses for the same classes; DeviceGame
        /// (a game controller found on the HID bus) has no class code of its own.
        /// </summary>
        public enum DeviceClassId
        {
            Unknown = 0x00,
            Audio = 0x01,
            Communications = 0x02,
            Hid = 0x03,
            Physical = 0x05,
            Image = 0x06,
            Printer = 0x07,
            Mass = 0x08,
            Hub = 0x09,
            CdcData = 0x0A,
            SmartCard = 0x0B,
            SecurityToken = 0x0D,
            Video = 0x0E,
            PersonalHealthcare = 0x0F,
            AudioVideo = 0x10,
            Billboard = 0x11,
            TypeCBridge = 0x12,
            Diagnostic = 0xDC,
            WirelessController = 0xE0,
            Miscellaneous = 0xEF,
            ApplicationSpecific = 0xFE,
            VendorSpecific = 0xFF,
            DeviceGame = 0x100,
            DeviceAudio = Audio,
            DeviceStorage = Mass,
            DeviceHub = Hub,
            DeviceVideo = Video
        }

        public UsbDevice()
        {
        }

        /// <summary>
        /// Windows device instance id (e.g. USB\VID_xxxx&amp;PID_xxxx\serial).
        /// </summary>
        public string DeviceInstanceId { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// Class the device was recognised as.
        /// </summary>
        public DeviceClassId DeterminedId { get; set; }

        public bool Equals(UsbDevice other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return string.Equals(DeviceInstanceId, other.DeviceInstanceId, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UsbDevice);
        }

        public override int GetHashCode()
        {
            return DeviceInstanceId == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(DeviceInstanceId);
        }
    }
}
