using System.Drawing;
using System.Reflection;

namespace Intel.EVLEVIA.UI.Properties
{
    /// <summary>
    /// The application's own images: the default tray icons (success, warning, error), plain
    /// coloured squares that an OEM replaces through its settings (UiSettingsData).
    /// </summary>
    internal static class Resources
    {
        internal static Icon SynoLorGreenIcon
        {
            get { return Load("SynoLorGreenIcon.ico"); }
        }

        internal static Icon TrayIcon_yellow
        {
            get { return Load("TrayIcon_yellow.ico"); }
        }

        internal static Icon TrayIcon_red
        {
            get { return Load("TrayIcon_red.ico"); }
        }

        private static Icon Load(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Intel.EVLEVIA.UI.Properties." + name))
            {
                return new Icon(stream);
            }
        }
    }
}
