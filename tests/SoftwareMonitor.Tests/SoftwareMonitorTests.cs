/*
 * Drives the software monitor through its WMI class against a running, enrolled service. The
 * program it watches is a copy of /bin/sleep under a random name in the temporary folder, and a
 * second name that is never started stands for missing software. Tests set the watched list, read
 * rows keyed by executable name, and poll the message list for the alerts, recovery and repair
 * results the monitor posts. Dispose kills any started program still running, deletes the copy and
 * stops the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.SoftwareMonitor.Common;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.SoftwareMonitor.Tests
{
    /// <summary>
    /// The software monitor's jobs through EVLEVIA_MonitoredSoftware and the service manager's WMI
    /// classes, on the running service with a real program to watch (a copy of sleep).
    /// </summary>
    public sealed class SoftwareMonitorTests : IDisposable
    {
        private const int ProcessType = (int)SoftwareType.Process;
        private const int ServiceType = (int)SoftwareType.Service;
        /// <summary>
        /// Six-digit random suffixes, computed once because the fields are static and then shared
        /// by every test in the run.
        /// </summary>
        private static readonly string Program = "smtest" + new Random().Next(100000, 999999);
        private static readonly string Missing = "smmissing" + new Random().Next(100000, 999999);
        private readonly RunningService _service = new RunningService();
        private readonly ServiceManager.Common.ServiceManager _client = new ServiceManager.Common.ServiceManager();
        private readonly List<Process> _started = new List<Process>();

        /// <summary>
        /// Enrolling in the constructor gives every test a configured service, which the
        /// password-protected calls need.
        /// </summary>
        public SoftwareMonitorTests()
        {
            Enroll();
        }

        public void Dispose()
        {
            _started.Where(p => !p.HasExited).ToList().ForEach(p => p.Kill());
            File.Delete(Path.Combine(Path.GetTempPath(), Program));
            _service.Dispose();
        }

        private Process StartProgram()
        {
            // The copy is made once and reused, so every started process has the executable name
            // the monitor matches on. The argument 300 keeps sleep running for five minutes.
            var path = Path.Combine(Path.GetTempPath(), Program);
            if (!File.Exists(path))
                File.Copy("/bin/sleep", path);
            var process = Process.Start(path, "300");
            _started.Add(process);
            return process;
        }

        private static Status SetList(string[] names, int[] types, string password = Password)
        {
            // Application names are the executable name plus " app". The tests match alerts by
            // that value through EventSubId.
            return CallOn("EVLEVIA_MonitoredSoftware", "SetObjectsToMonitor", "servicePassword", password.ToCharArray(), "executableNames", names,
                          "applicationNames", names.Select(name => name + " app").ToArray(), "types", types);
        }

        private static Dictionary<string, ManagementBaseObject> Rows()
        {
            // Rows are keyed by ExecutableName, so a duplicate name would make ToDictionary throw.
            using (var monitored = new ManagementClass(@"root\SynoLor:EVLEVIA_MonitoredSoftware"))
                return monitored.GetInstances().Cast<ManagementBaseObject>().ToDictionary(row => (string)row["ExecutableName"]);
        }

        private static EvleviaMessage WaitForMessage(Func<EvleviaMessage, bool> match)
        {
            // Polls for up to 30 seconds. If no message matches by then, the null result fails the
            // assertion.
            var message = WaitFor(() => Messages().FirstOrDefault(match), found => found != null);
            Assert.NotNull(message);
            return message;
        }

        private static IEnumerable<EvleviaMessage> Messages()
        {
            return ServiceManager.Common.ServiceManager.GetMessageList();
        }

        [Fact]
        public void TheListIsSetAndReadBackAfterARestart()
        {
            // Waits for the monitor to register and start before the list is set.
            _service.WaitForLog("Registered SoftwareMonitor");
            _service.WaitForLog("Started Intel.EVLEVIA.SoftwareMonitor.Service.SoftwareMonitorServicePiece");
            StartProgram();
            Assert.Equal(Status.Success, SetList(new[] { Program, Missing, "evlevia-test" }, new[] { ProcessType, ProcessType, ServiceType }));
            // The started program is reported as Running, and the name that was never started as
            // Kill.
            Assert.Equal((int)SoftwareState.Running, Rows()[Program]["State"]);
            Assert.Equal((int)SoftwareState.Kill, Rows()[Missing]["State"]);

            _service.Restart();
            var rows = Rows();
            // With ordinal ordering, "evlevia-test" sorts first because 'e' comes before 's', and
            // "smmissing…" sorts before "smtest…" because 'm' comes before 't'.
            Assert.Equal(new[] { "evlevia-test", Missing, Program }, rows.Keys.OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal(ServiceType, rows["evlevia-test"]["Type"]);
            Assert.Equal(Program + " app", rows[Program]["ApplicationName"]);
            Assert.Equal(SoftwareMonitorImpl.ApplicationId.ToString(), rows[Program]["Guid"]);
        }

        [Fact]
        public void AStoppedProgramGivesAnErrorAndItsReturnARecoveredMessage()
        {
            // A timeout of 1 must be accepted and read back by GetTimeout, while the last test
            // shows that 0 is refused.
            Assert.Equal(Status.Success, CallOn("EVLEVIA_MonitoredSoftware", "SetTimeout", "servicePassword", Password.ToCharArray(), "timeout", 1));
            Assert.Equal(1, InvokeOn("EVLEVIA_MonitoredSoftware", "GetTimeout")["timeout"]);
            var program = StartProgram();
            SetList(new[] { Program }, new[] { ProcessType });

            // Killing the program must raise an Error alert. Starting it again must post
            // SystemRecovered and then clear the alert's repair option.
            program.Kill();
            var alert = WaitForMessage(m => m.EventSubId == Program + " app");
            Assert.Equal(SeverityLevel.Error, alert.EventSeverityLevel);
            StartProgram();
            WaitForMessage(m => m.EventId == (int)MessagesId.SystemRecovered);
            // The alert stays in the history; the recovery clears its repair option just after.
            var deadline = DateTime.Now.AddSeconds(10);
            while (Messages().Any(m => m.EventSubId == Program + " app" && m.NeedRepair) && DateTime.Now < deadline)
                Thread.Sleep(200);
            Assert.DoesNotContain(Messages(), m => m.EventSubId == Program + " app" && m.NeedRepair);
        }

        [Fact]
        public void RepairOfAStoppedServiceTriesToStartIt()
        {
            // Watching a service that does not exist raises an alert with the service repair
            // option. Repairing it then fails to start the service and posts a warning.
            SetList(new[] { Missing }, new[] { ServiceType });
            var alert = WaitForMessage(m => m.EventSubId == Missing + " app");
            Assert.Equal(LocalizedMessages.GetMessage(MessagesId.ServiceRepairOption), alert.RepairAction);

            _client.Repair(alert);
            Assert.Equal(SeverityLevel.Warning, WaitForMessage(m => m.EventId == (int)MessagesId.SoftwareMonitor_RestartService_Error).EventSeverityLevel);
        }

        [Fact]
        public void SoftwareOfAThirdPartyApplicationJoinsTheList()
        {
            SetList(new[] { Program }, new[] { ProcessType });
            // The service encrypts the third-party password with the public key exported here. The
            // true argument to Decrypt selects OAEP padding, and only the private key held here
            // can recover the password.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var result = Invoke("RegisterIsvApplication", "servicePassword", Password.ToCharArray(),
                                    "applicationRequest", Serializer.SerializeObject(rsa.ExportParameters(false)));
                var info = (EncryptedApplicationRegistrationInfo)Serializer.DeserializeObject((string)result["registrationInfo"], typeof(EncryptedApplicationRegistrationInfo));
                var request = new ApplicationRegistrationRequest();
                request.IsvSwMonitorData.IsvSoftwareData.Add(new IsvSoftwareData { ApplicationName = "Isv agent", ExecutableName = "isv-agent" });
                Assert.Equal(Status.Success, Call("SetIsvApplication", "isvPassword", Encoding.UTF8.GetString(rsa.Decrypt(info.EncryptedPassword, true)).ToCharArray(),
                                                  "applicationId", info.Guid, "applicationRequest", Serializer.SerializeObject(request)));

                // The agent's row carries the application's Guid, and the program set earlier
                // stays in the list.
                var rows = Rows();
                Assert.Equal(info.Guid, rows["isv-agent"]["Guid"]);
                Assert.True(rows.ContainsKey(Program));
            }
        }

        [Fact]
        public void UnconfigureClearsTheList()
        {
            SetList(new[] { Program }, new[] { ProcessType });
            // Unconfiguring clears the list, so after enrolling again there are no rows.
            _client.UnconfigureService(Secure(Password));
            Enroll();
            Assert.Empty(Rows());
        }

        [Fact]
        public void AnEmptyNameAZeroTimeoutAndAWrongPasswordAreRefused()
        {
            // A name that is only a blank makes the whole list be refused, and so does a wrong
            // password, so no rows exist at the end.
            Assert.Equal(Status.InvalidArgument, SetList(new[] { Program, " " }, new[] { ProcessType, ProcessType }));
            Assert.Equal(Status.InvalidArgument, CallOn("EVLEVIA_MonitoredSoftware", "SetTimeout", "servicePassword", Password.ToCharArray(), "timeout", 0));
            Assert.Equal(Status.AccessDenied, SetList(new[] { Program }, new[] { ProcessType }, "wrong"));
            Assert.Empty(Rows());
        }
    }
}
