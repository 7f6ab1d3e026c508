namespace Intel.EVLEVIA.PCHealthCenter.UI.ViewModel
{
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Controls;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.PCHealthCenter.Common;
    using Intel.EVLEVIA.ServiceManager.Common;
    using Intel.EVLEVIA.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using Properties = Intel.EVLEVIA.Common.UI.Properties;

    /// <summary>
    /// Get the ToString of a ConfigurationItem.LastRunStatus
    /// </summary>
    internal static class ConfigurationStatusNameConverter
    {
        /// <summary>
        /// Dictionary containing localized text for the ConfigurationItem.LastRunStatus
        /// </summary>
        public static Dictionary<TaskStatus, string> LastRunStatusText = new Dictionary<TaskStatus, string>
                                                                             {
                                                                                 {TaskStatus.Disabled, Properties.Resources.Disabled},
                                                                                 {TaskStatus.Misconfigured, Properties.Resources.Misconfigured},
                                                                                 {TaskStatus.Configured, Properties.Resources.Configured},
                                                                                 {TaskStatus.Incomplete,Properties.Resources.Incomplete},
                                                                                 {TaskStatus.None,Properties.Resources.None},
                                                                                 {TaskStatus.Not_Scheduled,Properties.Resources.Not_Scheduled},
                                                                                 {TaskStatus.Successful, Properties.Resources.Successful},
                                                                                 {TaskStatus.Missed, Properties.Resources.Missed},
                                                                                 {TaskStatus.PcCorrupted, Properties.Resources.PcHealthCorruptedStatusString},
                                                                                 {TaskStatus.Running, Properties.Resources.Running},
                                                                                 {TaskStatus.Failed, Properties.Resources.Failed},
                                                                                 {TaskStatus.Ignored, Properties.Resources.SoftwareMonitorTaskViewModel_StatusString_Ignored},
                                                                                 {TaskStatus.NotConfigured, Properties.Resources.Misconfigured}
                                                                              };
    }

    /// <summary>
    /// ToDisplayName static method,  Get the ToString of a ConfigurationItem.LastRunStatus
    /// </summary>
    internal static class ConfigurationStatusExtensions
    {
        /// <summary>
        /// Sets a localized reading for the current ConfigurationItem.LastRunStatus
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string ToDisplayName(this TaskStatus value)
        {
            // Throws KeyNotFoundException for any TaskStatus value missing from LastRunStatusText.
            return ConfigurationStatusNameConverter.LastRunStatusText[value];
        }
    }

    /// <summary>
    /// Exports the HealthCenterTasksViewModel to be used elsewhere MEF project
    /// </summary>
    [Export]
    internal sealed class HealthCenterTasksViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// _service is the interface object to connect the service
        /// </summary>
        private readonly IHealthCenterService _service;

        /// <summary>
        /// Text describing the selected day and time
        /// </summary>
        private string _selectedDayTime;

        /// <summary>
        /// _watcher is MessageEventWatcher object
        /// </summary>
        private readonly MessageEventWatcherImpl _watcher;

        /// <summary>
        /// _configuration holds the PcHealthCenter data loaded from the service
        /// </summary>
        private HealthCenterConfiguration _configuration;

        /// <summary>
        /// Checks if the health center is configured
        /// </summary>
        private bool _isConfigured;

        /// <summary>
        /// Tasks is an element representation of the UI property
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Only used for data binding.")]
        private IEnumerable<HealthCenterTaskViewModel> _tasks;

        /// <summary>
        /// _timeOfDay is the health check time of day
        /// </summary>
        private TimeSpan _timeOfDay;

        /// <summary>
        /// Day of week the health check runs
        /// </summary>
        private DayOfWeek _dayOfWeek;

        /// <summary>
        /// Constructor for PcHealthCenter task administration in UI
        /// </summary>
        /// <param name="service"></param>
        [ImportingConstructor]
        public HealthCenterTasksViewModel(IHealthCenterService service)
        {
            _service = service;
            // Assigning Configuration rebuilds Tasks and the schedule fields, so it must run
            // before anything reads Tasks.
            Configuration = _service.Load();

            _service.Application.Status = GetApplicationSeverity(Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId);
            // A null load leaves Tasks null; members that enumerate Tasks, such as Save, then throw.
            // NeedRepair reads false.
            if (Configuration == null)
            {
                string text = string.Format(LocalizedMessages.GetMessage(MessagesId.UI_ConfigurationInformationUnavailable), 
                    ProductName, GlobalApplicationInfo.PcHealthAppName);
                EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.UI_ConfigurationInformationUnavailable),
                    GlobalApplicationInfo.NonLocalizedProductName, GlobalApplicationInfo.PcHealthAppName));
                MessageBoxView.Error(text);
            }

            // The watcher is started last, so an alert cannot reload the configuration before the
            // first load finishes.
            _watcher = new MessageEventWatcherImpl(Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId.ToString());
            _watcher.EventArrived += HandleAlert;
            _watcher.Start();
        }

        /// <summary>
        /// Stop the watcher 
        /// </summary>
        public void StopWatcher()
        {
            if (_watcher != null)
            {
                _watcher.Stop();
            }
        }
        /// <summary>
        /// Starts the watcher
        /// </summary>
        public void StartWatcher()
        {
            if (_watcher != null)
            {
                _watcher.Start();
            }
        }

        /// <summary>
        /// Constructor with a watcher optional 
        /// </summary>
        /// <param name="service"></param>
        /// <param name="useWatcher"></param>
        public HealthCenterTasksViewModel(IHealthCenterService service, bool useWatcher)
        {
            _service = service;
            // This constructor can skip the watcher; without it, status changes from the service
            // are never picked up.
            Configuration = _service.Load();
            if (Configuration == null)
            {
                string text = String.Format(LocalizedMessages.GetMessage(MessagesId.UI_ConfigurationInformationUnavailable), 
                    ProductName, GlobalApplicationInfo.PcHealthAppName);
                EvleviaLogger.Instance.Error(String.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.UI_ConfigurationInformationUnavailable),
                    GlobalApplicationInfo.NonLocalizedProductName, GlobalApplicationInfo.PcHealthAppName));
                MessageBoxView.Error(text);
            }
            if (useWatcher)
            {
                _watcher = new MessageEventWatcherImpl(Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId.ToString());
                _watcher.EventArrived += HandleAlert;
                _watcher.Start();
                // The application status is set only when watching; with useWatcher false it keeps
                // its current value.
                _service.Application.Status = GetApplicationSeverity(Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId);
            }
        }

        /// <summary>
        /// Handles with the Mesage events
        /// </summary>
        /// <param name="alert"></param>
        private void HandleAlert(EvleviaMessage alert)
        {
            // Only alerts for this application update its status, but every alert triggers a
            // reload.
            if (alert.ApplicationId == Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId)
            {
                _service.Application.Status = SeverityToStatusConverter(alert.ApplicationSeverityLevel);
            }
            // Reloading replaces Tasks with new view models, so unsaved edits in the grid are lost
            // on every alert.
            Configuration = _service.Load();
        }

        /// <summary>
        /// Checks if the configuration tasks are consisted and it can run repair tasks what matches with a (Special) status
        /// </summary>
        public bool NeedRepair
        {
            // False while Tasks is null, which happens when no configuration was ever loaded.
            get { return Tasks != null && Tasks.Any(task => task.ConfigurationItem.Status == TaskStatus.Misconfigured
                                           || task.ConfigurationItem.Status == TaskStatus.Failed
                                           || task.ConfigurationItem.Status == TaskStatus.NotConfigured
                                           || task.ConfigurationItem.Status == TaskStatus.Incomplete); }
        }

        /// <summary>
        /// Sets the Configuration to be ready with new sorted tasks
        /// </summary>
        private HealthCenterConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;

                // A null value is stored but leaves the previous Tasks, day and time in place.
                if (Configuration == null)
                    return;

                // Selected tasks are listed first, each group ordered by SortOrder. The query is
                // lazy, so every enumeration of Tasks builds new HealthCenterTaskViewModel objects
                // from the same items.
                Tasks = Configuration.Items.OrderByDescending(i => i.IsSelected).ThenBy(i => i.SortOrder)
                                     .Select(healthCenterConfigurationItem => new HealthCenterTaskViewModel(healthCenterConfigurationItem));

                // DayOfWeek is set before TimeOfDay; each setter rebuilds SelectedDayTime from
                // both, so after TimeOfDay the text is consistent.
                DayOfWeek = Configuration.DayOfWeek;
                TimeOfDay = Configuration.TimeOfDay;

                IsConfigured = Configuration.IsConfigured;
            }
        }

        /// <summary>
        /// Refreshes UI field of IsConfigured
        /// </summary>
        public bool IsConfigured
        {
            get { return _isConfigured; }
            set
            {
                _isConfigured = value;
                NotifyPropertyChanged("IsConfigured");
            }
        }

        /// <summary>
        /// Sets the IEnumerator<HealthCenterTaskViewModel> Tasks 
        /// Notifies the Tasks property after success
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Only used for data binding.")]
        public IEnumerable<HealthCenterTaskViewModel> Tasks
        {
            get { return _tasks; }
            set
            {
                _tasks = value;
                NotifyPropertyChanged("Tasks");
            }
        }

        /// <summary>
        /// Sets the TimeOfDay from the configuration in UI
        /// Notifies the TimeOfDay property after success
        /// </summary>
        public TimeSpan TimeOfDay
        {
            get { return _timeOfDay; }
            set
            {
                _timeOfDay = value;
                // English cultures get text built from the enum name, for example "Mondays at 9:00
                // AM". Other cultures use the localized day, as in "Day: time".
                if (CultureInfo.CurrentCulture.Name.StartsWith("en-"))
                {
                    SelectedDayTime = String.Format("{0}s at {1}", DayOfWeek, TimeOfDayString);
                }
                else
                {
                    SelectedDayTime = String.Format("{0}: {1}", Day, TimeOfDayString);
                }
            
                // Only TimeOfDayString is raised; bindings to TimeOfDay itself are not notified.
                NotifyPropertyChanged("TimeOfDayString");
            }
        }

        /// <summary>
        /// Gets and Modifies the time format in the system
        /// and add first hour selected in the UI
        /// </summary>
        public string TimeOfDayString
        {
            get
            {
                // Only whole hours count, so 9:45 shows as the 9:00 short time in the current
                // culture.
                return new DateTime().AddHours(TimeOfDay.Hours).ToShortTimeString();
            }
            set
            {
                // The text must match the current culture's short time pattern exactly, or
                // ParseExact throws FormatException. Minutes are dropped and only the hour is
                // kept.
                _timeOfDay = TimeSpan.FromHours(DateTime.ParseExact(value, CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern, CultureInfo.CurrentCulture).Hour);
                if (CultureInfo.CurrentCulture.Name.StartsWith("en-"))
                {
                    SelectedDayTime = String.Format("{0}s at {1}", DayOfWeek, TimeOfDayString);
                }
                else
                {
                    SelectedDayTime = String.Format("{0}: {1}", Day, TimeOfDayString);
                }
                NotifyPropertyChanged("TimeOfDayString");
            }
        }

        /// <summary>
        /// Checks the selected day of week and change the days 
        /// </summary>
        public string Day
        {
            get
            {
                switch (DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return Properties.Resources.Sunday_day;
                    case DayOfWeek.Monday:
                        return Properties.Resources.Monday_day;
                    case DayOfWeek.Tuesday:
                        return Properties.Resources.Tuesday_day;
                    case DayOfWeek.Wednesday:
                        return Properties.Resources.Wednesday_day;
                    case DayOfWeek.Thursday:
                        return Properties.Resources.Thursday_day;
                    case DayOfWeek.Friday:
                        return Properties.Resources.Friday_day;
                    case DayOfWeek.Saturday:
                        return Properties.Resources.Saturday_day;
                    default:
                        // Reached only for integer values outside the seven defined DayOfWeek
                        // members.
                        throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                // The value is matched against the localized day names, so it must be one of those
                // exact resource strings.
                if (value == Properties.Resources.Sunday_day)
                {
                    DayOfWeek = DayOfWeek.Sunday;
                }
                else if (value == Properties.Resources.Monday_day)
                {
                    DayOfWeek = DayOfWeek.Monday;
                }
                else if (value == Properties.Resources.Tuesday_day)
                {
                    DayOfWeek = DayOfWeek.Tuesday;
                }
                else if (value == Properties.Resources.Wednesday_day)
                {
                    DayOfWeek = DayOfWeek.Wednesday;
                }
                else if (value == Properties.Resources.Thursday_day)
                {
                    DayOfWeek = DayOfWeek.Thursday;
                }
                else if (value == Properties.Resources.Friday_day)
                {
                    DayOfWeek = DayOfWeek.Friday;
                }
                else if (value == Properties.Resources.Saturday_day)
                {
                    DayOfWeek = DayOfWeek.Saturday;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                // The DayOfWeek setter has already raised DayOfWeek and SelectedDayTime; this also
                // raises Day.
                NotifyPropertyChanged("Day");
            }
        }

        /// <summary>
        /// Sets the DayOfWeek from the configuration in UI
        /// Notifies the DayOfWeek property after success
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
            set
            {
                _dayOfWeek = value;
                if (CultureInfo.CurrentCulture.Name.StartsWith("en-"))
                {
                    // The enum name is used for English, so the day text is not localized here.
                    SelectedDayTime = String.Format("{0}s at {1}", DayOfWeek, TimeOfDayString);
                }
                else
                {
                    SelectedDayTime = String.Format("{0}: {1}", Day, TimeOfDayString);
                }
                NotifyPropertyChanged("DayOfWeek");
            }
        }

        /// <summary>
        /// Sets the SelectedDayTime from the configuration in UI
        /// Notifies the SelectedDayTime property after success
        /// </summary>
        public string SelectedDayTime
        {
            get { return _selectedDayTime; }
            set
            {
                _selectedDayTime = value;
                NotifyPropertyChanged("SelectedDayTime");
            }
        }

        /// <summary>
        /// Manages the PCHealthTasksName 
        /// </summary>
        public string PcHealthTasksName
        {
            get
            {
                // The combined title is upper-cased using the current culture.
                return (GlobalApplicationInfo.PcHealthAppName + " "+ LocalizedMessages.GetMessage(MessagesId.UI_Tasks)).ToUpper();
            }
        }

        /// <summary>
        /// Sets the new parameters from the configuration configured in the selected day and time
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Save(SecureString password)
        {
            try
            {
                var healthCenterConfiguration = new HealthCenterConfiguration
                {
                    DayOfWeek = DayOfWeek,
                    TimeOfDay = TimeOfDay,
                    Items = Tasks.Select(item =>
                                                  {
                                                      item.ConfigurationItem.DayOfWeek = DayOfWeek;
                                                      item.ConfigurationItem.TimeOfDay = TimeOfDay;
                                                      return item.ConfigurationItem;
                                                  })
                };

                _service.Save(healthCenterConfiguration, password);
            }
            catch (CommunicationLayerException cle)
            {
                // The service reports these two status codes for a disabled service and a disabled
                // task, so each gets its own message instead of the generic save error.
                if ((int)cle.Status == -2146893812 /* Used when the service is disabled */ 
                    || (int)cle.Status == -2146893811 /* Used when the task is disabled */)
                {
                    var text = (int)cle.Status == -2146893812 ? MessagesId.UI_PCHealthTask_ServiceDisabled : MessagesId.UI_PCHealthTask_TaskDisabled;
                    MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(text), GlobalApplicationInfo.ProductName));
                    EvleviaLogger.Instance.Error(String.Format(LocalizedMessages.GetUnlocalizedMessage(text), GlobalApplicationInfo.NonLocalizedProductName));
                }
                else
                {
                    MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.UI_TaskSavingError),ProductName));
                    EvleviaLogger.Instance.Error(String.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.UI_TaskSavingError), GlobalApplicationInfo.NonLocalizedProductName));
                }
                // Every failure path writes the exception to the log and returns false; success
                // returns true.
                EvleviaLogger.Instance.Error(cle);
                return false;
            }
            catch (Exception e)
            {
                MessageBoxView.Error(String.Format(LocalizedMessages.GetMessage(MessagesId.UI_TaskSavingError), ProductName));
                EvleviaLogger.Instance.Error(String.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.UI_TaskSavingError), GlobalApplicationInfo.NonLocalizedProductName));
                EvleviaLogger.Instance.Error(e, SupportInfo.PcHealthSettingsFails);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the default configuration and shows a MessageBox if it is not available from the service
        /// </summary>
        public void RestoreDefaults()
        {
            // Defaults replace the displayed tasks and schedule, but nothing is saved until Save
            // is called.
            Configuration = _service.LoadDefaults();
            if (Configuration == null)
            {
                string text = String.Format(LocalizedMessages.GetMessage(MessagesId.UI_ConfigurationInformationUnavailable),
                    ProductName, GlobalApplicationInfo.PcHealthAppName);
                EvleviaLogger.Instance.Error(String.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.UI_ConfigurationInformationUnavailable),
                    GlobalApplicationInfo.NonLocalizedProductName, GlobalApplicationInfo.PcHealthAppName));
                // A failed load of defaults only warns, while a failed initial load shows an
                // error.
                MessageBoxView.Warn(text);
            }
        }

        /// <summary>
        /// Stops and disposes the watcher
        /// </summary>
        public void Dispose()
        {
            // The watcher is null when useWatcher was false, so disposing must check for it.
            if (_watcher != null)
            {
                _watcher.Stop();
                _watcher.Dispose();
            }
        }
    }
}
