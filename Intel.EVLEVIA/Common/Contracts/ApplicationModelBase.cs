using System;
using System.ComponentModel;

namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// The model of one application of the main window: a built-in applet's exported model, or a
    /// third-party application read from the service. Each change is notified.
    /// </summary>
    public class ApplicationModelBase : IApplicationModel
    {
        private string _applicationName;
        private string _shortDescription;
        private string _commandLineIdentifier;
        private string _description;
        private string _launchCommand;
        private string _launchCommandArguments;
        private string _descriptionLinkText;
        private Uri _descriptionLinkUri;
        private ApplicationStatus _status;
        private object _largeImage;
        private object _descriptionImage;
        private Guid _guid;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; NotifyPropertyChanged("ApplicationName"); }
        }

        public string ShortDescription
        {
            get { return _shortDescription; }
            set { _shortDescription = value; NotifyPropertyChanged("ShortDescription"); }
        }

        public string CommandLineIdentifier
        {
            get { return _commandLineIdentifier; }
            set { _commandLineIdentifier = value; NotifyPropertyChanged("CommandLineIdentifier"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; NotifyPropertyChanged("Description"); }
        }

        /// <summary>
        /// The program a third-party tile starts, and its arguments.
        /// </summary>
        public string LaunchCommand
        {
            get { return _launchCommand; }
            set { _launchCommand = value; NotifyPropertyChanged("LaunchCommand"); }
        }

        public string LaunchCommandArguments
        {
            get { return _launchCommandArguments; }
            set { _launchCommandArguments = value; NotifyPropertyChanged("LaunchCommandArguments"); }
        }

        public string DescriptionLinkText
        {
            get { return _descriptionLinkText; }
            set { _descriptionLinkText = value; NotifyPropertyChanged("DescriptionLinkText"); }
        }

        public Uri DescriptionLinkUri
        {
            get { return _descriptionLinkUri; }
            set { _descriptionLinkUri = value; NotifyPropertyChanged("DescriptionLinkUri"); }
        }

        public ApplicationStatus Status
        {
            get { return _status; }
            set { _status = value; NotifyPropertyChanged("Status"); }
        }

        /// <summary>
        /// The tile image (a BitmapImage set by the UI); typed object so that the service can load
        /// this assembly without WPF.
        /// </summary>
        public object LargeImage
        {
            get { return _largeImage; }
            set { _largeImage = value; NotifyPropertyChanged("LargeImage"); }
        }

        /// <summary>
        /// The image of the summary pane (a BitmapImage set by the UI).
        /// </summary>
        public object DescriptionImage
        {
            get { return _descriptionImage; }
            set { _descriptionImage = value; NotifyPropertyChanged("DescriptionImage"); }
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; NotifyPropertyChanged("Guid"); }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
