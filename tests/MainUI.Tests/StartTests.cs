using System;
using System.Threading.Tasks;
using Intel.EVLEVIA.Utils;
using Xunit;

namespace Intel.EVLEVIA.UI.Tests
{
    /// <summary>
    /// The start of the main application: one instance per user, whose command line a second
    /// start hands on, service calls that start the service and try again once, and the licence
    /// term that stops the start.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void SecondStartHandsItsCommandLineToTheFirst()
        {
            Assert.False(MultipleInstanceChecker.IsMultipleInstanceRunning());
            Assert.True(MultipleInstanceChecker.IsMultipleInstanceRunning());

            var received = Task.Run(() => MultipleInstanceChecker.ReadSingleInstanceMessage());
            var args = new[] { "-startapplication", "Energy Saver", "-lang", "de-DE" };
            MultipleInstanceChecker.SendSingleInstanceMessage(args);

            Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(args, received.Result);
        }

        [Fact]
        public void ServiceCallIsTriedOnceMoreAfterStartingTheService()
        {
            int calls = 0;
            Assert.Equal(2, EvleviaServiceController.ServiceRestarter(() =>
            {
                if (++calls == 1)
                    throw new InvalidOperationException("service down");
                return calls;
            }));

            Assert.Throws<InvalidOperationException>(() =>
                EvleviaServiceController.ServiceGetInstancesRestarter<int>(() => { throw new InvalidOperationException("still down"); }));
        }

        [Fact]
        public void WithNoRecordedTermTheProductIsExpired()
        {
            Assert.True(Conditions.IsExpired());
        }
    }
}
