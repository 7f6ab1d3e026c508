// Stand-in for the WMI service (winmgmt) between clients and decoupled providers: a loopback TCP
// channel whose address is the appSettings key "WmiLocalChannel" of the process's configuration
// file. Messages are length-prefixed records of plain values.
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Threading;
using Mono.Unix;

namespace System.Management
{
    /// <summary>Frames: a length prefix, then a BinaryFormatter graph of records (string-keyed dictionaries) of plain values.</summary>
    internal static class Wire
    {
        internal static Dictionary<string, object> NewRecord() => new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>What may travel: mscorlib values (enums as numbers, other types as text), arrays and records of them.</summary>
        internal static object Plain(object value)
        {
            var record = value as IDictionary<string, object>;
            var array = value as Array;
            if (record != null)
            {
                return record.ToDictionary(p => p.Key, p => Plain(p.Value), StringComparer.OrdinalIgnoreCase);
            }
            if (value is Enum)
            {
                return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            if (array != null && !(array.GetType().GetElementType().IsPrimitive || array is string[] || array is DateTime[]))
            {
                return array.Cast<object>().Select(Plain).ToArray();
            }
            return value == null || array != null || value is string || value is DateTime || value is decimal || value.GetType().IsPrimitive ? value : value.ToString();
        }

        internal static void WriteFrame(Stream stream, Dictionary<string, object> message)
        {
            var buffer = new MemoryStream();
            buffer.Write(new byte[4], 0, 4);
            new BinaryFormatter().Serialize(buffer, Plain(message));
            byte[] frame = buffer.ToArray();
            BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>Returns null when the other side closed the connection.</summary>
        internal static Dictionary<string, object> ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            int length = head == null ? 0 : BitConverter.ToInt32(head, 0);
            if (length < 0 || length > 64 << 20)
            {
                throw new IOException("Malformed WMI channel frame.");
            }
            byte[] body = head == null ? null : ReadExactly(stream, length);
            return body == null ? null : (Dictionary<string, object>)new BinaryFormatter { Binder = new PlainTypes() }.Deserialize(new MemoryStream(body));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                if ((n = stream.Read(data, done, count - done)) <= 0)
                {
                    return null;
                }
            }
            return data;
        }

