namespace Intel.EVLEVIA.Common
{
    /// <summary>
    /// How a configuration file was loaded: Success, no file yet, a bad signature (BadFile),
    /// unreadable content (CorruptedFile) or an I/O failure.
    /// </summary>
    public enum ConfigurationFileLoadStatus
    {
        Success,
        NoFile,
        MissingFile,
        BadFile,
        CorruptedFile,
        Failure
    }
}
