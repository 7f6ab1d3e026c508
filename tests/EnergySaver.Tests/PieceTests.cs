/*
 * Builds the energy saver piece in this process with recording proxies and one active schedule
 * entry for today. It then calls the piece's time-change and power-event handlers directly. The
 * wake and sleep timers are checked through the log lines the piece writes, which Lines rebuilds
 * from the recorded Log calls, and the resume is checked through the last message posted. The
 * piece is stopped in finally, so it stops even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceProcess;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.EnergySaver.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Utils;
using Xunit;
using Piece = Intel.EVLEVIA.EnergySaver.Service.EnergySaver;

namespace Intel.EVLEVIA.EnergySaver.Tests
{
    /// <summary>
    /// What the piece does on a time change and on a resume. Neither reaches the service here (Mono
    /// raises no SystemEvents.TimeChanged, mono-service sends no power events), so the piece is
    /// built in this process.
    /// </summary>
    public class PieceTests
    {
        [Fact]
        public void ATimeChangeArmsTheTimersAgainAndAResumeSetsTheStatusBackToGood()
        {
            var now = DateTime.Now;
            // Whole minutes since midnight, e.g. 14:37:52 gives 877. The entry's wake time is
            // therefore 120 minutes and its sleep time 180 minutes from now, to the minute.
            var minute = Math.Floor((now - now.Date).TotalMinutes);
            var data = new EnergySaverData { ConfigurationStatus = ConfigurationStatus.Active };
            data.TasksData.Add(new EnergySaverDataItem { DayOfWeek = now.DayOfWeek, IsSelected = true, WakeTimeOfDayInMinutes = minute + 120, SleepTimeOfDayInMinutes = minute + 180 });
            var logger = new Recorder<ILogger>();
            var messages = new Recorder<IMessages>();
            // ServiceConfigured answers true, and any other credentials call is answered with a
            // new ServiceCredentials.
            var credentials = new Recorder<IServiceCredentials>(call => call.MethodName == "get_ServiceConfigured" ? (object)true : new ServiceCredentials());
            var piece = new Piece(data, messages.Proxy, logger.Proxy, credentials.Proxy, new Recorder<IPowerManagement>().Proxy, new Recorder<IServiceData>().Proxy);
            try
            {
                // Construction alone logs no wake timer, so the line checked next must come from
                // OnTimeChange.
                Assert.DoesNotContain(Lines(logger), line => line.StartsWith("Setting wake timer"));
                piece.OnTimeChange(null, EventArgs.Empty);
                Assert.Contains("Setting wake timer expiration: " + EnergySaverTests.At(now.Date.AddMinutes(minute + 120)) + ".", Lines(logger));
                // The sleep line is matched by its end at minute + 165, which is 45 minutes before
                // the sleep time, because the part before it holds a seconds figure the test does
                // not fix.
                Assert.Contains(Lines(logger), line => line.EndsWith("seconds): " + EnergySaverTests.At(now.Date.AddMinutes(minute + 165)) + "."));

                // A resume returns true and posts a message for this application whose fifth
                // argument is severity Good.
                Assert.True(piece.OnPowerEvent(PowerBroadcastStatus.ResumeSuspend));
                var posted = messages.Calls.Last();
                Assert.Equal(EnergySaverImpl.ApplicationId, posted.Args[0]);
                Assert.Equal(SeverityLevel.Good, posted.Args[4]);
            }
            finally
            {
                piece.ServiceStop();
            }
        }

        private static List<string> Lines(Recorder<ILogger> logger)
        {
            // Keeps the Log calls whose second argument is a format string and fills it with the
            // third argument as the format array, giving the text as it would be written.
            return logger.Calls.Where(call => call.MethodName == "Log" && call.Args[1] is string)
                         .Select(call => string.Format((string)call.Args[1], (object[])call.Args[2])).ToList();
        }

        /// <summary>
        /// Records the calls made on an interface; answers them with the given function or with
        /// the return type's default.
        /// </summary>
        private sealed class Recorder<T> : RealProxy
        {
            /// <summary>
            /// The test reads this list directly, and additions take its lock because calls may
            /// come from other threads.
            /// </summary>
            public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();
            private readonly Func<IMethodCallMessage, object> _answer;

            public Recorder(Func<IMethodCallMessage, object> answer = null) : base(typeof(T))
            {
                _answer = answer;
            }

            public T Proxy
            {
                get { return (T)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                lock (Calls)
                    Calls.Add(call);
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                var result = _answer != null ? _answer(call) : null;
                // A null answer for a value return type becomes that type's default, because null
                // cannot stand for a value-type result.
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
