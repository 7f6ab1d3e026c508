namespace Intel.EVLEVIA.PCHealthCenter.UI.ViewModel
{
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Controls;
    using Intel.EVLEVIA.PCHealthCenter.Common;
    using Intel.EVLEVIA.ServiceManager.Common;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Visual presentation of the tasks information
    /// </summary>
    internal class HealthCenterTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// _initialConfigurationState as a TaskStatus, holds the status the task had when it was loaded.
        /// </summary>
        private readonly TaskStatus _initialConfigurationState;

        /// <summary>
        /// Gets as a SolidColorBrush the solid colors connected to the Status
        /// </summary>
        private SolidColorBrush _statusColor;

        /// <summary>
        /// Gets as a BitmapImage the images of the the Status
        /// </summary>
        private BitmapImage _statusIcon;

        /// <summary>
        /// Gets the Font style, normal or italic
        /// </summary>
        private FontStyle _lastRunFontStyle;

        /// <summary>
        /// Checks if it is the Default View
        /// </summary>
        private bool _isDefault;

        /// <summary>
        /// Constructor that sets the default values
        /// </summary>
        public HealthCenterTaskViewModel()
            : this(new HealthCenterConfigurationItem())
        {
        }

        /// <summary>
        /// Constructor that uses HealthCenterConfigurationItem model 
        /// </summary>
        /// <param name="configurationItem"></param>
        public HealthCenterTaskViewModel(HealthCenterConfigurationItem configurationItem)
        {
            ConfigurationItem = configurationItem;
            // The status is captured before any change, including the Ignored override below.
            _initialConfigurationState = ConfigurationItem.Status;

            // Not-scheduled tasks get no colour or icon, so StatusColor and StatusIcon stay null
            // and IsDefault stays false.
            if (IsScheduled)
            {
                IsDefault = false;
                if (ConfigurationItem.Ignore)
                {
                    // An ignored item's status is overwritten on the shared configuration item and
                    // is saved that way.
                    ConfigurationItem.Status = TaskStatus.Ignored;
                }

                Uri iconUri;
                Color color;

                // Red with a non-critical icon marks partial problems and red with a critical icon
                // marks failures. Both use italic last-run text.
                switch (ConfigurationItem.Status)
                {
                    case TaskStatus.Incomplete:
                    case TaskStatus.PcCorrupted:
                        color = Colors.Red;
                        iconUri = new Uri("/Intel.EVLEVIA.HealthCenter.UI;component/View/Images/non_critical_small.png", UriKind.Relative);
                        LastRunFontStyle = FontStyles.Italic;
                        break;
                    case TaskStatus.Failed:
                    case TaskStatus.Misconfigured:
                    case TaskStatus.NotConfigured:
                        color = Colors.Red;
                        iconUri = new Uri("/Intel.EVLEVIA.HealthCenter.UI;component/View/Images/critical_small.png", UriKind.Relative);
                        LastRunFontStyle = FontStyles.Italic;
                        break;
                    case TaskStatus.Successful:
                    case TaskStatus.Configured:
                        color = Colors.Green;
                        iconUri = new Uri("/Intel.EVLEVIA.HealthCenter.UI;component/View/Images/successful_small.png", UriKind.Relative);
                        LastRunFontStyle = FontStyles.Normal;
                        break;
                    case TaskStatus.Running:
                        color = Colors.Gray;
                        iconUri = new Uri("/Intel.EVLEVIA.HealthCenter.UI;component/View/Images/repairing_Icon.png", UriKind.Relative);
                        LastRunFontStyle = FontStyles.Normal;
                        break;
                    // Ignored and any other status fall through to black with no icon and are
                    // flagged as default.
                    default:
                        color = Colors.Black;
                    	iconUri = null;
                    	LastRunFontStyle = FontStyles.Normal;
                        IsDefault = true;
                        break;
                }

                StatusColor = new SolidColorBrush(color);
                
                 if (iconUri != null)
                {
                    StatusIcon = new BitmapImage(iconUri);
            	}   
            }

            // Each task gets its own radio group name, so frequency choices in one row do not
            // uncheck another. This relies on task names being distinct.
            RadioButtonGroupName = string.Format("{0}RadioButtonGroups", ConfigurationItem.Name);
        }

        /// <summary>
        /// Gets the ConfigurationItem as a HealthCenterConfigurationItem
        /// </summary>
        public HealthCenterConfigurationItem ConfigurationItem { get; private set; }

        /// <summary>
        /// Gets as a boolean the status if it is scheduled 
        /// </summary>
        public bool IsScheduled
        {
            // The setter does nothing; it exists only so two-way bindings do not fail.
            get { return !IsNotScheduled; }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets whether the task is selected
        /// </summary>
        public bool IsSelected
        {
            // Treats a null IsSelected as not selected.
            get { return ConfigurationItem.IsSelected == true; }
            set
            {
                ConfigurationItem.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets as a boolean if it is "not scheduled" or not
        /// </summary>
        public bool IsNotScheduled
        {
            get
            {
                // The PcCorrupted check can never change the result, since the status already has
                // to be None, Not_Scheduled or Disabled.
                return (ConfigurationItem.Status == TaskStatus.None ||
                       ConfigurationItem.Status == TaskStatus.Not_Scheduled ||
                       ConfigurationItem.Status == TaskStatus.Disabled) &&
                       (ConfigurationItem.Status != TaskStatus.PcCorrupted);
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets as a boolean if it is enabled or not
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return ConfigurationItem.Status != TaskStatus.Disabled;
            }
        }

        /// <summary>
        /// Gets as a string the Task Name
        /// </summary>
        public string TaskName
        {
            get { return ConfigurationItem.Name; }
        }

        /// <summary>
        /// Gets as a DateTime the last time the check was executed 
        /// </summary>
        public DateTime? LastRun
        {
            get { return ConfigurationItem.LastTimeTaskRun; }
        }

        /// <summary>
        /// Gets as a DateTime the next time the check will be executed 
        /// </summary>
        public DateTime? NextRun
        {
            get { return ConfigurationItem.NextTimeScheduled; }
        }

        /// <summary>
        /// Gets the last status using Extension method to get the ToString from enum
        /// </summary>
        public string LastRunStatus
        {
            get
            {
                return ConfigurationItem.Status.ToDisplayName();
            }
        }

        /// <summary>
        /// Gets the solid colors for the Status, for dynamic binding icons, notifies the UI
        /// </summary>
        public SolidColorBrush StatusColor
        {
            get { return _statusColor; }

            set
            {
                _statusColor = value;
                NotifyPropertyChanged("StatusColor");
            }
        }

        /// <summary>
        /// Gets the Icons for the Status, for dynamic binding icons, notifies the UI
        /// </summary>
        public BitmapImage StatusIcon
        {
            get { return _statusIcon; }

            set
            {
                _statusIcon = value;
                NotifyPropertyChanged("StatusIcon");
            }
        }

        /// <summary>
        /// Creates a string that manages the radio buttons 
        /// </summary>
        public string RadioButtonGroupName { get; set; }

        /// <summary>
        /// Notifies the UI for binding the frequency time 
        /// </summary>
        public TaskFrequency RunInterval
        {
            get
            {
                return ConfigurationItem.RunInterval;
            }

            set
            {
                ConfigurationItem.RunInterval = value;
                NotifyPropertyChanged("RunInterval");
            }
        }

        /// <summary>
        /// Gets the task help.
        /// </summary>
        public string TaskHelp
        {
            get { return ConfigurationItem.Help; }
        }

        /// <summary>
        /// Creates a command that shows the given text in a MessageBox
        /// </summary>
        public ICommand HelpLinkCommand
        {
            get
            {
                // A new command is created on every read. Null parameters are ignored.
                return new RelayCommand(param =>
                {
                    if (param != null)
                    {
                        MessageBoxView.Inform(param.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// True signifies that it is the default configuration for the UI, and not 
        /// used yet by the tasks or the conditions changed without news.
        /// Notifies the UI for binding after that the conditions are changed.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                NotifyPropertyChanged("IsDefault");
                // IsNotDefault is derived from IsDefault, so it must be raised here as well.
                NotifyPropertyChanged("IsNotDefault");
            }
        }

        /// <summary>
        /// True signifies that the view is not default.
        /// </summary>
        public bool IsNotDefault
        {
            get { return !IsDefault; }
        }

        /// <summary>
        /// Notifies the UI for binding with the new font configured,
        /// normal or italic font 
        /// </summary>
        public FontStyle LastRunFontStyle
        {
            get { return _lastRunFontStyle; }
            set
            {
                _lastRunFontStyle = value;
                NotifyPropertyChanged("LastRunFontStyle");
            }
        }
    }
}
