namespace Intel.EVLEVIA.EnergySaver.UI.ViewModel
{
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using Common;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using View;
    using Microsoft.Win32;

    /// <summary>
    /// The control view model for Energy Saver.
    /// </summary>
    [ApplicationViewModel]
    internal class ApplicationViewModel : ApplicationViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewModel"/> class.
        /// </summary>
        /// <param name="service">The data service.</param>
        /// <param name="application">The application model.</param>
        [ImportingConstructor]
        public ApplicationViewModel(IEnergySaverService service, ApplicationModel application)
        {
            // Composed by MEF with the shared application model. The large image is set on that
            // model, so every holder of it sees the same icon.
            this.Application = application;
            application.LargeImage = this.GetType().Assembly.SetBitmap("/View/Images/app-icon_energy_120.png");
            // Identifies this application by the fixed energy saver GUID from the global
            // application info.
            this.Guid = GlobalApplicationInfo.EnergySaverGuid;
        }

        /// <summary>
        /// Gets or sets the summary view model.
        /// </summary>
        [Import]
        public SummaryViewModel SummaryViewModel { get; set; }
    }
}
