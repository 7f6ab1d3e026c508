using System.ComponentModel.Composition;

namespace Intel.EVLEVIA.SoftwareMonitor.Service.WMI
{
    /// <summary>
    /// The service parts the software monitor's WMI class uses, imported as one part.
    /// </summary>
    [Export]
    public sealed class SoftwareMonitorWmiImports
    {
        public ISoftwareMonitor SoftwareMonitor { get; private set; }

        [ImportingConstructor]
        public SoftwareMonitorWmiImports(ISoftwareMonitor softwareMonitor)
        {
            SoftwareMonitor = softwareMonitor;
        }
    }
}
