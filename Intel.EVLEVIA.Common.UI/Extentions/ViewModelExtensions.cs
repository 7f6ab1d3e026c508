using System;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Intel.EVLEVIA.Common.UI.Extentions
{
    /// <summary>
    /// Helpers for view models.
    /// </summary>
    public static class ViewModelExtensions
    {
        /// <summary>
        /// Loads an image built into an assembly, by its path in that assembly
        /// (e.g. "/View/Images/icon.png").
        /// </summary>
        public static BitmapImage SetBitmap(this Assembly assembly, string path)
        {
            var uri = new Uri(string.Format("pack://application:,,,/{0};component{1}", assembly.GetName().Name, path), UriKind.Absolute);
            return new BitmapImage(uri);
        }
    }
}
