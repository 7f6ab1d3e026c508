namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The "EnrollmentData" section of ServiceData: whether the service is configured, its
    /// credentials, the culture last chosen, and the lock state of password and remediation
    /// answer entry.
    /// </summary>
    public class EnrollmentData
    {
        public EnrollmentData()
        {
            ServiceCredentials = new ServiceCredentials();
            PasswordSessionData = new SessionData();
            RemediationAnswerSessionData = new SessionData();
        }

        public bool ServiceConfigured { get; set; }

        /// <summary>
        /// Empty (no secret set) until the service is enrolled.
        /// </summary>
        public ServiceCredentials ServiceCredentials { get; set; }

        /// <summary>
        /// Culture tag set by SwitchServiceCulture; null until one is chosen.
        /// </summary>
        public string LastKnownCulture { get; set; }

        /// <summary>
        /// Lock state of service password entry.
        /// </summary>
        public SessionData PasswordSessionData { get; set; }

        /// <summary>
        /// Lock state of remediation answer entry.
        /// </summary>
        public SessionData RemediationAnswerSessionData { get; set; }
    }
}
