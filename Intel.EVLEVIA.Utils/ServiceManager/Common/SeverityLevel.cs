namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Severity of a message or of an application's state, ordered from none to critical.
    /// None, Normal, Warning and Error keep 0 to 3, the values of the ISV SDK's MessageSeverityLevel.
    /// The other names are the same levels under the names the callers use.
    /// </summary>
    public enum SeverityLevel
    {
        None = 0,
        Undefined = None,
        Off = None,
        Unknown = None,
        Normal = 1,
        Good = Normal,
        Success = Normal,
        EvleviaOk = Normal,
        Info = Normal,
        Information = Normal,
        Informational = Normal,
        EvleviaInformation = Normal,
        Warning = 2,
        NonCritical = Warning,
        Error = 3,
        Erroneous = Error,
        Critical = 4
    }
}
