namespace Intel.EVLEVIA.Common
{
    /// <summary>
    /// The firmware platform the firmware manager is chosen for.
    /// </summary>
    public enum Platform
    {
        Undefined,
        Default,
        IntelCvt,
        Stubbed,
        DevSbt
    }
}
