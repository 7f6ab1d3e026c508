/*
 * Wraps one service-manager message for display in the alert lists. It exposes the message's
 * application, combined event text, timestamp, and a status string and icon derived from its
 * severity, along with the user's pending choice in Action and the Ignore flag. Ignore and
 * IsIgnoredInTheUi share one field but raise different notifications, which the alert center
 * relies on to spread an ignore to copies without looping. Equality and hashing go by the wrapped
 * message, so two wrappers of the same message compare equal.
 */
using Intel.EVLEVIA.Common.UI;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.ServiceManager.Common;
using System;
using System.Text;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class AlertTaskViewModel : ViewModelBase
    {
        private readonly EvleviaMessage _message;

        #region Init

        /// <summary>
        /// Ignore is set here before any list handler is attached, so copying the message's flag at
        /// construction is not persisted back.
        /// </summary>
        public AlertTaskViewModel(EvleviaMessage message)
        {
            _message = message;
            Ignore = message.Ignore;
            Action = AlertCenterDetailsViewModel.NoAction;
        }

        #endregion Init

        #region Properties

        public EvleviaMessage Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Returns a new collection on every get, listing no action, the message's repair action
        /// and ignore, in that order.
        /// </summary>
        public ObservableCollection<string> RepairOptions
        {
            get
            {
                return new ObservableCollection<string>
                {
                    AlertCenterDetailsViewModel.NoAction,
                    Message.RepairAction,
                    AlertCenterDetailsViewModel.Ignore
                };
            }
        }

        public string Application
        {
            get { return _message.ApplicationName; }
        }

        public string Event
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append(_message.EventTitle);
                // The separator is added only when both parts are non-empty: a title with an empty
                // message gives just the title.
                if (!string.IsNullOrEmpty(_message.EventTitle) && !string.IsNullOrEmpty(_message.Message))
                {
                    sb.Append(" - ");
                }
                sb.Append(_message.Message);
                return sb.ToString();
            }
        }

        public string Status
        {
            get
            {
                // Returns the shared strings the status filter offers, so filtering matches on
                // them. Erroneous and Critical both map to the error text, and a level not listed
                // gives an empty string, which only the all-statuses option lets through.
                if (_message.EventSeverityLevel == SeverityLevel.Erroneous || _message.EventSeverityLevel == SeverityLevel.Critical)
                {
                    return AlertCenterDetailsViewModel.Erroneous;
                }
                if (_message.EventSeverityLevel == SeverityLevel.NonCritical)
                {
                    return AlertCenterDetailsViewModel.Warning;
                }
                if (_message.EventSeverityLevel == SeverityLevel.Normal)
                {
                    return AlertCenterDetailsViewModel.Successful;
                }
                if (_message.EventSeverityLevel == SeverityLevel.None)
                {
                    return AlertCenterDetailsViewModel.None;
                }
                return string.Empty;
            }
        }

        public BitmapImage StatusIcon
        {
            get
            {
                Uri uri;
                switch (_message.EventSeverityLevel)
                {
                    case SeverityLevel.Erroneous:
                    case SeverityLevel.Critical:
                        uri = new Uri("/RalreVan;component/Views/Images/critical_small.png", UriKind.Relative);
                        break;
                    case SeverityLevel.NonCritical:
                        uri = new Uri("/RalreVan;component/Views/Images/non_critical_small.png", UriKind.Relative);
                        break;
                    // None, Normal and any other level fall through to the successful icon.
                    default:
                        uri = new Uri("/RalreVan;component/Views/Images/successful_small.png", UriKind.Relative);
                        break;
                }

                return new BitmapImage(uri);
            }
        }

        public DateTime Time
        {
            get { return _message.Timestamp; }
        }

        public DateTime Date
        {
            get { return _message.Timestamp; }
        }

        private bool _ignore;

        public bool Ignore
        {
            get { return _ignore; }
            set
            {
                _ignore = value;
                NotifyPropertyChanged("Ignore");
                NotifyPropertyChanged("IsIgnoredInTheUi");
            }
        }


        /// <summary>
        /// Shares the Ignore field but raises only "Ignore", not "IsIgnoredInTheUi". The alert
        /// center sets this on copies of an ignored alert, and the missing notification keeps that
        /// from triggering its handler again.
        /// </summary>
        public bool IsIgnoredInTheUi
        {
            get { return _ignore; }
            set
            {
                _ignore = value;
                NotifyPropertyChanged("Ignore");
            }
        }

        private string _action;
        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                // Action must not be null, since Equals is called on it. Choosing Ignore sets
                // Ignore to true; choosing another action afterwards does not clear it.
                if (_action.Equals(AlertCenterDetailsViewModel.Ignore))
                {
                    Ignore = true;
                }

                NotifyPropertyChanged("Action");
            }
        }

        public bool CanIgnore
        {
            get { return ErrorAlert; }
        }

        public bool ErrorAlert
        {
            // Depends on the numeric order of SeverityLevel: levels at or above NonCritical count
            // as errors.
            get { return _message.EventSeverityLevel >= SeverityLevel.NonCritical; }
        }

        public bool NeedRepair
        {
            get { return _message.NeedRepair; }
        }

        #endregion Properties

        #region Methods

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The type must match exactly, so an instance of a derived type never equals an
            // AlertTaskViewModel.
            if (obj.GetType() != typeof(AlertTaskViewModel)) return false;
            return Equals((AlertTaskViewModel)obj);
        }

        private bool Equals(AlertTaskViewModel other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The two-argument static Equals is null-safe, so two wrappers with null messages
            // compare equal.
            return Equals(other.Message, Message);
        }
   
        public override int GetHashCode()
        {
            if (_message == null) return 0;
            return _message.GetHashCode();
        }

        public static bool operator ==(AlertTaskViewModel left, AlertTaskViewModel right)
        {
            // Resolves to object.Equals(object, object): two nulls are equal, one null is not, and
            // otherwise the overridden Equals decides.
            return Equals(left, right);
        }

        public static bool operator !=(AlertTaskViewModel left, AlertTaskViewModel right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

    }
}
