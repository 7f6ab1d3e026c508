/*
 * Exported application model whose constructor sets the display name, the backup short description
 * from resources and a Configured status.
 */
using System.ComponentModel.Composition;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Utils;
using ApplicationModelBase = Intel.EVLEVIA.Common.Contracts.ApplicationModelBase;

namespace Intel.EVLEVIA.BackupRecover.UI
{

    /// <summary>
    /// Just provides the ApplicationModel (as required by the dashboard)
    /// </summary>
    [Export]
    class ApplicationModel : ApplicationModelBase
    {
        public ApplicationModel()
        {
            ApplicationName = Resources.Data_Backup_and_Restore_App_Name;
            ShortDescription = Resources.ApplicationModel_ApplicationModel_Backup_ShortDescription;
            // BackupRecover creates its own ApplicationModel and overwrites ShortDescription and
            // Status afterwards, so these values are only the starting ones.
            Status = ApplicationStatus.Configured;
        }
    }
}
