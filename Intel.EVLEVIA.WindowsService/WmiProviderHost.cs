/*
 * Registers and unregisters every imported WMI provider in turn, catching each provider's
 * exception so one failure does not stop the rest. Providers arrive as lazy MEF exports, so
 * Register is where each provider instance first gets created.
 */
using System;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Security;
using Intel.EVLEVIA.Utils;
using System.ComponentModel.Composition;
using Logger = Intel.EVLEVIA.Utils.EvleviaLogger;

namespace Intel.EVLEVIA.WindowsService
{
    [Export(typeof(IWmiProviderHost))]
    class WmiProviderHost : IWmiProviderHost
    {
        [Import(AllowDefault = true)]
        private ILogger _logger;

        #region IWmiProviderHost Members

        /// <summary>
        /// With recomposition allowed, MEF may replace this array when the catalog changes.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        public Lazy<IWmiProvider>[] Providers { get; set; }

        public string Name { get; set; }

        public void Register()
        {           
            foreach (var Provider in Providers)
            {
                try
                {
                    Provider.Value.Register();
                    _logger.Verbose("Registered " + Provider.Value.Name);
                }
                catch (Exception ex)
                {
                    // If creating the provider threw, IsValueCreated is false, so a null name is
                    // formatted instead of touching Value again.
                    _logger.Error(ex, string.Format(SupportInfo.WMIRegisterError, Provider.IsValueCreated ? Provider.Value.Name : null));
                }
            }
        }

        public void Unregister()
        {
            foreach (var Provider in Providers)
            {
                try
                {
                    Provider.Value.Unregister();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        #endregion
    }
}
