using System.ComponentModel.Composition;

namespace Intel.EVLEVIA.EnergySaver.Service.WMI
{
    /// <summary>A class that is exported to be used for data transfer from the service to the WMI provider</summary>
    [Export]
    public sealed class EnergySaverWmiImports
    {
        /// <summary>Gets the IEnergySaver instance</summary>
        /// <value>IEnergySaver instance</value>
        public IEnergySaver EnergySaver { get; private set; }

        /// <summary>
        /// MEF supplies the same exported IEnergySaver instance that the service uses.
        /// </summary>
        [ImportingConstructor]
        public EnergySaverWmiImports(IEnergySaver energySaver)
        {
            EnergySaver = energySaver;
        }
    }
}
