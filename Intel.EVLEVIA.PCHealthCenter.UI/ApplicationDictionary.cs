namespace Intel.EVLEVIA.PCHealthCenter.UI
{
    using Intel.EVLEVIA.Common.UI.Contracts;

    /// <summary>
    /// Defines the resource dictionaries contained in this assembly.
    /// </summary>
    [ApplicationResources]
    partial class ApplicationDictionary
    {
        /// <summary>
        /// Initializes a new instance of the ApplicationDictionary class.
        /// </summary>
        public ApplicationDictionary()
        {
            // Loads the merged XAML resources; the ApplicationResources attribute marks this
            // dictionary for discovery.
            this.InitializeComponent();
        }
    }
}
