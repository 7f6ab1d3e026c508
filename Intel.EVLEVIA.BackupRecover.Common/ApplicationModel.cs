/*
 * Fills the shared application model base with the backup-and-restore app's resource-based name
 * and short description, and starts it in the not-applicable status.
 */
using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.BackupRecover.Common
{
    /// <summary>
    /// MEF exports this class under its own type, so composition can supply it wherever
    /// ApplicationModel is imported.
    /// </summary>
    [Export]
    class ApplicationModel : ApplicationModelBase
    {
        public ApplicationModel()
        {
            this.ApplicationName = Resources.Data_Backup_and_Restore_App_Name;
            this.ShortDescription = Resources.ApplicationModel_ApplicationModel_Backup_ShortDescription;
            this.Status = ApplicationStatus.NotApplicable;            
        }
    }
}
