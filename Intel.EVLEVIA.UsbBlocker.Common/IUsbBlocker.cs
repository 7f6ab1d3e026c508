using System.Collections.Generic;

namespace Intel.EVLEVIA.UsbBlocker.Common
{
    /// <summary>
    /// The USB blocker: which device classes are blocked (the policy), which devices never are
    /// (the whitelist), and the devices it sees and blocks.
    /// </summary>
    public interface IUsbBlocker
    {
        UsbPolicy Policy { get; }

        /// <summary>
        /// Instance ids of the devices the blocker has disabled.
        /// </summary>
        HashSet<string> BlockedDevices { get; set; }

        List<UsbDevice> WhiteList { get; }

        bool IsSearchForDriversUpdatesEnabled { get; }

        void SetPolicy(UsbPolicy newPolicy);

        void SetWhiteList(List<UsbDevice> whiteList);

        List<UsbDevice> GetWhiteList();

        List<UsbDevice> GetConnectedDevices();

        /// <summary>
        /// True when a connected device would be blocked by the given settings but is not by the
        /// current ones.
        /// </summary>
        bool CheckUsbDeviceInstalled(UsbPolicy newPolicy, List<UsbDevice> whiteList);

        void EnumDevices();

        void ScanUsbDevices(bool enable);

        void DisableUsbDevices();

        void RemoveDevice();

        void DeviceArrival(string deviceId, string status);

        void DeviceChanged(string deviceId, string newStatus, string oldStatus);

        void DisableSearchForDriversUpdates();

        void StartUsbBlocker();

        void StopUsbBlocker();
    }
}
