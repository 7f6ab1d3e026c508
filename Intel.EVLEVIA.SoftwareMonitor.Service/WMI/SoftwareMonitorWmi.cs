using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.SoftwareMonitor.Service.WMI
{
    /// <summary>
    /// WMI provider of the software monitor's class EVLEVIA_MonitoredSoftware.
    /// </summary>
    [Export(typeof(IWmiProvider))]
    public class SoftwareMonitorWmi : WmiProviderBase
    {
        public override string Name
        {
            get { return "SoftwareMonitor"; }
        }
    }
}
