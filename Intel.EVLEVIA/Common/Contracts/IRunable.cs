namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// Something the program's start runs: a bootstrapper, the Windows service, the application.
    /// </summary>
    public interface IRunable
    {
        void Run();
    }
}
