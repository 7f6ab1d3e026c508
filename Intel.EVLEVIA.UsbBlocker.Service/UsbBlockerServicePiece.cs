using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.UsbBlocker.Common;

namespace Intel.EVLEVIA.UsbBlocker.Service
{
    /// <summary>
    /// Starts the USB blocker with the service and stops it with the service.
    /// </summary>
    [Export(typeof(ServicePiece))]
    internal class UsbBlockerServicePiece : ServicePiece
    {
        /// <summary>
        /// Set by MEF composition (UsbProcessing).
        /// </summary>
        [Import]
        private IUsbBlocker _usbBlocker;

        public override void Start()
        {
            _usbBlocker.StartUsbBlocker();
        }

        public override void Stop()
        {
            _usbBlocker.StopUsbBlocker();
        }
    }
}
