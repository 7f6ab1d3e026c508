using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.WindowsService.Tests
{
    public class ServiceStartTests
    {
        private static readonly string ServiceLog = Path.Combine(EvleviaLogger.LogFilePath,
            LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceEventLogName) + ".log");

        [Fact]
        public void ServiceStartsUnderMonoServiceComposesItsPartsAndStops()
        {
            using (var service = RunningService.Start())
            {
                var log = service.WaitForLog(LocalizedMessages.GetMessage(MessagesId.ServiceStart));
                Assert.Contains("Registered MessageEvent", log);
                service.Stop();
                Assert.Contains(LocalizedMessages.GetMessage(MessagesId.ServiceStop), service.WaitForLog(LocalizedMessages.GetMessage(MessagesId.ServiceStop)));
            }
        }

        [Fact]
        public void ConfigurationFileIsSignedWrittenAndReadBack()
        {
            File.Delete(ServiceData.Filename);
            var data = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.NoFile, data.FileLoadStatus);
            data.UpdateData.LastCheckForUpdate = "2026-12-01";
            data.Save();

            var reread = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.Success, reread.FileLoadStatus);
            Assert.Equal("2026-12-01", reread.UpdateData.LastCheckForUpdate);

            File.WriteAllText(ServiceData.Filename, File.ReadAllText(ServiceData.Filename).Replace("2026-12-01", "2026-12-02"));
            var tampered = ServiceData.Load(EvleviaLogger.Instance);
            Assert.Equal(ConfigurationFileLoadStatus.BadFile, tampered.FileLoadStatus);
            Assert.Null(tampered.UpdateData.LastCheckForUpdate);
            File.Delete(ServiceData.Filename);
        }

        /// <summary>
        /// The service from the program's output folder, started as the README starts it.
        /// </summary>
        internal sealed class RunningService : IDisposable
        {
            private readonly string _lockFile = Path.Combine(Path.GetTempPath(), "evlevia-test-" + Guid.NewGuid() + ".lock");
            private readonly long _logStart;
            private readonly Process _display;

            private RunningService()
            {
                // The service manager keeps a hidden window for system events: it needs a display.
                var display = ":" + new Random().Next(100, 999);
                _display = Process.Start(new ProcessStartInfo("Xvfb", display + " -nolisten tcp") { UseShellExecute = false });
                _logStart = File.Exists(ServiceLog) ? new FileInfo(ServiceLog).Length : 0;
                var bin = Path.Combine(FindRoot(), "bin");
                var start = new ProcessStartInfo("mono-service",
                    string.Format("-l:{0} -m:evlevia-test \"{1}\"", _lockFile, Path.Combine(bin, "Intel.SmallBusinessAdvantage.WindowsService.exe")))
                {
                    UseShellExecute = false,
                    WorkingDirectory = bin
                };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                start.EnvironmentVariables["DISPLAY"] = display;
                start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Path.GetTempPath(), "evlevia-eventlog");
                Process.Start(start).WaitForExit();
            }

            public static RunningService Start()
            {
                return new RunningService();
            }

            public string WaitForLog(string text)
            {
                var deadline = DateTime.Now.AddSeconds(60);
                var log = "";
                while (DateTime.Now < deadline && !log.Contains(text))
                {
                    Thread.Sleep(250);
                    log = ReadLog();
                }
                Assert.Contains(text, log);
                return log;
            }

            public void Stop()
            {
                if (File.Exists(_lockFile))
                    Process.Start("kill", File.ReadAllText(_lockFile).Trim()).WaitForExit();
            }

            public void Dispose()
            {
                Stop();
                var deadline = DateTime.Now.AddSeconds(30);
                while (File.Exists(_lockFile) && DateTime.Now < deadline)
                    Thread.Sleep(250);
                _display.Kill();
            }

            private string ReadLog()
            {
                if (!File.Exists(ServiceLog))
                    return "";
                using (var stream = new FileStream(ServiceLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(_logStart, SeekOrigin.Begin);
                    return new StreamReader(stream).ReadToEnd();
                }
            }

            private static string FindRoot()
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "EVLEVIA.slnx")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }
    }
}
