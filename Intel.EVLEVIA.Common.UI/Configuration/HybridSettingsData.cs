using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// The OEM's welcome pane and hybrid bottom application (HybridSettingsData.xml): the welcome
    /// text and image, and the image, tooltip and program of the bottom application.
    /// </summary>
    [XmlRoot("HybridSettingsData")]
    public sealed class HybridSettingsData : XmlFile<HybridSettingsData>
    {
        public static string Filename
        {
            get { return GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.HybridSettingsDataString); }
        }

        public string WelcomeWindowText { get; set; }

        public string WelcomeWindowImageFile { get; set; }

        public string HybridImageOriginalString { get; set; }

        public string HybridImageTooltip { get; set; }

        public string HybridLaunchCommand { get; set; }

        public string HybridLaunchCommandArguments { get; set; }

        [XmlIgnore]
        public BitmapImage WelcomeWindowImage
        {
            get { return UiSettingsData.ToImage(WelcomeWindowImageFile); }
        }

        /// <summary>
        /// Reads the file; what it leaves empty takes the given welcome text and launch command.
        /// </summary>
        public static HybridSettingsData Load(string defaultWelcomeText, string defaultLaunchCommand)
        {
            var data = Load(Filename);
            if (StringUtils.IsTrimmedStringNullOrEmpty(data.WelcomeWindowText))
                data.WelcomeWindowText = defaultWelcomeText;
            if (StringUtils.IsTrimmedStringNullOrEmpty(data.HybridLaunchCommand))
                data.HybridLaunchCommand = defaultLaunchCommand;
            return data;
        }
    }
}
