/*
 * Checks UsbInfoObject.BlockThisDevice against three things: which classes a policy enables,
 * whether the device's instance id is on the whitelist, and how each device is classified. Every
 * device here is built as not yet blocked, and each assertion asks the question again with a new
 * policy or whitelist.
 */
using System.Collections.Generic;
using Intel.EVLEVIA.ServiceManager.Common.constants;
using Intel.EVLEVIA.UsbBlocker.Common;
using Intel.EVLEVIA.UsbBlocker.Service;
using Xunit;

namespace Intel.EVLEVIA.UsbBlocker.Tests
{
    /// <summary>
    /// UsbInfoObject.BlockThisDevice: policy x whitelist x device class.
    /// </summary>
    public class BlockThisDeviceTests
    {
        [Fact]
        public void ThePolicyBlocksItsClassesButNotWhitelistedOrGameDevices()
        {
            var stick = new UsbInfoObject(@"USB\VID_0781&PID_5567\1", "Cruzer", UsbEnums.USB_DCLASS_ID.MassStorage, "USB\0\0", "\0\0", false);
            // Its class id is InterfaceDefined, not MassStorage, yet the storage policy still
            // blocks it, so the disk-drive and storage-driver lists must also count towards mass
            // storage.
            var reader = new UsbInfoObject(@"USB\VID_05E3&PID_0723\2", "Reader", UsbEnums.USB_DCLASS_ID.InterfaceDefined, "DiskDrive\0", "USBSTOR\0\0\0", false);
            var camera = new UsbInfoObject(@"USB\VID_046D&PID_0825\3", "Webcam", UsbEnums.USB_DCLASS_ID.Video, "Image\0", "usbvideo\0", false);
            // The final true argument is what sets this device apart; it is expected to stay
            // unblocked even under a policy that enables every class.
            var pad = new UsbInfoObject(@"HID\VID_045E&PID_028E\4", "Game controller", UsbEnums.USB_DCLASS_ID.ApplicationSpecific, "HIDClass\0", "HidUsb\0", true);
            var storage = new UsbPolicy { MassStorage = true };
            var all = new UsbPolicy { MassStorage = true, Audio = true, Video = true };
            var none = new List<UsbDevice>();

            Assert.True(stick.BlockThisDevice(storage, none));
            Assert.True(reader.BlockThisDevice(storage, none));
            Assert.False(camera.BlockThisDevice(storage, none));
            Assert.True(camera.BlockThisDevice(all, none));
            Assert.False(pad.BlockThisDevice(all, none));
            // A default UsbPolicy enables no class, so nothing is blocked.
            Assert.False(stick.BlockThisDevice(new UsbPolicy(), none));
            // The whitelist id is the stick's own id in lower case, so the whitelist comparison is
            // expected to ignore case.
            Assert.False(stick.BlockThisDevice(all, new List<UsbDevice> { new UsbDevice { DeviceInstanceId = @"usb\vid_0781&pid_5567\1" } }));
        }
    }
}
