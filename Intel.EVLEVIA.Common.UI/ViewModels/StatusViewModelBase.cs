using System.Windows.Input;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// An applet's summary pane, shown when its tile is selected: a title and text, the task list
    /// once the applet is configured, and the Setup button.
    /// </summary>
    public abstract class StatusViewModelBase<TTasks> : ViewModelBase
    {
        private TTasks _tasksViewModel;
        private bool _isConfigured;
        private string _summaryTitleText;
        private string _summaryText;
        private bool _showSetupButton;
        private string _setupEditSettingsText;

        /// <summary>
        /// The view model of the task list.
        /// </summary>
        public virtual TTasks TasksViewModel
        {
            get { return _tasksViewModel; }
            set { _tasksViewModel = value; NotifyPropertyChanged("TasksViewModel"); }
        }

        /// <summary>
        /// Opens the applet's setup dialog.
        /// </summary>
        public abstract ICommand SetupCommand { get; }

        /// <summary>
        /// Whether setup needs an administrator.
        /// </summary>
        public virtual bool IsAdminRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the user is a local administrator.
        /// </summary>
        public virtual bool IsUserLocalAdmin
        {
            get { return WindowsUtils.IsUserAdmin(); }
        }

        /// <summary>
        /// Whether the Setup button can be used: no administrator needed, or the user is one.
        /// </summary>
        public bool CanRunSetup
        {
            get { return !IsAdminRequired || IsUserLocalAdmin; }
        }

        public bool IsConfigured
        {
            get { return _isConfigured; }
            set
            {
                _isConfigured = value;
                NotifyPropertyChanged("IsConfigured");
                NotifyPropertyChanged("ShowApplicationSummary");
            }
        }

        /// <summary>
        /// The task list is shown once the applet is configured; before that, only its text.
        /// </summary>
        public bool ShowApplicationSummary
        {
            get { return IsConfigured; }
        }

        public string SummaryTitleText
        {
            get { return _summaryTitleText; }
            set { _summaryTitleText = value; NotifyPropertyChanged("SummaryTitleText"); }
        }

        public string SummaryText
        {
            get { return _summaryText; }
            set { _summaryText = value; NotifyPropertyChanged("SummaryText"); }
        }

        public bool ShowSetupButton
        {
            get { return _showSetupButton; }
            set { _showSetupButton = value; NotifyPropertyChanged("ShowSetupButton"); }
        }

        /// <summary>
        /// A note next to the Setup button (e.g. that settings are still to be made).
        /// </summary>
        public string SetupEditSettingsText
        {
            get { return _setupEditSettingsText; }
            set { _setupEditSettingsText = value; NotifyPropertyChanged("SetupEditSettingsText"); }
        }
    }
}
