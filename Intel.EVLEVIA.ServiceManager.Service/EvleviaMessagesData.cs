/*
 * Holds the list of kept messages as an XML-serialisable file object that is stored apart from the
 * main configuration. Load reads it through the base class's LoadOrClear with signature checking
 * turned on.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    /// <summary>
    /// The kept messages, in their own signed file beside the configuration file.
    /// </summary>
    [XmlRoot("EvleviaMessagesData")]
    public sealed class EvleviaMessagesData : XmlFile<EvleviaMessagesData>
    {
        /// <summary>
        /// The path is built once, when the type is first used, from the application data path and
        /// a non-localised message string.
        /// </summary>
        public static readonly string Filename = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.SynoLorMessagesData);

        public EvleviaMessagesData()
        {
            // The list is created here so that both a new instance and a deserialised one start
            // with an empty list rather than null.
            EvleviaMessages = new List<EvleviaMessage>();
        }

        public List<EvleviaMessage> EvleviaMessages { get; set; }

        public static EvleviaMessagesData Load(ILogger logger)
        {
            // XmlFileSecurity.CheckSignature is passed, so signature checking is part of every
            // load.
            return LoadOrClear(Filename, XmlFileSecurity.CheckSignature, logger);
        }
    }
}
