using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// An applet's setup dialog: titles, an information pane, the details being edited and the
    /// Save, Cancel and Restore defaults buttons. The commands get the dialog window.
    /// </summary>
    public abstract class SetupViewModelBase<TDetails> : ViewModelBase
    {
        private TDetails _detailsViewModel;
        private string _setupTitle;
        private string _setupSubTitle1;
        private string _setupSubTitle2;
        private string _setupInformation;
        private object _setupInformationViewModel;
        private BitmapImage _appletIcon;
        private bool _saveEnabled = true;
        private bool _saveIsVisible = true;
        private bool _restoreDefaultsIsVisible;
        private bool _cancelEnabled = true;

        public TDetails DetailsViewModel
        {
            get { return _detailsViewModel; }
            set { _detailsViewModel = value; NotifyPropertyChanged("DetailsViewModel"); }
        }

        public string SetupTitle
        {
            get { return _setupTitle; }
            set { _setupTitle = value; NotifyPropertyChanged("SetupTitle"); }
        }

        public string SetupSubTitle1
        {
            get { return _setupSubTitle1; }
            set { _setupSubTitle1 = value; NotifyPropertyChanged("SetupSubTitle1"); }
        }

        public string SetupSubTitle2
        {
            get { return _setupSubTitle2; }
            set { _setupSubTitle2 = value; NotifyPropertyChanged("SetupSubTitle2"); }
        }

        /// <summary>
        /// The text of the information pane.
        /// </summary>
        public string SetupInformation
        {
            get { return _setupInformation; }
            set { _setupInformation = value; NotifyPropertyChanged("SetupInformation"); }
        }

        /// <summary>
        /// A view model shown in the information pane below its text (through its template).
        /// </summary>
        public object SetupInformationViewModel
        {
            get { return _setupInformationViewModel; }
            set { _setupInformationViewModel = value; NotifyPropertyChanged("SetupInformationViewModel"); }
        }

        public BitmapImage AppletIcon
        {
            get { return _appletIcon; }
            set { _appletIcon = value; NotifyPropertyChanged("AppletIcon"); }
        }

        public bool SaveEnabled
        {
            get { return _saveEnabled; }
            set { _saveEnabled = value; NotifyPropertyChanged("SaveEnabled"); }
        }

        public bool SaveIsVisible
        {
            get { return _saveIsVisible; }
            set { _saveIsVisible = value; NotifyPropertyChanged("SaveIsVisible"); }
        }

        public bool RestoreDefaultsIsVisible
        {
            get { return _restoreDefaultsIsVisible; }
            set { _restoreDefaultsIsVisible = value; NotifyPropertyChanged("RestoreDefaultsIsVisible"); }
        }

        public bool CancelEnabled
        {
            get { return _cancelEnabled; }
            set { _cancelEnabled = value; NotifyPropertyChanged("CancelEnabled"); }
        }

        /// <summary>
        /// Saves the details; its parameter is the dialog window, which it closes on success.
        /// </summary>
        public abstract ICommand SaveCommand { get; }

        /// <summary>
        /// Puts the default values back in the details (without saving); null when there is none.
        /// </summary>
        public abstract ICommand RestoreDefaultsCommand { get; }
    }
}
