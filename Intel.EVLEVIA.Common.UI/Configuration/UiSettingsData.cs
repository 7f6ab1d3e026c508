using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// The OEM's settings of the front ends (UiSettingsData.xml, written by the OEM wizard): the
    /// licence text, the tray icons, the logos and desktop icon, the background and the contact
    /// details. A missing file gives the defaults; Load reports a file that exists but can't be
    /// read. Loading also hands the branding to GlobalApplicationInfo.
    /// </summary>
    [XmlRoot("UiSettingsData")]
    public sealed class UiSettingsData : XmlFile<UiSettingsData>
    {
        private static UiSettingsData _instance;

        public static string Filename
        {
            get { return GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.UiSettingsDataXmlFile); }
        }

        public string LicenseAgreement { get; set; }

        public BackgroundColorTheme BackgroundColor { get; set; }

        public ContactDetails ContactDetails { get; set; }

        /// <summary>
        /// Image files (paths) of the tray icons (.ico), the logos and the desktop icon.
        /// </summary>
        public string TrayIconSuccessFile { get; set; }

        public string TrayIconWarningFile { get; set; }

        public string TrayIconErrorFile { get; set; }

        public string CustomLogoLeftFile { get; set; }

        public string CustomLogoRightFile { get; set; }

        public string DesktopIconFile { get; set; }

        [XmlIgnore]
        public BitmapImage TrayIconSuccess
        {
            get { return ToImage(TrayIconSuccessFile); }
        }

        [XmlIgnore]
        public BitmapImage TrayIconWarning
        {
            get { return ToImage(TrayIconWarningFile); }
        }

        [XmlIgnore]
        public BitmapImage TrayIconError
        {
            get { return ToImage(TrayIconErrorFile); }
        }

        /// <summary>
        /// The settings, read once; corrupted is true when the file exists but can't be used (the
        /// defaults are returned then).
        /// </summary>
        public static UiSettingsData Load(out bool corrupted)
        {
            if (_instance == null)
            {
                _instance = Load(Filename);
                SetBranding(_instance);
            }
            corrupted = _instance.FileLoadStatus != ConfigurationFileLoadStatus.Success &&
                        _instance.FileLoadStatus != ConfigurationFileLoadStatus.NoFile;
            return _instance;
        }

        /// <summary>
        /// Reads the file again (after a culture change or a new OEM setting).
        /// </summary>
        public static void Reload()
        {
            _instance = null;
            bool corrupted;
            Load(out corrupted);
        }

        private static void SetBranding(UiSettingsData data)
        {
            GlobalApplicationInfo.CustomLogoLeft = ToImage(data.CustomLogoLeftFile);
            GlobalApplicationInfo.CustomLogoRight = ToImage(data.CustomLogoRightFile);
            GlobalApplicationInfo.DesktopIconOriginalString = string.IsNullOrEmpty(data.DesktopIconFile) ? null : data.DesktopIconFile;
            GlobalApplicationInfo.BackgroundColor = data.BackgroundColor;
        }

        /// <summary>
        /// The image of an image file; null when the path is empty or the file is missing.
        /// </summary>
        internal static BitmapImage ToImage(string file)
        {
            if (StringUtils.IsTrimmedStringNullOrEmpty(file) || !File.Exists(file))
                return null;
            return new BitmapImage(new Uri(Path.GetFullPath(file), UriKind.Absolute));
        }
    }
}
