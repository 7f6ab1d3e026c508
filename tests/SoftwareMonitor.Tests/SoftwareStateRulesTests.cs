using System;
using System.Diagnostics;
using System.ServiceProcess;
using Intel.EVLEVIA.SoftwareMonitor.Common;
using Xunit;

namespace Intel.EVLEVIA.SoftwareMonitor.Tests
{
    /// <summary>
    /// How the monitor reads the state of a service or a process.
    /// </summary>
    public sealed class SoftwareStateRulesTests
    {
        [Fact]
        public void AServiceStatusIsTheStateOfTheSameName()
        {
            foreach (ServiceControllerStatus status in Enum.GetValues(typeof(ServiceControllerStatus)))
                Assert.Equal(status.ToString(), SoftwareMonitorUtils.ConvertServiceStatusToSoftwareToMonitorState(status).ToString());
        }

        [Fact]
        public void ARunningProcessIsRunningAndAnEndedOneIsKilled()
        {
            using (var process = Process.Start("sleep", "30"))
            {
                Assert.Equal(SoftwareState.Running, SoftwareMonitorUtils.AnalyzeProcessStateAccordingToItsThreads(process));
                process.Kill();
                process.WaitForExit();
                Assert.Equal(SoftwareState.Kill, SoftwareMonitorUtils.AnalyzeProcessStateAccordingToItsThreads(process));
            }
            Assert.Equal(SoftwareState.Kill, SoftwareMonitorUtils.AnalyzeProcessStateAccordingToItsThreads(null));
        }
    }
}
