/*
 * Holds a notification's icon, title, text and response text for data binding. Each setter stores
 * its value and raises a change notification under its property's name.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.ThirdPartyApp.UI;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.UI.Views;

namespace Intel.EVLEVIA.UI.ViewModels
{
    public class NotificationDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields; they stay null until a caller sets the matching property.
        /// </summary>
        private BitmapImage _notificationIcon;
        private string _notificationText;
        private string _notificationTitle;
        private string _notificationResponseText;
        #region Bindable object

        public BitmapImage NotificationIcon
        {
            get { return _notificationIcon; }
            set
            {
                _notificationIcon = value;
                // The string passed to NotifyPropertyChanged must match the property name exactly,
                // or WPF bindings on that property will not refresh.
                NotifyPropertyChanged("NotificationIcon");
            }
        }

        public string NotificationTitle
        {
            get { return _notificationTitle; }
            set
            {
                _notificationTitle = value;
                NotifyPropertyChanged("NotificationTitle");
            }
        }

        public string NotificationResponseText
        {
            get { return _notificationResponseText; }
            set
            {
                _notificationResponseText = value;
                NotifyPropertyChanged("NotificationResponseText");
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each get builds a new RelayCommand instance.
        /// </summary>
        public ICommand ResponseCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                });
            }
        }

        /// <summary>
        /// A bindable property that sits in the Commands region; its setter notifies like the
        /// others.
        /// </summary>
        public string NotificationText
        {
            get { return _notificationText; }
            set
            {
                _notificationText = value;
                NotifyPropertyChanged("NotificationText");
            }
        }

        #endregion
        
    }
}
