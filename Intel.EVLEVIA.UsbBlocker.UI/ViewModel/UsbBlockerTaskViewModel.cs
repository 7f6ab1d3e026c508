using System.Windows.Media;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    /// <summary>
    /// View model of Usb device category.
    /// </summary>
    internal class UsbBlockerTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor for a new instance of <see cref="UsbBlockerTaskViewModel"/>.
        /// </summary>
        /// <param name="deviceCategory">Usb device category.</param>
        public UsbBlockerTaskViewModel(UsbDeviceCategory deviceCategory)
        {
            // The category is stored as given; null is not checked here, so every getter below
            // would throw on a null category.
            DeviceCategory = deviceCategory;
        }

        /// <summary>
        /// Device category image.
        /// </summary>
        public ImageSource DeviceCategoryImage
        {
            get
            {
                return DeviceCategory.Icon;
            }
        }

        /// <summary>
        /// Usb device category.
        /// </summary>
        public string UsbDeviceCategory
        {
            get
            {
                return DeviceCategory.Name;
            }
        }

        /// <summary>
        /// Allowed or blocked Usb device.
        /// </summary>
        public string Allowed
        {
            get
            {
                // A blocked category shows NO and any other shows YES, so the label reads as
                // "allowed", the inverse of the flag.
                return DeviceCategory.IsDeviceCategoryBlocked ? Resources.NO : Resources.YES;
            }
        }

        /// <summary>
        /// Red means blocked and green means allowed, matching the text of Allowed.
        /// </summary>
        public SolidColorBrush AllowedColor
        {
            get
            {
                // A new brush is built on every read, so bindings never share one brush instance.
                return DeviceCategory.IsDeviceCategoryBlocked ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Green);
            }
        }

        /// <summary>
        /// Device category.
        /// </summary>
        public UsbDeviceCategory DeviceCategory { get; set; }
    }
}
