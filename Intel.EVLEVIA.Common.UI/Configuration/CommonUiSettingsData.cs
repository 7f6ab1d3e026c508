using System.IO;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// The OEM's choices for the main application (CommonUiSettingsData.xml): whether the
    /// "not configured" prompt is shown at start.
    /// </summary>
    [XmlRoot("CommonUiSettingsData")]
    public sealed class CommonUiSettingsData : XmlFile<CommonUiSettingsData>
    {
        public static string Filename
        {
            get { return GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.CommonUiSettingsDataXmlFile); }
        }

        public static bool FileExists
        {
            get { return File.Exists(Filename); }
        }

        public bool ShowUnconfigurePopup { get; set; }

        /// <summary>
        /// useDefault is true when the file is missing or can't be used.
        /// </summary>
        public static CommonUiSettingsData Load(out bool useDefault)
        {
            var data = Load(Filename);
            useDefault = data.FileLoadStatus != ConfigurationFileLoadStatus.Success;
            return data;
        }
    }
}
