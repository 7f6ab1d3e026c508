using Intel.EVLEVIA.Common.Contracts;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.EnergySaver.Service
{
    /// <summary>
    /// Proxies the call from the service dispatcher to the service worker.
    /// This proxy class only dispatches control change notifications to the service worker.
    /// </summary>
    [Export(typeof(ServicePiece))]
    internal class EnergySaverServicePiece : ServicePiece
    {
        /// <summary>
        /// Filled in by MEF after construction, so it is null until composition has finished.
        /// </summary>
        [Import]
        private IEnergySaver _energySaver;

        /// <summary>
        /// A restart only rearms the timers; the stop path disposes them, so this assumes they are
        /// still alive.
        /// </summary>
        public override void  Restart()
        {
            _energySaver.ServiceStart();
        }

        public override void Start()
        {
            _energySaver.ServiceStart();
        }

        public override void Stop()
        {
            _energySaver.ServiceStop();
        }

        public override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return _energySaver.OnPowerEvent(powerStatus);
        }
    }
}
