using System;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    /// <summary>
    /// Locks the entry of a secret (the service password or the remediation answer) after too many
    /// wrong values. The state is kept in the configuration file, so a lock survives a restart.
    /// A lock ends when its period has passed or when the user logs off; a further attempt while
    /// locked starts the period again. An empty value is not counted as a wrong one.
    /// </summary>
    internal sealed class SessionLocker
    {
        private const int MaxInvalidValues = 3;
        private static readonly TimeSpan LockPeriod = TimeSpan.FromMinutes(30);

        private readonly SessionData _data;
        private readonly Action _save;
        private readonly MessagesId _lockMessage;
        private readonly MessagesId _unlockMessage;
        private readonly IMessages _messages;
        private readonly MessagesId _lockedId;
        private readonly MessagesId _requestClearedId;

        public SessionLocker(SessionData data, Action save, MessagesId lockMessage, MessagesId unlockMessage, IMessages messages)
        {
            _data = data;
            _save = save;
            _lockMessage = lockMessage;
            _unlockMessage = unlockMessage;
            _messages = messages;
            var password = lockMessage == MessagesId.LockServicePasswordEntry;
            _lockedId = password ? MessagesId.LockSession : MessagesId.LockRemediation;
            _requestClearedId = password ? MessagesId.ClearLockedSessionRequest : MessagesId.ClearLockedRemediationRequest;
        }

        /// <summary>
        /// Called before a value is checked: ends a lock whose period has passed, and refuses the
        /// check while the entry is locked.
        /// </summary>
        public void ResetSessionTimeStamp(bool reset)
        {
            var now = DateTime.Now;
            if (!_data.Locked)
            {
                if (now - _data.LastFailedAttemptTimeStamp >= LockPeriod)
                    _data.FailedAttempts = 0;
                _data.SessionTimeStamp = now;
                return;
            }

            if (now - _data.LockTimeStamp >= LockPeriod)
            {
                Unlock();
                _data.SessionTimeStamp = now;
                return;
            }

            if (reset)
                throw new EVLEVIASessionLockedException(_lockedId);

            _data.LockTimeStamp = now;
            _save();
            throw new EVLEVIASessionLockedException(_requestClearedId);
        }

        /// <summary>
        /// A right value: the wrong ones counted so far are forgotten.
        /// </summary>
        public void CloseSession()
        {
            if (_data.FailedAttempts == 0)
                return;
            _data.FailedAttempts = 0;
            _save();
        }

        /// <summary>
        /// A wrong value: counted, and at the limit the entry is locked.
        /// </summary>
        public void HandleInvalidFieldValue(bool reset)
        {
            if (reset)
                return;
            _data.FailedAttempts++;
            _data.LastFailedAttemptTimeStamp = DateTime.Now;
            if (_data.FailedAttempts < MaxInvalidValues)
            {
                _save();
                return;
            }

            _data.Locked = true;
            _data.LockTimeStamp = DateTime.Now;
            _data.LockCount++;
            _save();
            _messages.AddMessageWithProductNameAsTitle(_lockMessage, MessagesId.Empty, SeverityLevel.Warning, SeverityLevel.Warning);
            throw new EVLEVIASessionLockedException(_lockedId);
        }

        /// <summary>
        /// The user logged off: the lock ends.
        /// </summary>
        public void SystemEventsSystemSessionEnded(object sender, SessionEndedEventArgs e)
        {
            lock (this)
            {
                if (_data.Locked)
                    Unlock();
            }
        }

        private void Unlock()
        {
            _data.Reset();
            _save();
            _messages.AddMessageWithProductNameAsTitle(_unlockMessage, MessagesId.Empty, SeverityLevel.Info, SeverityLevel.Info);
        }
    }
}
