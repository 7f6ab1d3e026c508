using System;
using System.ServiceProcess;
using System.Collections.Generic;
using Intel.EVLEVIA.Common;
using System.Collections;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.Configuration;

namespace Intel.EVLEVIA.WindowsService
{
    /// <summary>
    /// Services and power notifications for the hosted modules.
    /// </summary>
    internal interface IServiceHost
    {
        IEnumerable<ServicePiece> Services { get; set; }
        void Start();     
        void Stop();
        //Power notification handler. Can return true to indicate the power event has been handled.
        bool OnPowerEvent(PowerBroadcastStatus powerStatus);
    }

    internal interface IWmiProviderHost
    {
        /// <summary>
        /// Lazy delays building each provider until Register or Unregister reads it.
        /// </summary>
        Lazy<IWmiProvider>[] Providers { get; set; }
        void Register();
        void Unregister();
    }
}
