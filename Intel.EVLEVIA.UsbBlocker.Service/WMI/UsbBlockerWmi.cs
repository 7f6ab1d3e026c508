using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.UsbBlocker.Service.WMI
{
    /// <summary>
    /// WMI provider of the USB blocker's class (EVLEVIA_UsbBlocker).
    /// </summary>
    [Export(typeof(IWmiProvider))]
    public class UsbBlockerWmi : WmiProviderBase
    {
        public override string Name
        {
            get { return "UsbBlocker"; }
        }
    }
}
