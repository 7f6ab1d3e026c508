using System.ComponentModel.Composition;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.Service.WMI
{
    /// <summary>
    /// The service parts the USB blocker's WMI class uses.
    /// </summary>
    [Export]
    public sealed class UsbBlockerWmiImports
    {
        public IUsbBlocker UsbBlocker { get; private set; }

        [ImportingConstructor]
        public UsbBlockerWmiImports(IUsbBlocker usbBlocker)
        {
            UsbBlocker = usbBlocker;
        }
    }
}
