using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// One main application per user: the first instance holds a named mutex and listens on a
    /// pipe of the user; a second one sends its command line there (the running instance selects
    /// the application it names and comes to the front) and exits.
    /// </summary>
    internal static class MultipleInstanceChecker
    {
        private const int ConnectTimeoutMilliseconds = 5000;
        private static Mutex _instanceMutex;

        private static string InstanceName
        {
            get { return "RalreVanSingleInstance" + WindowsUtils.GetCurrentLoggedInUser().Replace('\\', '_'); }
        }

        /// <summary>
        /// True when another instance of this user runs; otherwise this instance becomes the one.
        /// </summary>
        public static bool IsMultipleInstanceRunning()
        {
            bool createdNew;
            var mutex = new Mutex(true, InstanceName, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return true;
            }
            _instanceMutex = mutex;
            return false;
        }

        public static void SendSingleInstanceMessage(string[] args)
        {
            using (var client = new NamedPipeClientStream(".", InstanceName, PipeDirection.InOut))
            {
                client.Connect(ConnectTimeoutMilliseconds);
                using (var io = new StreamReaderAndWriter(client))
                {
                    io.Write(args.Length.ToString());
                    io.Write(args);
                }
            }
        }

        /// <summary>
        /// Waits for the next instance's command line.
        /// </summary>
        public static string[] ReadSingleInstanceMessage()
        {
            using (var server = new NamedPipeServerStream(InstanceName, PipeDirection.InOut, 1))
            {
                server.WaitForConnection();
                using (var io = new StreamReaderAndWriter(server))
                {
                    int count = int.Parse(io.Read(1)[0]);
                    return io.Read(count);
                }
            }
        }
    }
}
