using System.Collections.Generic;
using System.Linq;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.UsbBlocker.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.Models
{
    /// <summary>
    /// The tiles of the main window as the wizard keeps them: every application, in the order the
    /// main window shows them (UiAllApplicationsData).
    /// </summary>
    public static class ApplicationsSettings
    {
        /// <summary>
        /// The saved applications in their saved order; those the order leaves out follow. With
        /// nothing saved, the main window's own applets: once a list is saved, the main window
        /// shows only the tiles it names.
        /// </summary>
        public static List<ApplicationModelBase> Load()
        {
            var data = UiAllApplicationsData.LoadOrder();
            var ordered = data.ApplicationsPriority.Where(order => order != null)
                .Select(order => data.AllApplications.FirstOrDefault(app => app != null && app.Guid == order.ApplicationGUID))
                .Where(app => app != null)
                .Distinct()
                .ToList();
            ordered.AddRange(data.AllApplications.Where(app => app != null && !ordered.Contains(app)));
            if (ordered.Count == 0)
            {
                ordered.Add(Applet(GlobalApplicationInfo.EnergySaverGuid, MessagesId.EnergySaverApplicationName));
                ordered.Add(Applet(GlobalApplicationInfo.BackupRecoverGuid, MessagesId.DataBackupAndRestoreApplicationName));
                ordered.Add(Applet(HealthCenterImpl.ApplicationId, MessagesId.PcHealthApplicationName));
                ordered.Add(Applet(UsbBlockerImpl.ApplicationId, MessagesId.UsbBlockingApplicationName));
            }
            return ordered;
        }

        private static ApplicationModelBase Applet(System.Guid guid, MessagesId name)
        {
            return new ApplicationModelBase { Guid = guid, ApplicationName = LocalizedMessages.GetMessage(name) };
        }

        /// <summary>
        /// Saves the applications, and their order as listed.
        /// </summary>
        public static void Save(IEnumerable<ApplicationModelBase> applications)
        {
            var data = UiAllApplicationsData.LoadOrder();
            data.AllApplications = applications.ToList();
            data.ApplicationsPriority = data.AllApplications.Select(app => new ApplicationPriority { ApplicationGUID = app.Guid }).ToList();
            data.SaveOrder();
        }
    }
}
