/*
 * Maps between the service's UsbPolicy and a list of three editable categories, in both
 * directions. The constructor copies each policy flag into a category, and the static ToPolicy
 * reads the categories back by matching their localized Name, so both directions must use the same
 * resource strings.
 */
using System.Collections.Generic;
using System.Linq;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    /// <summary>
    /// The device categories of the service's policy (EVLEVIA_UsbBlocker): storage, audio and
    /// video devices, each blocked or allowed.
    /// </summary>
    internal class UsbBlockerConfiguration
    {
        public UsbBlockerConfiguration(IUsbBlocker service)
        {
            // The policy is read from the service once; its flags are copied as bools, so later
            // changes on the service do not reach this instance.
            var policy = service.Policy;
            UsbDeviceCategories = new List<UsbDeviceCategory>
            {
                new UsbDeviceCategory { Name = Resources.StorageDevice, Description = Resources.UsbBlocker_StorageDescription, IsDeviceCategoryBlocked = policy.MassStorage },
                new UsbDeviceCategory { Name = Resources.UsbBlocker_AudioDevices, Description = Resources.UsbBlocker_AudioDescription, IsDeviceCategoryBlocked = policy.Audio },
                new UsbDeviceCategory { Name = Resources.UsbBlocker_VideoDevices, Description = Resources.UsbBlocker_VideoDescription, IsDeviceCategoryBlocked = policy.Video }
            };
        }

        public IEnumerable<UsbDeviceCategory> UsbDeviceCategories { get; private set; }

        /// <summary>
        /// The policy the categories give: a class is blocked when its category is.
        /// </summary>
        public static UsbPolicy ToPolicy(IEnumerable<UsbDeviceCategory> categories)
        {
            // Example: storage blocked, audio allowed, video blocked gives blocked =
            // [StorageDevice, UsbBlocker_VideoDevices], so MassStorage and Video are true and
            // Audio is false. A category missing from the input, or an empty input, leaves its
            // flag false (allowed); a name matching none of the three is ignored.
            var blocked = categories.Where(category => category.IsDeviceCategoryBlocked).Select(category => category.Name).ToList();
            return new UsbPolicy
            {
                MassStorage = blocked.Contains(Resources.StorageDevice),
                Audio = blocked.Contains(Resources.UsbBlocker_AudioDevices),
                Video = blocked.Contains(Resources.UsbBlocker_VideoDevices)
            };
        }
    }
}
