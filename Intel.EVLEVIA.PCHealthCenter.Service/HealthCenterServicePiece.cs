using System.ComponentModel.Composition;
using System.ServiceProcess;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.PCHealthCenter.Service
{
    /// <summary>
    /// Starts and stops the health center with the service and passes power events on to it.
    /// </summary>
    [Export(typeof(ServicePiece))]
    internal class HealthCenterServicePiece : ServicePiece
    {
        [Import]
        private IHealthCenter _healthCenter;

        public override void Start()
        {
            _healthCenter.HealthCenterStart();
        }

        public override void Restart()
        {
            _healthCenter.HealthCenterStart();
        }

        public override void Stop()
        {
            _healthCenter.HealthCenterStop();
        }

        public override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return _healthCenter.OnPowerEvent(powerStatus);
        }
    }
}
