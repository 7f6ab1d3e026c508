using System.Collections.Generic;
using System.Linq;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.Models
{
    /// <summary>
    /// The tiles of the main window as the wizard keeps them: every application, in the order the
    /// main window shows them (UiAllApplicationsData).
    /// </summary>
    public static class ApplicationsSettings
    {
        /// <summary>
        /// The saved applications in their saved order; those the order leaves out follow.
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
            return ordered;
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
