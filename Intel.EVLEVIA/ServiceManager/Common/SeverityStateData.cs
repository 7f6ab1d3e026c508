namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Stored state of one severity bookkeeper entry: its level and whether the user ignores it.
    /// </summary>
    public class SeverityStateData
    {
        public SeverityStateData()
        {
        }

        public SeverityStateData(SeverityLevel severityLevel, bool ignore)
        {
            SeverityLevel = severityLevel;
            Ignore = ignore;
        }

        public SeverityLevel SeverityLevel { get; set; }

        public bool Ignore { get; set; }
    }
}
