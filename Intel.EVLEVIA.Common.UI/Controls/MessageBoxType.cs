namespace Intel.EVLEVIA.Common.UI.Controls
{
    /// <summary>
    /// The buttons a message box shows when the caller names none.
    /// </summary>
    public enum MessageBoxType
    {
        Ok,
        OkCancel,
        YesNo
    }
}
