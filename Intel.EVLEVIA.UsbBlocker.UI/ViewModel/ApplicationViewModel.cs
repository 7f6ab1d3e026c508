/*
 * Builds the USB blocker's carousel tile through MEF: the constructor gets the shared
 * ApplicationModel, stores it, and gives it a large icon and the blocker's id. MEF then fills
 * SummaryViewModel by property import.
 */
namespace Intel.EVLEVIA.UsbBlocker.UI.ViewModel
{
    using System.ComponentModel.Composition;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.UsbBlocker.Common;

    /// <summary>
    /// The USB blocker's tile in the main window's carousel.
    /// </summary>
    [ApplicationViewModel]
    internal class ApplicationViewModel : ApplicationViewModelBase
    {
        [ImportingConstructor]
        public ApplicationViewModel(ApplicationModel application)
        {
            Application = application;
            // The icon path is resolved inside this view model's own assembly.
            application.LargeImage = GetType().Assembly.SetBitmap("/View/Images/app-icon_usb_120.png");
            Guid = UsbBlockerImpl.ApplicationId;
        }

        [Import]
        public SummaryViewModel SummaryViewModel { get; set; }
    }
}
