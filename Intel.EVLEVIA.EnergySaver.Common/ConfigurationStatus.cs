namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// Whether the energy saver is configured; stored in EnergySaverData and sent over WMI as an
    /// int, so the values are fixed.
    /// </summary>
    public enum ConfigurationStatus
    {
        NotConfigured = 0,
        Active = 1
    }
}
