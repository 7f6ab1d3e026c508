/*
 * Exported through MEF as a service piece; Start and Restart both call StartMonitorService on the
 * imported monitor.
 */
using Intel.EVLEVIA.Common.Contracts;
using System.ComponentModel.Composition;

namespace Intel.EVLEVIA.SoftwareMonitor.Service
{
    [Export(typeof(ServicePiece))]
    class SoftwareMonitorServicePiece : ServicePiece
    {
        /// <summary>
        /// MEF fills this during composition, which must finish before Start or Restart.
        /// </summary>
        [Import]
        ISoftwareMonitor _monitor;

        public override void Restart()
        {
            _monitor.StartMonitorService();
        }

        public override void Start()
        {
            _monitor.StartMonitorService();
        }
    }
}
