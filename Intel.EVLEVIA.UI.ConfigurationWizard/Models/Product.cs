namespace Intel.EVLEVIA.UI.ConfigurationWizard.Models
{
    /// <summary>
    /// Which wizard is running; the host sets it before the wizard loads.
    /// </summary>
    public enum Product
    {
        OEMWizard
    }
}
