using System.ComponentModel.Composition;

namespace Intel.EVLEVIA.PCHealthCenter.Service.WMI
{
    /// <summary>
    /// The service parts the health center's WMI classes use.
    /// </summary>
    [Export]
    public sealed class HealthCenterWmiImports
    {
        public IHealthCenter HealthCenter { get; private set; }

        [ImportingConstructor]
        public HealthCenterWmiImports(IHealthCenter healthCenter)
        {
            HealthCenter = healthCenter;
        }
    }
}
