namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The "WindowsPowerManagementData" section of ServiceData. No code reads or writes a member
    /// of it; it stays so files that hold the element keep loading.
    /// </summary>
    public class WindowsPowerManagementData
    {
    }
}
