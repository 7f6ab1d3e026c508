using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Utils;
using Xunit;

namespace Intel.EVLEVIA.Tests
{
    /// <summary>
    /// The service from the program's output folder, started as the README starts it (mono-service
    /// with a display from Xvfb), optionally on a clear data folder.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        public static readonly string ServiceLog = Path.Combine(EvleviaLogger.LogFilePath,
            LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceEventLogName) + ".log");

        public static readonly string Bin = Path.Combine(FindRoot(), "bin");

        private readonly string _lockFile = Path.Combine(Path.GetTempPath(), "evlevia-test-" + Guid.NewGuid() + ".lock");
        private readonly string _display;
        private readonly Process _xvfb;
        private readonly IDisposable _exclusive = Exclusive();
        private long _logStart;

        public RunningService() : this(true)
        {
        }

        private readonly string _fakeTime;

        /// <param name="clearData">start on a clear data folder</param>
        /// <param name="fakeTime">the service's clock starts at this local time (libfaketime)</param>
        public RunningService(bool clearData, string fakeTime = null)
        {
            _fakeTime = fakeTime;
            if (clearData && Directory.Exists(GlobalApplicationInfo.ApplicationDataPath))
            {
                // Test projects that start no service log into the data folder's Logs at any time, without
                // the lock: that folder stays, the rest goes.
                var data = new DirectoryInfo(GlobalApplicationInfo.ApplicationDataPath);
                foreach (var file in data.GetFiles())
                    file.Delete();
                foreach (var folder in data.GetDirectories().Where(folder => folder.FullName != EvleviaLogger.LogFilePath))
                    folder.Delete(true);
            }
            // Xvfb picks a free display and names it once it takes clients; it stays up when its last client leaves (no reset),
            // so the service manager's hidden window never meets a display in the middle of a reset.
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -noreset") { UseShellExecute = false, RedirectStandardOutput = true });
            _display = ":" + _xvfb.StandardOutput.ReadLine();
            try
            {
                Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Starts the service and waits until it says it started.
        /// </summary>
        public void Start()
        {
            _logStart = File.Exists(ServiceLog) ? new FileInfo(ServiceLog).Length : 0;
            var start = new ProcessStartInfo("mono-service",
                string.Format("-d:\"{0}\" -l:{1} -m:evlevia-test Intel.SmallBusinessAdvantage.WindowsService.exe", Bin, _lockFile))
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["DISPLAY"] = _display;
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Path.GetTempPath(), "evlevia-eventlog");
            if (_fakeTime != null)
            {
                // Debian's faketime package puts the library under the machine's multiarch folder.
                start.EnvironmentVariables["LD_PRELOAD"] = Directory.GetDirectories("/usr/lib")
                    .Select(folder => Path.Combine(folder, "faketime", "libfaketime.so.1")).First(File.Exists);
                start.EnvironmentVariables["FAKETIME"] = "@" + _fakeTime;
                start.EnvironmentVariables["FAKETIME_DONT_FAKE_MONOTONIC"] = "1";
            }
            Process.Start(start).WaitForExit();
            WaitForLog(LocalizedMessages.GetMessage(MessagesId.ServiceStart));
        }

        /// <summary>
        /// Stops the service as the README does and waits until it is gone.
        /// </summary>
        public void Stop()
        {
            if (!File.Exists(_lockFile))
                return;
            var pid = File.ReadAllText(_lockFile).Trim();
            Process.Start("kill", pid).WaitForExit();
            // Under load the pieces may take long to stop; the next start needs the channel free.
            var deadline = DateTime.Now.AddSeconds(180);
            while (Directory.Exists("/proc/" + pid) && DateTime.Now < deadline)
                Thread.Sleep(100);
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// The service log written since the last start, once it holds the text.
        /// </summary>
        public string WaitForLog(string text)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            var log = ReadLog();
            while (DateTime.Now < deadline && !log.Contains(text))
            {
                Thread.Sleep(100);
                log = ReadLog();
            }
            Assert.Contains(text, log);
            return log;
        }

        public void Dispose()
        {
            Stop();
            // Stopped, not killed, so that it removes its display's lock file.
            Process.Start("kill", _xvfb.Id.ToString()).WaitForExit();
            _xvfb.WaitForExit(10000);
            _exclusive.Dispose();
        }

        /// <summary>
        /// Test projects run at the same time, but the service's port and data folder are the
        /// machine's: a test that uses them holds this lock.
        /// </summary>
        public static IDisposable Exclusive()
        {
            var lockFile = Path.Combine(Path.GetTempPath(), "evlevia-tests.lock");
            while (true)
            {
                try
                {
                    var stream = new FileStream(lockFile, FileMode.CreateNew, FileAccess.Write, FileShare.Read, 64, FileOptions.DeleteOnClose);
                    var pid = System.Text.Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id.ToString());
                    stream.Write(pid, 0, pid.Length);
                    stream.Flush();
                    return stream;
                }
                catch (IOException)
                {
                    // A lock left by a test run that died is taken over.
                    int holder;
                    if (int.TryParse(ReadText(lockFile), out holder) && !Directory.Exists("/proc/" + holder))
                        File.Delete(lockFile);
                    Thread.Sleep(200);
                }
            }
        }

        private static string ReadText(string file)
        {
            try
            {
                return File.ReadAllText(file);
            }
            catch (IOException)
            {
                return "";
            }
        }

        private string ReadLog()
        {
            if (!File.Exists(ServiceLog))
                return "";
            using (var stream = new FileStream(ServiceLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(Math.Min(_logStart, stream.Length), SeekOrigin.Begin);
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
