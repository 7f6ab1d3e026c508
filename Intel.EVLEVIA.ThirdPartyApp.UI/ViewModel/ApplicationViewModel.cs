using Intel.EVLEVIA.Common.UI.ViewModels;

namespace Intel.EVLEVIA.ThirdPartyApp.UI.ViewModel
{
    /// <summary>
    /// The carousel tile of a third-party application. The main window builds one per admitted
    /// application (not MEF: the list comes from the service and the OEM data at run time).
    /// </summary>
    public class ApplicationViewModel : ApplicationViewModelBase
    {
        private SummaryViewModel _summaryViewModel;

        public ApplicationViewModel(ApplicationModel application)
        {
            Application = application;
            Guid = application.Guid;
        }

        /// <summary>
        /// The pane shown when the tile is selected.
        /// </summary>
        public SummaryViewModel SummaryViewModel
        {
            get { return _summaryViewModel; }
            set { _summaryViewModel = value; NotifyPropertyChanged("SummaryViewModel"); }
        }
    }
}
