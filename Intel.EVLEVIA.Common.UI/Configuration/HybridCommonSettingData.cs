using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// The OEM's settings for a hybrid companion program (HybridCommonSettingData.xml): the
    /// background colour, whether the carousel is hidden, the companion's taskbar deskband and how
    /// often it is checked, and which applications still show pop-ups while it is shown.
    /// </summary>
    [XmlRoot("HybridCommonSettingData")]
    public sealed class HybridCommonSettingData : XmlFile<HybridCommonSettingData>
    {
        public HybridCommonSettingData()
        {
            HybridFiltering = new HybridFiltering();
        }

        public static string Filename
        {
            get { return GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.HybridCommonSettingDataString); }
        }

        public static bool FileExists
        {
            get { return File.Exists(Filename); }
        }

        /// <summary>
        /// 0 is the black and red theme.
        /// </summary>
        public int? BackgroundColor { get; set; }

        [XmlIgnore]
        public bool BackgroundColorExists
        {
            get { return BackgroundColor.HasValue; }
        }

        public bool HideCarousel { get; set; }

        public HybridSoftware HybridSoftware { get; set; }

        public HybridFiltering HybridFiltering { get; set; }

        public static HybridCommonSettingData Load()
        {
            return Load(Filename);
        }
    }

    /// <summary>
    /// The companion's deskband class id and the check interval in seconds.
    /// </summary>
    public sealed class HybridSoftware
    {
        public Guid ComClassId { get; set; }

        public int Timeout { get; set; }
    }

    public sealed class HybridFiltering
    {
        public HybridFiltering()
        {
            HybridApplicationFilterings = new List<HybridApplicationFiltering>();
        }

        [XmlElement("HybridApplicationFiltering")]
        public List<HybridApplicationFiltering> HybridApplicationFilterings { get; set; }
    }

    /// <summary>
    /// Whether an application's pop-ups are still shown while the deskband is shown.
    /// </summary>
    public sealed class HybridApplicationFiltering
    {
        public Guid ApplicationId { get; set; }

        public bool ShowPopup { get; set; }
    }
}
