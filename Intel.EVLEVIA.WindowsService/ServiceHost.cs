/*
 * Runs every ServicePiece that MEF supplies as one unit for the Windows service. Start starts the
 * pieces in enumeration order, Stop stops them in reverse, and OnPowerEvent gives each power event
 * to all of them. In each loop a piece's exception is logged through the imported logger and the
 * loop goes on to the next piece.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceProcess;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.WindowsService
{
    /// <summary>
    /// Starts and stops every exported service piece and passes power events on to them.
    /// </summary>
    [Export(typeof(IServiceHost))]
    class ServiceHost : IServiceHost
    {
        [Import]
        private ILogger _logger;

        /// <summary>
        /// MEF fills this from every ServicePiece export. The order it yields sets the start order,
        /// and reversed, the stop order.
        /// </summary>
        [ImportMany]
        public IEnumerable<ServicePiece> Services { get; set; }

        public void Start()
        {
            // Each piece starts in its own try, so one failing piece does not keep the others from starting.
            foreach (var piece in Services)
            {
                try
                {
                    piece.Start();
                    _logger.Info("Started " + piece.GetType().FullName);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Start failed: " + piece.GetType().FullName);
                }
            }
        }

        public void Stop()
        {
            // Reverse buffers the sequence and yields it backward, so the piece started last is
            // stopped first.
            foreach (var piece in Services.Reverse())
            {
                try
                {
                    piece.Stop();
                    _logger.Info("Stopped " + piece.GetType().FullName);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Stop failed: " + piece.GetType().FullName);
                }
            }
        }

        public bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            var handled = false;
            foreach (var piece in Services)
            {
                try
                {
                    // The non-short-circuit |= still calls every piece after one returns true. The
                    // result is true if any piece handled the event, and a piece that throws
                    // counts as not handling it.
                    handled |= piece.OnPowerEvent(powerStatus);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
            return handled;
        }
    }
}
