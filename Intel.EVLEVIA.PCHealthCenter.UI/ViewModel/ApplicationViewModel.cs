/*
 * Builds the health center's tile for the main window's carousel. MEF supplies the health center
 * service; the tile takes its application model from it, sets the large icon from this assembly's
 * resources, and uses the PC health id as its Guid.
 */
namespace Intel.EVLEVIA.PCHealthCenter.UI.ViewModel
{
    using System.ComponentModel.Composition;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.PCHealthCenter.Common;

    /// <summary>
    /// The PC health center's tile in the main window's carousel.
    /// </summary>
    [ApplicationViewModel]
    internal class ApplicationViewModel : ApplicationViewModelBase
    {
        [ImportingConstructor]
        public ApplicationViewModel(IHealthCenterService service)
        {
            Application = service.Application;
            Application.LargeImage = GetType().Assembly.SetBitmap("/View/Images/app-icon_health_120.png");
            Guid = Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId;
        }

        /// <summary>
        /// MEF sets this after construction, so it is still null inside the constructor.
        /// </summary>
        [Import]
        public SummaryViewModel SummaryViewModel { get; set; }
    }
}
