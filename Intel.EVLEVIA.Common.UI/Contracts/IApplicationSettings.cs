namespace Intel.EVLEVIA.Common.UI.Contracts
{
    /// <summary>
    /// The main UI's settings dialog, as the applets reach it (exported by the main UI).
    /// </summary>
    public interface IApplicationSettings
    {
        /// <summary>
        /// True when the service has a password; otherwise tells the user and opens the dialog
        /// that sets one, and answers whether one was set.
        /// </summary>
        bool CheckConfiguredAndDirectToSetPasswordDialog();
    }
}
