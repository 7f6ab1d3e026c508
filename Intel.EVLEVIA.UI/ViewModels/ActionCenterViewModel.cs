namespace Intel.EVLEVIA.UI.ViewModels
{
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Properties;

    /// <summary>
    /// ActionCenterViewModel description
    /// </summary>
    internal class ActionCenterViewModel : ViewModelBase 
    {
        /// <summary>
        /// Initializes a new instance of the ActionCenterViewModel class
        /// </summary>
        public ActionCenterViewModel(string applicationFilterSetting)
        {
            // Instatiate the details view model
            this.DetailsViewModel = new ActionCenterDetailsViewModel(applicationFilterSetting);
        }

        /// <summary>
        /// Gets DetailsViewModel
        /// </summary>
        public ActionCenterDetailsViewModel DetailsViewModel { get; set; }

        /// <summary>
        /// The title is read from resources on each access and never changes.
        /// </summary>
        public string Title
        {
            get
            {
                return Resources.Troubleshoot_Center;
            }
        }
    }
}
