using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// The tiles of the main window as the OEM wizard set them: every application
    /// (UiApplicationsData.xml) and the order they are shown in (UiApplicationsOrderData.xml).
    /// An application whose Guid is a built-in applet's stands for that applet; any other is a
    /// custom application the main window starts with LaunchCommand.
    /// </summary>
    [XmlRoot("UiApplicationsData")]
    public sealed class UiAllApplicationsData : XmlFile<UiAllApplicationsData>
    {
        public static readonly string Filename = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.UiApplicationsData);
        public static readonly string OrderFilename = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.UiApplicationsOrderData);

        private UiApplicationsOrderData _order = new UiApplicationsOrderData();

        public UiAllApplicationsData()
        {
            AllApplications = new List<ApplicationModelBase>();
        }

        /// <summary>
        /// The applications. LargeImage and DescriptionImage hold the image file paths as stored.
        /// </summary>
        [XmlIgnore]
        public List<ApplicationModelBase> AllApplications { get; set; }

        /// <summary>
        /// The order of the tiles, first shown first.
        /// </summary>
        [XmlIgnore]
        public List<ApplicationPriority> ApplicationsPriority
        {
            get { return _order.ApplicationsPriority; }
            set { _order.ApplicationsPriority = value; }
        }

        /// <summary>
        /// The form AllApplications takes in the file.
        /// </summary>
        [XmlElement("Application")]
        public UiApplication[] Applications
        {
            get { return AllApplications.Where(app => app != null).Select(UiApplication.From).ToArray(); }
            set { AllApplications = (value ?? new UiApplication[0]).Select(app => app.ToModel()).ToList(); }
        }

        /// <summary>
        /// Reads both files; a missing or unusable file gives an empty list.
        /// </summary>
        public static UiAllApplicationsData LoadOrder()
        {
            var data = Load(Filename);
            data._order = UiApplicationsOrderData.Load(OrderFilename);
            return data;
        }

        /// <summary>
        /// Writes both files.
        /// </summary>
        public void SaveOrder()
        {
            Save();
            _order.Save();
        }
    }

    /// <summary>
    /// The saved tile order (UiApplicationsOrderData.xml).
    /// </summary>
    [XmlRoot("UiApplicationsOrderData")]
    public sealed class UiApplicationsOrderData : XmlFile<UiApplicationsOrderData>
    {
        public UiApplicationsOrderData()
        {
            ApplicationsPriority = new List<ApplicationPriority>();
        }

        [XmlElement("ApplicationPriority")]
        public List<ApplicationPriority> ApplicationsPriority { get; set; }
    }

    /// <summary>
    /// One place in the tile order.
    /// </summary>
    public sealed class ApplicationPriority
    {
        public Guid ApplicationGUID { get; set; }
    }

    /// <summary>
    /// One application as kept in UiApplicationsData.xml.
    /// </summary>
    public sealed class UiApplication
    {
        public Guid Guid { get; set; }
        public string ApplicationName { get; set; }
        public string Description { get; set; }
        public string LaunchCommand { get; set; }
        public string LaunchCommandArguments { get; set; }
        public string LargeImage { get; set; }
        public string DescriptionImage { get; set; }
        public string DescriptionLinkText { get; set; }
        public string DescriptionLinkUri { get; set; }

        internal static UiApplication From(ApplicationModelBase app)
        {
            return new UiApplication
            {
                Guid = app.Guid,
                ApplicationName = app.ApplicationName,
                Description = app.Description,
                LaunchCommand = app.LaunchCommand,
                LaunchCommandArguments = app.LaunchCommandArguments,
                LargeImage = app.LargeImage == null ? null : app.LargeImage.ToString(),
                DescriptionImage = app.DescriptionImage == null ? null : app.DescriptionImage.ToString(),
                DescriptionLinkText = app.DescriptionLinkText,
                DescriptionLinkUri = app.DescriptionLinkUri == null ? null : app.DescriptionLinkUri.OriginalString
            };
        }

        internal ApplicationModelBase ToModel()
        {
            return new ApplicationModelBase
            {
                Guid = Guid,
                ApplicationName = ApplicationName,
                Description = Description,
                LaunchCommand = LaunchCommand,
                LaunchCommandArguments = LaunchCommandArguments,
                LargeImage = string.IsNullOrEmpty(LargeImage) ? null : LargeImage,
                DescriptionImage = string.IsNullOrEmpty(DescriptionImage) ? null : DescriptionImage,
                DescriptionLinkText = DescriptionLinkText,
                DescriptionLinkUri = string.IsNullOrEmpty(DescriptionLinkUri) ? null : new Uri(DescriptionLinkUri, UriKind.RelativeOrAbsolute)
            };
        }
    }
}
