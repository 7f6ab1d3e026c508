using System;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// Persisted lock state of one secret entry (the service password or the remediation answer):
    /// what SessionLocker counts and checks. Plain fields only; SessionLocker holds the rules.
    /// DateTime.MinValue means "never".
    /// </summary>
    public class SessionData
    {
        public SessionData()
        {
            Reset();
        }

        /// <summary>
        /// Wrong entries since the last correct one or the last unlock.
        /// </summary>
        public int FailedAttempts { get; set; }

        /// <summary>
        /// Time of the last wrong entry.
        /// </summary>
        public DateTime LastFailedAttemptTimeStamp { get; set; }

        /// <summary>
        /// True while entries are refused.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// When the current lock started.
        /// </summary>
        public DateTime LockTimeStamp { get; set; }

        /// <summary>
        /// Locks in a row without a correct entry between them, for a lock that grows longer.
        /// </summary>
        public int LockCount { get; set; }

        /// <summary>
        /// When the current entry session started.
        /// </summary>
        public DateTime SessionTimeStamp { get; set; }

        /// <summary>
        /// Back to the unlocked state with no failed entries.
        /// </summary>
        public void Reset()
        {
            FailedAttempts = 0;
            LastFailedAttemptTimeStamp = DateTime.MinValue;
            Locked = false;
            LockTimeStamp = DateTime.MinValue;
            LockCount = 0;
            SessionTimeStamp = DateTime.MinValue;
        }
    }
}
