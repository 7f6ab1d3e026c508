namespace Intel.EVLEVIA.ServiceManager.Common.constants
{
    /// <summary>
    /// USB constants shared by the USB blocker.
    /// </summary>
    public static class UsbEnums
    {
        /// <summary>
        /// USB device base classes. The values are the USB-IF base-class codes, so a raw class
        /// code (the hex digits after "Class_" in a compatible id) casts to it.
        /// </summary>
        public enum USB_DCLASS_ID
        {
            InterfaceDefined = 0x00,
            Audio = 0x01,
            Communications = 0x02,
            Hid = 0x03,
            Physical = 0x05,
            Image = 0x06,
            Printer = 0x07,
            MassStorage = 0x08,
            Hub = 0x09,
            CdcData = 0x0A,
            SmartCard = 0x0B,
            ContentSecurity = 0x0D,
            Video = 0x0E,
            PersonalHealthcare = 0x0F,
            AudioVideo = 0x10,
            Billboard = 0x11,
            TypeCBridge = 0x12,
            Diagnostic = 0xDC,
            WirelessController = 0xE0,
            Miscellaneous = 0xEF,
            ApplicationSpecific = 0xFE,
            VendorSpecific = 0xFF
        }
    }
}
