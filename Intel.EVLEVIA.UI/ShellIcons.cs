using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// The shell's stock icons as WPF images (the UAC shield of the settings' save button).
    /// </summary>
    internal static class ShellIcons
    {
        public static BitmapSource CreateSystemIcon(WindowsUtils.SHSTOCKICONID id, WindowsUtils.SHGSI flags)
        {
            // SIID_SHIELD is the only stock icon the application asks for.
            var size = (flags & WindowsUtils.SHGSI.SHGSI_SMALLICON) != 0 ? 16 : 32;
            using (var icon = new Icon(SystemIcons.Shield, size, size))
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
            }
        }
    }
}
