using System.ComponentModel.Composition;
using Intel.EVLEVIA.BackupRecover.UI.ViewModel;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Contracts;
using Intel.EVLEVIA.Common.UI.Extentions;
using Intel.EVLEVIA.Common.UI.ViewModels;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    /// <summary>
    /// The view model for the application view containing both summary and drilldown views 
    /// </summary>
    [ApplicationViewModel]
    internal class ApplicationViewModel : ApplicationViewModelBase 
    {
        /// <summary>
        /// Initializes the Allview ViewModel with the model it is presenting
        /// </summary>
        /// <param name="service">The model this view will be presenting</param>
        [ImportingConstructor]
        public ApplicationViewModel(IBackupRecover service)
        {
            // With a null service or application nothing is set, so Application, Guid and the
            // large image stay unset.
            if (null != service && null != service.Application)
            {
                Application = service.Application;

                // Change to configured as it is going to be always at _or after_ 'not configured'
                Application.Status = ApplicationStatus.Configured;

                // The image path is resolved against this assembly, not the entry assembly.
                const string format = @"/View/Images/app-icon_backup_120.png";
                service.Application.LargeImage =
                    ViewModelExtensions.SetBitmap(GetType().Assembly, format);

                // Same GUID that FileHistoryBehavior uses to filter watcher alerts.
                Guid = GlobalApplicationInfo.BackupRecoverGuid;
            }
        }

        [Import]
        public SummaryViewModel SummaryViewModel { get; set; }
    }
}
