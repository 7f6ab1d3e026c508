/*
 * Unit-tests SessionLocker on an in-memory SessionData. Saves are counted through a callback, and
 * the messages the locker posts are recorded through a RealProxy standing in for IMessages.
 * Attempt simulates one entry: it resets the session timestamp, then a right value closes the
 * session and a wrong one is reported as invalid. The tests check how many wrong values cause a
 * lock, which exception and message ids a lock produces, and when a lock ends.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.ServiceManager.Service;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using Xunit;

namespace Intel.EVLEVIA.ServiceManager.Tests
{
    /// <summary>
    /// The rules of the password and remediation-answer locks.
    /// </summary>
    public class SessionLockerTests
    {
        private readonly SessionData _data = new SessionData();
        private readonly PostedMessages _posted = new PostedMessages();
        private int _saves;

        private SessionLocker Locker(MessagesId lockMessage = MessagesId.LockServicePasswordEntry)
        {
            // The lock message id is chosen per test, while the unlock id is always
            // UnlockSevicePasswordEntry. Each save increments _saves.
            return new SessionLocker(_data, () => _saves++, lockMessage, MessagesId.UnlockSevicePasswordEntry, (IMessages)_posted.GetTransparentProxy());
        }

        private static void Attempt(SessionLocker locker, bool right, bool empty = false)
        {
            locker.ResetSessionTimeStamp(empty);
            if (right)
                locker.CloseSession();
            else
                locker.HandleInvalidFieldValue(empty);
        }

        [Fact]
        public void EmptyValuesAreNotCountedAndARightValueForgetsTheWrongOnes()
        {
            var locker = Locker();
            // Traced: wrong, empty (not counted) and wrong make a count of two. The right value
            // resets the count, two more wrong values still leave the locker unlocked, and the
            // third throws LockSession after posting the lock message.
            Attempt(locker, false);
            Attempt(locker, false, true);
            Attempt(locker, false);
            Attempt(locker, true);
            Attempt(locker, false);
            Attempt(locker, false);
            Assert.False(_data.Locked);
            var locked = Assert.Throws<EVLEVIASessionLockedException>(() => Attempt(locker, false));
            Assert.Equal(MessagesId.LockSession, locked.EventId);
            Assert.Equal((int)MessagesId.LockServicePasswordEntry, _posted.EventIds[0]);
            Assert.True(_saves > 0);
        }

        [Fact]
        public void TheRemediationAnswerLockHasItsOwnCodes()
        {
            var locker = Locker(MessagesId.LockRemediationAnswerEntry);
            Attempt(locker, false);
            Attempt(locker, false);
            Assert.Equal(MessagesId.LockRemediation, Assert.Throws<EVLEVIASessionLockedException>(() => Attempt(locker, false)).EventId);
            // Once locked, even a right answer is refused, with ClearLockedRemediationRequest as
            // the event id.
            Assert.Equal(MessagesId.ClearLockedRemediationRequest, Assert.Throws<EVLEVIASessionLockedException>(() => Attempt(locker, true)).EventId);
        }

        [Fact]
        public void ALockEndsAfterItsPeriodOrWhenTheUserLogsOff()
        {
            var locker = Locker();
            _data.Locked = true;
            // Twenty-nine minutes into a lock, the locker still throws. At thirty-one minutes,
            // resetting the timestamp unlocks it, so the lock period lies between the two.
            _data.LockTimeStamp = DateTime.Now.AddMinutes(-29);
            Assert.Equal(MessagesId.LockSession, Assert.Throws<EVLEVIASessionLockedException>(() => locker.ResetSessionTimeStamp(true)).EventId);

            _data.LockTimeStamp = DateTime.Now.AddMinutes(-31);
            locker.ResetSessionTimeStamp(false);
            Assert.False(_data.Locked);

            _data.Locked = true;
            _data.LockTimeStamp = DateTime.Now;
            // A logoff ends the lock at once. Together with the expired lock above, that makes two
            // posted unlock messages.
            locker.SystemEventsSystemSessionEnded(null, new SessionEndedEventArgs(SessionEndReasons.Logoff));
            Assert.False(_data.Locked);
            Assert.Equal(2, _posted.EventIds.FindAll(id => id == (int)MessagesId.UnlockSevicePasswordEntry).Count);
        }

        /// <summary>
        /// Records the event ids of the messages the locker posts.
        /// </summary>
        private sealed class PostedMessages : RealProxy
        {
            public readonly List<int> EventIds = new List<int>();

            public PostedMessages() : base(typeof(IMessages))
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                // Each IMessages call is recorded by its first argument as an int. The returned
                // message carries a null return value and no out arguments, so the call completes.
                var call = (IMethodCallMessage)message;
                EventIds.Add((int)call.Args[0]);
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
