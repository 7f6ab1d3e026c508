namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// The state an application's tile shows. The last three follow the severity of the
    /// application's messages (ViewModelBase.SeverityToStatusConverter in the UI library).
    /// </summary>
    public enum ApplicationStatus
    {
        Normal,
        Configured,
        Enabled,
        NotApplicable,
        Getting_Status,
        Warning,
        Error,
        Critical
    }
}
