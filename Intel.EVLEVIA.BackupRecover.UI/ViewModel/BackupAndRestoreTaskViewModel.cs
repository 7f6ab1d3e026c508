/*
 * Holds one bindable row of the backup task list: name, details, status text, colors, icon and
 * font style, each raising a change notification when set. Two write-only properties turn one
 * input into several of these. TaskStatus sets the status text, color and icon, and
 * FileHistoryEnabled sets the details text and its color. The behaviors create rows with object
 * initializers, so these setters run during construction.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using TaskStatus = Intel.EVLEVIA.PCHealthCenter.Common.TaskStatus;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    class BackupAndRestoreTaskViewModel : ViewModelBase
    {
        private string _details;
        private string _name;
        private string _status;
        private SolidColorBrush _statusColor;
        private FontStyle _statusFontStyle;
        private BitmapImage _statusIcon;
        /// <summary>
        /// Public field that holds the starting brush chosen by theme: black on the dark theme,
        /// white otherwise. DetailsColor replaces it.
        /// </summary>
        public SolidColorBrush _detailsColor = new SolidColorBrush(
            GlobalApplicationInfo.BackgroundColor == BackgroundColorTheme.Dark ?
                Colors.Black : Colors.White);

        public TaskStatus TaskStatus
        {
            set
            {
                Uri imgUri;
                Color statusColor;

                // Missed and Successful set the text, color and icon; any other value only sets a
                // black brush and leaves Status and StatusIcon as they were.
                switch (value)
                {
                    case TaskStatus.Missed:
                        Status = Resources.Missed;
                        statusColor = Colors.Red;
                        // Relative pack URIs into the HealthCenter UI assembly's resources, so
                        // that assembly must be available for the icons to resolve.
                        imgUri = new Uri("/Intel.EVLEVIA.HealthCenter.UI;component/View/Images/non_critical_small.png", UriKind.Relative);
                        break;

                    case TaskStatus.Successful:
                        Status = Resources.Successful;
                        statusColor = Colors.Green;
                        imgUri = new Uri("/Intel.EVLEVIA.HealthCenter.UI;component/View/Images/successful_small.png", UriKind.Relative);
                        break;

                    default:
                        statusColor = Colors.Black;
                        imgUri = null;
                        break;
                }

                // Each assignment creates a new brush, and StatusColor raises its notification
                // every time.
                StatusColor = new SolidColorBrush(statusColor);
                if (imgUri != null)
                    StatusIcon = new BitmapImage(imgUri);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public SolidColorBrush StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                _statusColor = value;
                NotifyPropertyChanged("StatusColor");
            }
        }


        public BitmapImage StatusIcon
        {
            get
            {
                return _statusIcon;
            }
            set
            {
                _statusIcon = value;
                NotifyPropertyChanged("StatusIcon");
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// FileHistoryEnabled also writes this, and whichever setter runs last decides the text.
        /// </summary>
        public string Details
        {
            get
            {
                return _details;
            }
            set
            {
                _details = value;
                NotifyPropertyChanged("Details");
            }
        }

        public SolidColorBrush DetailsColor
        {
            get
            {
                return _detailsColor;
            }
            set
            {
                _detailsColor = value;
                NotifyPropertyChanged("DetailsColor");
            }
        }

        public FontStyle StatusFontStyle
        {
            get
            {
                return _statusFontStyle;
            }
            set 
            {
                _statusFontStyle = value;
                NotifyPropertyChanged("StatusFontStyle"); 
            }
        }

        public bool FileHistoryEnabled
        {
            set
            {
                // True shows the ON text in green and false the OFF text in red, set through
                // Details and DetailsColor so both raise notifications.
                if (value)
                {
                    Details = Resources.ON;
                    DetailsColor = new SolidColorBrush(Colors.Green);
                }
                else
                {
                    Details = Resources.OFF;
                    DetailsColor = new SolidColorBrush(Colors.Red);
                }
            }
        }
    }
}
