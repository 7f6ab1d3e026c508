namespace Intel.EVLEVIA.UI.ViewModels
{
    using Intel.EVLEVIA.Common.UI;

    /// <summary>
    /// AlertCenterViewModel description
    /// </summary>
    internal class AlertCenterViewModel : ViewModelBase 
    {
        /// <summary>
        /// Initializes a new instance of the AlertCenterViewModel class
        /// </summary>
        public AlertCenterViewModel(string applicationFilterSetting)
        {
            // Instatiate the details view model
            this.DetailsViewModel = new AlertCenterDetailsViewModel(applicationFilterSetting);
        }

        /// <summary>
        /// Gets DetailsViewModel
        /// </summary>
        public AlertCenterDetailsViewModel DetailsViewModel { get; set; }


        /// <summary>
        /// The title is read from resources on each access and never changes.
        /// </summary>
        public string Title { get { return Intel.EVLEVIA.Common.UI.Properties.Resources.AlertCenterViewModel_Title_Alert_Center; } }
    }
}
