using System.ServiceProcess;

namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// A part of the Windows service that the service host starts, stops and tells of power events.
    /// </summary>
    public abstract class ServicePiece
    {
        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        public virtual void Restart()
        {
        }

        /// <summary>
        /// Returns true when the piece handled the power event.
        /// </summary>
        public virtual bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return false;
        }
    }
}
