namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The "UpdateData" section of ServiceData: the software update check's state.
    /// </summary>
    public class UpdateData
    {
        public bool UpdateAvailable { get; set; }

        /// <summary>
        /// Set once the licence was accepted; automatic update checks run only after that.
        /// </summary>
        public bool AutoUpdateEnableByAcceptingLicense { get; set; }

        /// <summary>
        /// Time of the last check, written and parsed with the invariant culture; null or empty
        /// when never checked.
        /// </summary>
        public string LastCheckForUpdate { get; set; }
    }
}
