/*
 * Holds the alert list behind the alert center. Every message from the service manager is wrapped
 * in an AlertTaskViewModel and kept in AllAlerts, and Alerts holds the subset that passes the
 * application, status and time filters, newest first. Changing any filter property reruns
 * ApplyFilter, which rebuilds Alerts from AllAlerts. Items added to Alerts get a property-change
 * handler, so ignoring one alert marks every visible copy of the same message and stores the
 * choice through the service manager.
 */
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using System.Windows.Input;
using System.Windows;
using Intel.EVLEVIA.UI.Views;
using System.Collections.ObjectModel;
using Intel.EVLEVIA.ServiceManager.Common;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class AlertCenterDetailsViewModel : ViewModelBase
    {

        #region Resources

        /// <summary>
        /// These display strings double as filter keys: ApplyFilter compares the selected filter
        /// text against them, and AlertTaskViewModel.Status returns them, so status filtering works
        /// by matching localized text.
        /// </summary>
        public static string AllAppsString = Resources.AlertCenterDetailsView_AllApplications;
        public static string Erroneous = Resources.AlertCenterDetailsView_Error;
        public static string IgnoredErrors = Resources.SoftwareMonitorTaskViewModel_StatusString_Ignored;
        public static string Successful = Resources.AlertCenterDetailsView_Successful;
        public static string Warning = Resources.AlertCenterDetailsViewModel_Warning;
	public static string None = Resources.AlertCenterDetailsViewModel_None;
        public static string AllStatusString = Resources.AlertCenterDetailsViewModel_AllStatuses;
        public static string Past7Days = Resources.AlertCenterDetailsViewModel_Past7Days;
        public static string Past14Days = Resources.AlertCenterDetailsViewModel_Past14Days;
        public static string PastMonth = Resources.AlertCenterDetailsViewModel_PastMonth;
        public static string Past3Months = Resources.AlertCenterDetailsViewModel_Past3Months_Past;
        public static string Ignore = Resources.Ignore;
        public static string Repair = Resources.Repair;
		public static string NoAction = LocalizedMessages.GetMessage(MessagesId.NoAction);

        #endregion Resources

        #region Init

        /// <summary>
        /// Leaves every collection null; a subclass using it must create Alerts, AllAlerts and the
        /// three filter lists itself.
        /// </summary>
        public AlertCenterDetailsViewModel()
        {
        }

        public AlertCenterDetailsViewModel(string applicationFilterSetting)
        {
            Alerts = new ObservableCollection<AlertTaskViewModel>();
            AllAlerts = new Collection<AlertTaskViewModel>();

            AppFilterList = new ObservableCollection<string>();
            StatusFilterList = new ObservableCollection<string>();
            TimeFilterList = new ObservableCollection<string>();

            Alerts.CollectionChanged += OnCollectionChanged;

            LoadAndUpdateFilters();

            //set default filter options
            _statusFilter = AllStatusString;
            _timeFilter = Past7Days;
            _appFilter = string.IsNullOrEmpty(applicationFilterSetting) ? AllAppsString : applicationFilterSetting;

            // Runs once, after all three filters are set. The backing fields are assigned directly
            // because each property setter calls ApplyFilter, which calls CompareTo on all three
            // filters and would throw on one still null. Subscribing to CollectionChanged before
            // this call lets every item added here get its handler.
            ApplyFilter();
        }

        protected void LoadAndUpdateFilters()
        {
            Load();
            UpdateAppFilter();
            UpdateStatusFilter();
            UpdateTimeFilter();
        }

        protected void UpdateTimeFilter()
        {
            TimeFilterList.Clear();
            TimeFilterList.Add(Past7Days);
            TimeFilterList.Add(Past14Days);
            TimeFilterList.Add(PastMonth);
            TimeFilterList.Add(Past3Months);
        }

        protected void UpdateStatusFilter()
        {
            StatusFilterList.Clear();
            StatusFilterList.Add(AllStatusString);
            StatusFilterList.Add(Successful);
            StatusFilterList.Add(Warning);
            StatusFilterList.Add(Erroneous);
            StatusFilterList.Add(IgnoredErrors);
			StatusFilterList.Add(None);
        }

        protected void UpdateAppFilter()
        {
            AppFilterList.Clear();
            AppFilterList.Add(AllAppsString);

            // Where is evaluated lazily during the loop, so each name added is already in the list
            // when later items are checked and duplicates are skipped: applications A, B, A give
            // all applications, A, B.
            foreach (var alertTaskViewModel in AllAlerts.Where(item => !AppFilterList.Contains(item.Application)))
            {
                AppFilterList.Add(alertTaskViewModel.Application);
            }
        }

        #endregion Init

        #region Properties

        public ObservableCollection<AlertTaskViewModel> Alerts { get; set; }

        public Collection<AlertTaskViewModel> AllAlerts { get; set; }


        public ObservableCollection<string> AppFilterList { get; set; }


        private string _appFilter;

        public string AppFilter
        {
            get
            {
                return _appFilter;
            }
            set
            {
                if (value == _appFilter)
                {
                    return;
                }
                _appFilter = value;
                // A value not yet in the list, such as an application name with no loaded alerts,
                // is added so the bound selector can show it.
                if (!AppFilterList.Contains(_appFilter))
                {
                    AppFilterList.Add(_appFilter);
                }
                ApplyFilter();
                NotifyPropertyChanged("AppFilter");
            }
        }

        public ObservableCollection<string> StatusFilterList { get; set; }


        private string _statusFilter;

        public string StatusFilter
        {
            get
            {
                return _statusFilter;
            }
            set
            {
                if (value == _statusFilter)
                {
                    return;
                }
                _statusFilter = value;
                ApplyFilter();
                NotifyPropertyChanged("StatusFilter");
            }
        }

        public ObservableCollection<string> TimeFilterList { get; set; }


        private string _timeFilter;

        public string TimeFilter
        {
            get
            {
                return _timeFilter;
            }
            set
            {
                if (value == _timeFilter)
                {
                    return;
                }
                _timeFilter = value;
                ApplyFilter();
                NotifyPropertyChanged("TimeFilter");
            }
        }

        #endregion Properties

        #region Methods

        private void ApplyFilter()
        {
            // Needs all three filters to be non-null, since CompareTo is called on each. The query
            // is lazy and runs only in the loop at the end; it reads AllAlerts, so clearing Alerts
            // first does not affect it.
            var allAlertItems = AllAlerts.Select(alertTaskViewModel => alertTaskViewModel);

            if (AppFilter.CompareTo(AllAppsString) != 0)
            {
                allAlertItems = allAlertItems.Where(w => w.Application.CompareTo(AppFilter) == 0);
            }

	    if (StatusFilter.CompareTo(AllStatusString) != 0)
	    {
                // The ignored option is matched on each item's Ignore flag rather than on its
                // Status text; every other option must equal the Status string exactly.
                allAlertItems = StatusFilter.Equals(IgnoredErrors) ? allAlertItems.Where(w => w.Ignore) : allAlertItems.Where(w => w.Status.CompareTo(StatusFilter) == 0);
	    }

            // Stays at the current moment when TimeFilter matches none of the four options, so
            // only alerts stamped now or later pass. The other cutoffs count back from midnight
            // today: past seven days keeps alerts from midnight seven days ago onward, so one from
            // eight days ago is dropped.
            var compareValue = DateTime.Now;
            if (TimeFilter.CompareTo(Past7Days) == 0)
            {
                compareValue = DateTime.Today.AddDays(-7);
            }
            else if (TimeFilter.CompareTo(Past14Days) == 0)
            {
                compareValue = DateTime.Today.AddDays(-14);
            }
            else if (TimeFilter.CompareTo(PastMonth) == 0)
            {
                compareValue = DateTime.Today.AddMonths(-1);
            }
            else if (TimeFilter.CompareTo(Past3Months) == 0)
            {
                compareValue = DateTime.Today.AddMonths(-3);
            }

            allAlertItems = allAlertItems.Where(w => w.Time.CompareTo(compareValue) >= 0);
            allAlertItems = allAlertItems.OrderByDescending(w => w.Time);
            

            // Clear raises a reset event, which OnCollectionChanged ignores; each Add raises an
            // add event that attaches the item handler.
            Alerts.Clear();
            foreach (var alertTaskViewModel in allAlertItems)
            {
                Alerts.Add(alertTaskViewModel);
            }
        }

        /// <summary>
        /// Resets the filters to this app, past seven days and all statuses, but builds its own
        /// list: it applies only the seven-day window and NeedRepair, does not consult status, and
        /// removes duplicates by message with AlertsComparer. The list is sorted newest first
        /// before Distinct, so the newest item for each message is kept. appName must not be null,
        /// as CompareTo is called on it.
        /// </summary>
        public void ApplyFilter(string appName)
        {
            //set default filter options
            _appFilter = appName;
            _timeFilter = Past7Days;
            _statusFilter = AllStatusString;

            var allAlertItems = AllAlerts.Select(alertTaskViewModel => alertTaskViewModel);

            if (AppFilter.CompareTo(AllAppsString) != 0)
            {
                allAlertItems = allAlertItems.Where(w => w.Application.CompareTo(AppFilter) == 0);
            }

            allAlertItems = allAlertItems.Where(w => w.Time.CompareTo(DateTime.Today.AddDays(-7)) >= 0);
            allAlertItems = allAlertItems.Where(w => w.Message.NeedRepair);
            allAlertItems = allAlertItems.OrderByDescending(w => w.Time);
            allAlertItems = allAlertItems.ToList().Distinct(new AlertsComparer()).ToList();
                

            Alerts.Clear();
            foreach (var alertTaskViewModel in allAlertItems)
            {
                Alerts.Add(alertTaskViewModel);
            }

            //be sure to notify the UI
            NotifyPropertyChanged("TimeFilter");
            NotifyPropertyChanged("AppFilter");
            NotifyPropertyChanged("StatusFilter");
        }


        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled; items removed or reset keep their handler, and an item
            // added again keeps just the one.
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }
            foreach (AlertTaskViewModel newItem in e.NewItems)
            {
                //Listen to any property changes in the item that has been added to the observable collection
                newItem.PropertyChanged -= OnItemPropertyChanged;
                newItem.PropertyChanged += OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Acts only on IsIgnoredInTheUi notifications, which the Ignore setter raises. The
        /// IsIgnoredInTheUi setter raises only "Ignore", so setting it on the other copies below
        /// does not reenter this handler. Each change is also written through a new ServiceManager
        /// instance.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //when an alert is ignored, the ignore property needs to be set in all the other instances of the same alert
            if (e.PropertyName == "IsIgnoredInTheUi")
            { 
                var alert = (AlertTaskViewModel)sender;
                var message = alert.Message;
                Alerts.ToList().ForEach(item =>
                {
                    if (message.Equals(item.Message))
                    {
                        item.IsIgnoredInTheUi = alert.Ignore;
                    }
                });

                //update alert persistent xml
                var serviceManager = new ServiceManager.Common.ServiceManager();
                serviceManager.IgnoreMessage(message, alert.Ignore);
            }
        }


        /// <summary>
        /// A new command is created on each get, and its Window parameter is not used. The
        /// troubleshooting view opens modally over the main window with no application filter, so
        /// it lists all applications. After it closes, alerts are reloaded and refiltered so
        /// repairs and ignores saved there show up; the application list is not rebuilt.
        /// </summary>
        public ICommand ActionCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    var actionCenter = new ActionCenterViewModel(null);
                    var actionCenterView = new ActionCenterView {DataContext = actionCenter, Owner = Application.Current.MainWindow};
                    actionCenterView.ShowDialog();
                    Load();
                    ApplyFilter();
                });
            }
        }


        /// <summary>
        /// Replaces AllAlerts with a fresh wrapper for every message, with no NeedRepair or ignore
        /// filter. It does not touch Alerts or the filter lists, so callers run ApplyFilter
        /// afterwards.
        /// </summary>
        private void Load()
        {
            AllAlerts.Clear();
            foreach (var message in ServiceManager.Common.ServiceManager.GetMessageList().Select(message => new AlertTaskViewModel(message)))
            {
                AllAlerts.Add(message);
            }
        }

        #endregion Methods


    }
}
