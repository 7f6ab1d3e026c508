using System.Reflection;
using System.Xml.Serialization;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// What the update service is told of the installed product: its version and name. Saved
    /// before each check for an update.
    /// </summary>
    [XmlRoot("TangoCreek")]
    public sealed class TangoCreekXmlFile : XmlFile<TangoCreekXmlFile>
    {
        public static readonly string Filename = GlobalApplicationInfo.ApplicationDataPath + "TangoCreek.xml";
        private static TangoCreekXmlFile _instance;

        public static TangoCreekXmlFile Instance
        {
            get
            {
                if (_instance == null)
                {
                    var instance = Load(Filename);
                    instance.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    instance.Subject = LocalizedMessages.GetUnlocalizedMessage(MessagesId.ProductName);
                    _instance = instance;
                }
                return _instance;
            }
        }

        public string Version { get; set; }
        public string Subject { get; set; }
    }

    /// <summary>
    /// The administrator's choice to turn off the automatic check for updates.
    /// </summary>
    [XmlRoot("AutoUpdateData")]
    public sealed class AutoUpdateData : XmlFile<AutoUpdateData>
    {
        public static readonly string Filename = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.AutoUpdateDataXmlFile);

        public bool DisableAutoUpdate { get; set; }

        public static AutoUpdateData Load()
        {
            return Load(Filename);
        }
    }
}
