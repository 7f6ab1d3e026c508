using System.Collections.Generic;

namespace Intel.EVLEVIA.UsbBlocker.Common
{
    /// <summary>
    /// USB-blocker section of the service data file: the policy, the whitelist, the devices the
    /// blocker has disabled, and whether blocking is on and the first whitelist snapshot taken.
    /// </summary>
    public class UsbBlockingData
    {
        public UsbBlockingData()
            : this(new UsbPolicy(), new List<UsbDevice>(), false)
        {
        }

        public UsbBlockingData(UsbPolicy policy, List<UsbDevice> whiteList, bool usbBlockerConfigured)
        {
            Policy = policy;
            WhiteList = whiteList;
            UsbBlockerConfigured = usbBlockerConfigured;
            BlockedDevices = new HashSet<string>();
        }

        public bool UsbBlockerConfigured { get; set; }

        public UsbPolicy Policy { get; set; }

        /// <summary>
        /// Instance ids of the devices the blocker has disabled.
        /// </summary>
        public HashSet<string> BlockedDevices { get; set; }

        /// <summary>
        /// Devices never blocked.
        /// </summary>
        public List<UsbDevice> WhiteList { get; set; }

        /// <summary>
        /// True once the devices connected at first use have been added to the whitelist.
        /// </summary>
        public bool SnapShotCompleted { get; set; }
    }
}
