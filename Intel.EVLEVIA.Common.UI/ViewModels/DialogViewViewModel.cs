namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// A dialog: its title and the view model of its content.
    /// </summary>
    public class DialogViewViewModel<TDetails> : ViewModelBase
    {
        private string _title;
        private TDetails _detailsViewModel;

        public string Title
        {
            get { return _title; }
            set { _title = value; NotifyPropertyChanged("Title"); }
        }

        public TDetails DetailsViewModel
        {
            get { return _detailsViewModel; }
            set { _detailsViewModel = value; NotifyPropertyChanged("DetailsViewModel"); }
        }
    }
}
