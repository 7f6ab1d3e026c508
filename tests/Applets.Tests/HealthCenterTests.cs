/*
 * Checks that each listed task status gets a non-empty display text from ToDisplayName.
 */
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.PCHealthCenter.UI.ViewModel;
using Xunit;

namespace Intel.EVLEVIA.Applets.Tests
{
    /// <summary>
    /// The health center's task list names each state the service reports for a task
    /// (EVLEVIA_HealthCenterTasks.Status).
    /// </summary>
    public class HealthCenterTests
    {
        [Fact]
        public void EachStateTheServiceReportsHasAText()
        {
            // The statuses are listed by hand, so one added to TaskStatus goes unchecked until
            // listed here.
            foreach (var status in new[] { TaskStatus.None, TaskStatus.Configured, TaskStatus.Disabled, TaskStatus.NotConfigured,
                                           TaskStatus.Misconfigured, TaskStatus.PcCorrupted, TaskStatus.Running, TaskStatus.Failed,
                                           TaskStatus.Incomplete, TaskStatus.Successful, TaskStatus.Not_Scheduled, TaskStatus.Ignored })
            {
                // The first status with a null or empty text fails the test and stops the loop.
                Assert.False(string.IsNullOrEmpty(status.ToDisplayName()));
            }
        }

    }
}
