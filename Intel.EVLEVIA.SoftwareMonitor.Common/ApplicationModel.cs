using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.SoftwareMonitor.Common {
    /// <summary>
    /// This is the class for Software monitor application model 
    /// </summary>
    [Export]
    internal class ApplicationModel : ApplicationModelBase {
        public ApplicationModel() {
            ApplicationName = Resources.Software_Monitor;
            // The switch text is a fixed literal rather than a resource, so it stays the same in
            // every language the display name is translated into.
            CommandLineIdentifier = "SWMonitor";
            ShortDescription = Resources.swiNFOtEXT;
            Status = ApplicationStatus.Enabled;
        }
    }
}
