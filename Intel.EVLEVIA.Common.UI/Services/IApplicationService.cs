namespace Intel.EVLEVIA.Common.UI.Services
{
    /// <summary>
    /// The contract under which the main UI's application object exports itself to its parts.
    /// </summary>
    public interface IApplicationService
    {
    }
}
