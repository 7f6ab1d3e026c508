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
        [Theory]
        [InlineData(TaskStatus.None)]
        [InlineData(TaskStatus.Configured)]
        [InlineData(TaskStatus.Disabled)]
        [InlineData(TaskStatus.NotConfigured)]
        [InlineData(TaskStatus.Misconfigured)]
        [InlineData(TaskStatus.PcCorrupted)]
        [InlineData(TaskStatus.Running)]
        [InlineData(TaskStatus.Failed)]
        [InlineData(TaskStatus.Incomplete)]
        [InlineData(TaskStatus.Successful)]
        [InlineData(TaskStatus.Not_Scheduled)]
        [InlineData(TaskStatus.Ignored)]
        public void EachStateTheServiceReportsHasAText(TaskStatus status)
        {
            Assert.False(string.IsNullOrEmpty(status.ToDisplayName()));
        }

    }
}
