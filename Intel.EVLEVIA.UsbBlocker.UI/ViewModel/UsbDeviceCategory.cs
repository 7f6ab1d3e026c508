using System.Windows.Media.Imaging;

namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    /// <summary>
    /// Class which represent USB device category.
    /// </summary>
    internal class UsbDeviceCategory
    {
        /// <summary>
        /// Device category name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Device category description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Device category icon.
        /// </summary>
        public BitmapImage Icon { get; set; }

        /// <summary>
        /// Is device category blocked.
        /// </summary>
        public bool IsDeviceCategoryBlocked { get; set; }
    }
}
