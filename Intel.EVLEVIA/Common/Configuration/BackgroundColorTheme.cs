namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// The background of the front ends as the OEM chose it (UiSettingsData).
    /// </summary>
    public enum BackgroundColorTheme
    {
        Light,
        Dark
    }
}
