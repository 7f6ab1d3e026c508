/*
 * Keeps the service's saved settings as one XML document, with one section object per feature,
 * read and written through the XmlFile base class. Load reads the file at Filename through
 * LoadOrClear with a signature check. The constructor calls Clear, so a new instance starts with
 * every section set to a default. Each section property is also exported through MEF, while the
 * IServiceData contract exposes only Save, Clear and the load status.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.EnergySaver.Common;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.SoftwareMonitor.Common;
using Intel.EVLEVIA.UsbBlocker.Common;
using Intel.EVLEVIA.Utils;
 
namespace Intel.EVLEVIA.ConfigurationData
{
    [Export(typeof(IServiceData))]
    [XmlRoot("ServiceData")]
    public sealed class ServiceData : XmlFile<ServiceData>, IServiceData
    {
        /// <summary>
        /// Built once when the type initializes by joining the data path and a file name from the
        /// message lookup; the concatenation adds no separator between them.
        /// </summary>
        public static readonly string Filename = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceDataFileName);
 
        [Export]
        [XmlElement("UsbBlockingData")]
        public UsbBlockingData UsbBlockingData { get; set; }
 
        [Export]
        [XmlElement("EnrollmentData")]
        public EnrollmentData EnrollmentData { get; set; }
 
        [Export]
        [XmlElement("WindowsPowerManagementData")]
        public WindowsPowerManagementData WindowsPowerManagementData { get; set; }
 
        [Export]
        [XmlElement("MessagesConfigurationData")]
        public MessagesConfigurationData MessagesConfigurationData { get; set; }
 
        [Export]
        [XmlElement("SoftwareMonitorData")]
        public SoftwareMonitorData SoftwareMonitorData { get; set; }
 
        [Export]
        [XmlElement("HealthCenterData")]
        public HealthCenterData HealthCenterData { get; set; }
 
        [Export]
        [XmlElement("BackupRecoverData")]
        public BackupRecoverData BackupRecoverData { get; set; }
 
        /// <summary>
        /// The element name, not the property name, is what the XML file contains, so changing
        /// "SmptData" would stop existing files from filling this section.
        /// </summary>
        [Export]
        [XmlElement("SmptData")]
        public SmtpData SmtpData { get; set; }
 
        [Export]
        [XmlElement("MailConfigData")]
        public MailConfigData MailConfigData { get; set; }
 
        [Export]
        [XmlElement("UpdateData")]
        public UpdateData UpdateData { get; set; }
 
        [Export]
        [XmlElement("EnergySaver")]
        public EnergySaverData EnergySaverData { get; set; }
 
        [Export]
        [XmlElement("IsvHealthCenterData")]
        public IsvHealthCenterData IsvHealthCenterData { get; set; }
 
        [Export]
        [XmlElement("IsvSwMonitorData")]
        public IsvSwMonitorData IsvSwMonitorData { get; set; }
 
        [Export]
        [XmlElement("Carousel")]
        public IsvCarouselData IsvCarouselData { get; set; }
 
        /// <summary>
        /// Pairs the fixed Filename with the CheckSignature option and returns the result of
        /// LoadOrClear unchanged.
        /// </summary>
        public static ServiceData Load(ILogger logger)
        {
            return LoadOrClear(Filename, XmlFileSecurity.CheckSignature, logger);
        }
 
        /// <summary>
        /// XmlSerializer builds instances through this parameterless constructor before it applies
        /// elements, so any section missing from the XML keeps the default that Clear set.
        /// </summary>
        public ServiceData()
        {
            Clear();
        }
 
        public void Clear()
        {
            SoftwareMonitorData = new SoftwareMonitorData();
            // USB blocking starts with a new policy, an empty device list and false for its flag.
            UsbBlockingData = new UsbBlockingData(new UsbPolicy(), new List<UsbDevice>(), false);
            EnrollmentData = new EnrollmentData();
            MessagesConfigurationData = new MessagesConfigurationData();
            HealthCenterData = new HealthCenterData();
            SmtpData = new SmtpData();
            MailConfigData = new MailConfigData();
            BackupRecoverData = new BackupRecoverData();
            UpdateData = new UpdateData();
            EnergySaverData = new EnergySaverData();
            WindowsPowerManagementData = new WindowsPowerManagementData();
            IsvHealthCenterData = new IsvHealthCenterData();
            IsvSwMonitorData = new IsvSwMonitorData();
            IsvCarouselData = new IsvCarouselData();
        }
 
        #region IServiceData Members
 
        /// <summary>
        /// These explicit members forward to the base class's Save and FileLoadStatus, so a caller
        /// holding only IServiceData reaches the same file state.
        /// </summary>
        void IServiceData.Save()
        {
            Save();
        }
 
        ConfigurationFileLoadStatus IServiceData.FileLoadStatus
        {
            get { return FileLoadStatus; }
            set { FileLoadStatus = value; }
        }
 
        #endregion
    }
 
    public interface IServiceData
    {
        void Save();
        void Clear();
        ConfigurationFileLoadStatus FileLoadStatus { get; set; }
    }
}
