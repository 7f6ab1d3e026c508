using System.Management.Instrumentation;

namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// A WMI provider that the service registers at start and unregisters at stop.
    /// </summary>
    public interface IWmiProvider
    {
        string Name { get; }
        void Register();
        void Unregister();
    }

    /// <summary>
    /// Publishes the WMI classes of the derived class's assembly.
    /// </summary>
    public abstract class WmiProviderBase : IWmiProvider
    {
        public abstract string Name { get; }

        public void Register()
        {
            InstrumentationManager.RegisterAssembly(GetType().Assembly);
        }

        public void Unregister()
        {
            InstrumentationManager.UnregisterAssembly(GetType().Assembly);
        }
    }
}
