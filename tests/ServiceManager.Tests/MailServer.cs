/*
 * Runs an SMTP server as a child Python process on a free loopback port and keeps each mail it
 * receives as a file under a new temporary Maildir. The constructor picks the port, starts the
 * process and waits until the port accepts a TCP connection or ten seconds pass. Mails rereads the
 * delivered files each time it is read, and WaitForMails polls it until the expected count is
 * reached. Pause freezes or resumes the process with signals, and Dispose kills the process and
 * removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Intel.EVLEVIA.ServiceManager.Tests
{
    /// <summary>
    /// A local SMTP server (Debian's aiosmtpd) that keeps the mails it receives in a Maildir.
    /// </summary>
    public sealed class MailServer : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives every server its own mailbox folder. No code here creates
        /// the folder, so Mails and Dispose both check that it exists first.
        /// </summary>
        private readonly string _mailDir = Path.Combine(Path.GetTempPath(), "evlevia-mail-" + Guid.NewGuid());
        private readonly Process _server;

        public MailServer()
        {
            Port = FreePort();
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m aiosmtpd -n -l localhost:{0} -c aiosmtpd.handlers.Mailbox {1}", Port, _mailDir)) { UseShellExecute = false });
            // Opens a test connection every 100 ms. The loop ends when the port answers or when
            // the deadline passes, and the constructor returns in either case.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!Listening() && DateTime.Now < deadline)
                Thread.Sleep(100);
        }

        public int Port { get; private set; }

        /// <summary>
        /// The mails received so far, as their raw text.
        /// </summary>
        public string[] Mails
        {
            get
            {
                var received = Path.Combine(_mailDir, "new");
                // Maildir puts newly delivered messages in its new subfolder. Before the first
                // delivery that folder may not exist yet, so an empty array is returned instead.
                return Directory.Exists(received) ? Directory.GetFiles(received).Select(File.ReadAllText).ToArray() : new string[0];
            }
        }

        public string[] WaitForMails(int count, int seconds = 15)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            // Each check rereads the whole folder. The assertion fails the test whenever the count
            // differs, including when more mails than expected have arrived.
            while (Mails.Length < count && DateTime.Now < deadline)
                Thread.Sleep(100);
            Assert.Equal(count, Mails.Length);
            return Mails;
        }

        /// <summary>
        /// Stops or resumes the server's process: while it is stopped, a client connects but waits for the greeting.
        /// </summary>
        public void Pause(bool paused)
        {
            // Sends SIGSTOP or SIGCONT through the kill command. Waiting for kill to exit ensures
            // the signal has been delivered before the caller continues.
            Process.Start("kill", (paused ? "-STOP " : "-CONT ") + _server.Id).WaitForExit();
        }

        public void Dispose()
        {
            _server.Kill();
            if (Directory.Exists(_mailDir))
                Directory.Delete(_mailDir, true);
        }

        private bool Listening()
        {
            try
            {
                // A completed connect means the server accepts connections, and the client is
                // closed right away.
                using (new TcpClient("localhost", Port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the operating system pick an unused loopback port. The port
            // is read back and the listener stopped, which frees the port for the mail server or,
            // in one test, leaves it with no listener at all.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
