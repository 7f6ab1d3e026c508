namespace Intel.EVLEVIA.UI.ViewModels
{
    using Intel.EVLEVIA.Common.UI.Properties;
    using Intel.EVLEVIA.Common.UI.ViewModels;

    /// <summary>
    /// AboutViewModel description
    /// </summary>
    internal class AboutViewModel : DialogViewViewModel<AboutDetailsViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the AboutViewModel class
        /// </summary>
        public AboutViewModel()
        {
            // Instatiate the details view model
            this.DetailsViewModel = new AboutDetailsViewModel();
            // Both constructors set the same title; only the details view model differs, so a
            // title change must be made in both places.
            this.Title = Resources.About;
        }

        /// <summary>
        /// Initializes a new instance of the AboutViewModel class
        /// </summary>
        /// <param name="useCustomProductName">Flag to indicate whether the custom branding product name is in use or not</param>
        public AboutViewModel(bool useCustomProductName)
        {
            // Instatiate the details view model
            this.DetailsViewModel = new AboutDetailsViewModel
            {
                UseCustomProductName = useCustomProductName
            };
            // The branding flag is set in the initializer so the details view model sees it before
            // anything reads it.
            this.Title = Resources.About;
        }
    }
}
