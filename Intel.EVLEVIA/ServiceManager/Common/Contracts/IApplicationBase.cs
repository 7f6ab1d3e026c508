namespace Intel.EVLEVIA.ServiceManager.Common.Contracts
{
    /// <summary>
    /// A feature of the service that has a display name.
    /// </summary>
    public interface IApplicationBase
    {
        string Name { get; }
    }
}