        /// <summary>Only mscorlib types (and generics over them) are read from the channel.</summary>
        private sealed class PlainTypes : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || type.Assembly != typeof(object).Assembly || type.GetGenericArguments().Any(a => a.Assembly != typeof(object).Assembly))
                {
                    throw new SerializationException("Type not allowed on the WMI channel: " + typeName);
                }
                return type;
            }
        }
    }

    /// <summary>The channel's address and the client side of its calls.</summary>
    internal static class WmiChannel
    {
        internal const string SettingKey = "WmiLocalChannel";

        /// <summary>
        /// The loopback address (host:port) of the local channel: appSettings "WmiLocalChannel" of this
        /// process's configuration file. The only place the setting is read.
        /// </summary>
        internal static IPEndPoint EndPoint
        {
            get
            {
                string value = ConfigurationManager.AppSettings[SettingKey];
                string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ManagementException(ManagementStatus.ProviderLoadFailure, string.Format(
                        "The WMI local channel is not configured: add <add key=\"{0}\" value=\"127.0.0.1:<port>\"/> to appSettings in {1}.", SettingKey, file));
                }
                int colon = value.LastIndexOf(':');
                IPAddress address;
                int port;
                if (colon <= 0 || !IPAddress.TryParse(value.Substring(0, colon).Trim('[', ']', ' '), out address) || !IPAddress.IsLoopback(address)
                    || !int.TryParse(value.Substring(colon + 1), out port) || port <= 0 || port > 65535)
                {
                    throw new ManagementException(ManagementStatus.ProviderLoadFailure, string.Format(
                        "The appSettings value {0}=\"{1}\" in {2} is not a loopback address:port.", SettingKey, value, file));
                }
                return new IPEndPoint(address, port);
            }
        }

        /// <summary>Connects within a few seconds or throws ProviderLoadFailure (no provider listening).</summary>
        internal static TcpClient Connect()
        {
            IPEndPoint endPoint = EndPoint;
            var client = new TcpClient(endPoint.AddressFamily);
            try
            {
                IAsyncResult pending = client.BeginConnect(endPoint.Address, endPoint.Port, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(3000))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
                client.EndConnect(pending);
                client.NoDelay = true;
                return client;
            }
            catch (SocketException e)
            {
                client.Close();
                throw new ManagementException(ManagementStatus.ProviderLoadFailure, string.Format(
                    "No WMI provider answers on the local channel {0} (is the service running?): {1}", endPoint, e.Message));
            }
        }

        /// <summary>One request, one reply; a failed reply is thrown as ManagementException.</summary>
        internal static Dictionary<string, object> Call(Dictionary<string, object> request)
        {
            using (TcpClient client = Connect())
            {
                try
                {
                    Wire.WriteFrame(client.GetStream(), request);
                    return ThrowIfFailed(Wire.ReadFrame(client.GetStream()));
                }
                catch (IOException e)
                {
                    throw new ManagementException(ManagementStatus.Failed, "The WMI provider dropped the local channel: " + e.Message);
                }
            }
        }

        internal static Dictionary<string, object> ThrowIfFailed(Dictionary<string, object> reply)
        {
            if (reply == null)
            {
                throw new IOException("connection closed");
            }
            if ((int)reply["status"] != 0)
            {
                throw new ManagementException((ManagementStatus)(int)reply["status"], reply["message"] as string);
            }
            return reply;
        }

        internal static Dictionary<string, object> Request(string op, string ns, string className)
        {
            Dictionary<string, object> request = Wire.NewRecord();
            request["op"] = op;
            request["ns"] = ns;
            request["class"] = className;
            return request;
        }
    }

    /// <summary>
    /// A watcher's subscription: the connection stays open and the provider pushes events. If the
    /// provider goes away, it reconnects every 2 s until disposed (a WMI subscription outlives a
    /// provider restart).
    /// </summary>
    internal sealed class ChannelSubscription : IDisposable
    {
        private readonly Dictionary<string, object> _request;
        private readonly Action<WmiRow> _onEvent;
        private TcpClient _client;
        private volatile bool _closed;

        internal ChannelSubscription(Dictionary<string, object> request, Action<WmiRow> onEvent)
        {
            _request = request;
            _onEvent = onEvent;
            _client = Open();
            new Thread(Pump) { IsBackground = true, Name = "WMI event subscription" }.Start();
        }

        private TcpClient Open()
        {
            TcpClient client = WmiChannel.Connect();
            try
            {
                Wire.WriteFrame(client.GetStream(), _request);
                WmiChannel.ThrowIfFailed(Wire.ReadFrame(client.GetStream()));
                return client;
            }
            catch (Exception e)
            {
                client.Close();
                throw e is ManagementException ? e : new ManagementException(ManagementStatus.Failed, "The WMI provider refused the subscription: " + e.Message);
            }
        }

        private void Pump()
        {
            while (!_closed)
            {
                Dictionary<string, object> frame = null;
                try
                {
                    frame = Wire.ReadFrame(_client.GetStream());
                }
                catch (Exception)
                {
                }
                if (frame != null)
                {
                    _onEvent(WmiRow.FromRecord(frame));
                    continue;
                }
                while (!_closed)
                {
                    Thread.Sleep(2000);
                    try
                    {
                        TcpClient client = Open();
                        lock (_request)
                        {
                            _client = client;
                            if (_closed)
                            {
                                client.Close();
                            }
                        }
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_request)
            {
                _closed = true;
                _client.Close();
            }
        }
    }

    /// <summary>The provider process's listener: a thread per connection.</summary>
    internal sealed class ChannelServer
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        internal ChannelServer(IPEndPoint endPoint)
        {
            _listener = new TcpListener(endPoint);
            // A restarted service takes its address again while the old connections wait out TIME_WAIT.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                _listener.Start();
            }
            catch (SocketException e)
            {
                throw new ManagementException(ManagementStatus.ProviderLoadFailure, string.Format(
                    "The WMI provider cannot listen on the local channel {0}: {1}", endPoint, e.Message));
            }
            new Thread(AcceptLoop) { IsBackground = true, Name = "WMI local channel" }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "WMI channel connection" }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                client.SendTimeout = 10000;
                NetworkStream stream = client.GetStream();
                Dictionary<string, object> request;
                while ((request = Wire.ReadFrame(stream)) != null)
                {
                    if ((string)request["op"] != "subscribe")
                    {
                        // As WMI impersonates the caller, provider code sees the client's user, not the service's.
                        Dictionary<string, object> reply;
                        IPrincipal previous = Thread.CurrentPrincipal;
                        Thread.CurrentPrincipal = CallerOf(client);
                        try
                        {
                            reply = ProviderHost.Handle(request);
                        }
                        finally
                        {
                            Thread.CurrentPrincipal = previous;
                        }
                        Wire.WriteFrame(stream, reply);
                        continue;
                    }
                    ProviderHost.Subscriber subscriber = ProviderHost.Subscribe(request, stream);
                    try
                    {
                        // Events are pushed by Fire; this waits until the client closes.
                        while (subscriber != null && Wire.ReadFrame(stream) != null)
                        {
                        }
                    }
                    finally
                    {
                        ProviderHost.Unsubscribe(subscriber);
                    }
                }
            }
            catch (Exception)
            {
                // A broken connection ends only this client.
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>
        /// The user owning the client's end of the connection: the uid of the /proc/net/tcp(6) line whose
        /// local end is our peer and remote end is us. Only an ESTABLISHED line counts (a closing socket
        /// may show uid 0). Unauthenticated when not found, never the service's own identity.
        /// </summary>
        private static IPrincipal CallerOf(TcpClient client)
        {
            try
            {
                var peer = (IPEndPoint)client.Client.RemoteEndPoint;
                string table = peer.AddressFamily == AddressFamily.InterNetworkV6 ? "/proc/net/tcp6" : "/proc/net/tcp";
                string peerText = ProcEndPoint(peer), localText = ProcEndPoint((IPEndPoint)client.Client.LocalEndPoint);
                foreach (string line in File.ReadLines(table).Skip(1))
                {
                    // sl local_address rem_address st tx_queue:rx_queue tr:tm->when retrnsmt uid ...
                    string[] columns = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (columns.Length > 7 && columns[1] == peerText && columns[2] == localText && columns[3] == "01")
                    {
                        string userName = new UnixUserInfo(uint.Parse(columns[7], CultureInfo.InvariantCulture)).UserName;
                        return new WindowsPrincipal(new WindowsIdentity(userName));
                    }
                }
            }
            catch (Exception)
            {
                // Unknown owner or user: unauthenticated.
            }
            return new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
        }

        /// <summary>An end point as /proc/net/tcp(6) writes it: the address as native-order 32-bit words, then the port, in hex.</summary>
        private static string ProcEndPoint(IPEndPoint endPoint)
        {
            byte[] address = endPoint.Address.GetAddressBytes();
            return string.Concat(Enumerable.Range(0, address.Length / 4).Select(i => BitConverter.ToUInt32(address, 4 * i).ToString("X8")))
                + ":" + endPoint.Port.ToString("X4");
        }

        internal void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
        }
    }
}
