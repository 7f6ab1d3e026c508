// Stand-in for Windows WMI (System.Management client classes): scopes, paths, WQL queries,
// searchers, objects, classes and event watchers. OS namespaces (root\cimv2, root\WMI) are answered
// in this process (OsClasses.cs); every other namespace goes to its provider over the local channel.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// Client calls flow through WmiClient. A scope, or an object path that names one, supplies the
    /// namespace, and WqlQuery.Parse reads the class name from the query text. Each operation is
    /// then answered by OsClasses for the OS namespaces, or sent as a request record through
    /// WmiChannel to the namespace's provider, whose reply rows come back as WmiRow values.
    /// ManagementPath parses and formats object paths and keeps the key values it found, which
    /// ManagementObject passes on for get, put, invoke and delete. An instance fetches its
    /// properties on first access. ManagementEventWatcher delivers subscription callbacks either as
    /// EventArrived calls or through a queue read by WaitForNextEvent.
    /// </summary>
    public enum ManagementStatus
    {
        NoError = 0,
        Failed = unchecked((int)0x80041001),
        NotFound = unchecked((int)0x80041002),
        InvalidParameter = unchecked((int)0x80041008),
        NotSupported = unchecked((int)0x8004100C),
        InvalidNamespace = unchecked((int)0x8004100E),
        InvalidClass = unchecked((int)0x80041010),
        ProviderLoadFailure = unchecked((int)0x80041013),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E),
        InvalidObjectPath = unchecked((int)0x8004103A)
    }

    [Serializable]
    public class ManagementException : SystemException
    {
        public ManagementException() : this(ManagementStatus.Failed, null)
        {
        }

        public ManagementException(string message) : this(ManagementStatus.Failed, message)
        {
        }

        internal ManagementException(ManagementStatus status, string message) : base(message ?? status.ToString())
        {
            ErrorCode = status;
        }

        public ManagementStatus ErrorCode { get; private set; }
    }

    /// <summary>
    /// Holds no settings in this stub, and the constructors that take it ignore it. The public
    /// class carries settings such as a timeout and a context.
    /// </summary>
    public class ObjectGetOptions
    {
    }

    /// <summary>
    /// Holds no settings here, and InvokeMethod ignores it. The public class carries a timeout and
    /// a context.
    /// </summary>
    public class InvokeMethodOptions
    {
    }

    /// <summary>Paths like \\.\root\SynoLor:EVLEVIA_ServiceManager.Version="1.0.0" (a path without ':' and with '\' is a namespace).</summary>
    public class ManagementPath
    {
        private static readonly Regex Whole = new Regex(@"^(?:[\\/]{2}(?<server>[^\\/]+)[\\/]?)?(?:(?<ns>[^:""=]*):)?(?<rel>.*)$", RegexOptions.Singleline);
        private static readonly Regex Relative = new Regex(@"^(?<class>[^.=]*)(?:(?<single>=@)|(?<keys>=.+)|\.(?<keys>.+))?$", RegexOptions.Singleline);
        private static readonly Regex KeyPair = new Regex(@"\G\s*(?<name>\w*)\s*=\s*(?:""(?<text>(?:\\.|[^""\\])*)""|(?<raw>[^,]*))\s*(?:,|$)");
        private string _namespace = string.Empty;
        private string _className = string.Empty;
        private bool _singleton;

        internal readonly Dictionary<string, object> Keys = Wire.NewRecord();

        public ManagementPath()
        {
        }

        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Server { get; set; } = string.Empty;

        public string NamespacePath
        {
            get { return _namespace; }
            set { _namespace = NormalizeNamespace(value ?? string.Empty); }
        }

        public string ClassName
        {
            get { return _className; }
            set
            {
                _className = value ?? string.Empty;
                Keys.Clear();
                _singleton = false;
            }
        }

        public bool IsInstance => _className.Length > 0 && (Keys.Count > 0 || _singleton);

        public string RelativePath
        {
            get
            {
                if (_singleton || (Keys.Count == 1 && Keys.ContainsKey(string.Empty)))
                {
                    return _className + "=" + (_singleton ? "@" : Format(Keys[string.Empty]));
                }
                return _className + (Keys.Count == 0 ? string.Empty : "." + string.Join(",", Keys.Select(k => k.Key + "=" + Format(k.Value))));
            }
        }

        public string Path
        {
            get
            {
                string server = Server.Length > 0 ? @"\\" + Server + @"\" : string.Empty;
                return _namespace.Length == 0 ? RelativePath : server + _namespace + (_className.Length > 0 ? ":" + RelativePath : string.Empty);
            }
            set { Parse(value ?? string.Empty, false); }
        }

        public override string ToString() => Path;

        internal static ManagementPath ForNamespace(string path)
        {
            var result = new ManagementPath();
            result.Parse(path, true);
            return result;
        }

        internal static ManagementPath ForInstance(WmiRow row)
        {
            var path = new ManagementPath { Server = Environment.MachineName, NamespacePath = row.Namespace, ClassName = row.ClassName };
            foreach (KeyValuePair<string, object> key in row.KeyValues())
            {
                path.Keys[key.Key] = key.Value;
            }
            return path;
        }

        internal static string NormalizeNamespace(string ns) => ns.Trim().Replace('/', '\\').Trim('\\');

        private void Parse(string text, bool namespaceOnly)
        {
            Match whole = Whole.Match(text.Trim());
            string relative = whole.Groups["rel"].Value;
            Server = whole.Groups["server"].Value;
            NamespacePath = whole.Groups["ns"].Value;
            ClassName = string.Empty;
            if (namespaceOnly || (!whole.Groups["ns"].Success && relative.IndexOf('=') < 0 && relative.IndexOfAny(new[] { '\\', '/' }) >= 0))
            {
                NamespacePath = relative;
                return;
            }
            Match parts = Relative.Match(relative);
            _className = parts.Groups["class"].Value.Trim();
            _singleton = parts.Groups["single"].Success;
            string keys = parts.Groups["keys"].Value;
            for (Match pair = KeyPair.Match(keys); keys.Length > 0; pair = pair.NextMatch())
            {
                if (!pair.Success || pair.Index + pair.Length > keys.Length)
                {
                    throw new ManagementException(ManagementStatus.InvalidObjectPath, "Invalid object path: " + text);
                }
                long number;
                string raw = pair.Groups["raw"].Value.Trim();
                Keys[pair.Groups["name"].Value] = pair.Groups["text"].Success ? Regex.Replace(pair.Groups["text"].Value, @"\\(.)", "$1")
                    : long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number
                    : raw.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || raw.Equals("FALSE", StringComparison.OrdinalIgnoreCase) ? (object)bool.Parse(raw) : raw;
                if (pair.Index + pair.Length == keys.Length)
                {
                    break;
                }
            }
        }

        private static string Format(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }
            if (value == null || value is string || value is char[] || value is char || value is DateTime)
            {
                string text = value is char[] ? new string((char[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
                return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class ManagementScope
    {
        public ManagementScope() : this(@"root\cimv2")
        {
        }

        public ManagementScope(string path) : this(ManagementPath.ForNamespace(string.IsNullOrEmpty(path) ? @"root\cimv2" : path))
        {
        }

        public ManagementScope(ManagementPath path)
        {
            Path = path ?? ManagementPath.ForNamespace(@"root\cimv2");
        }

        public ManagementPath Path { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>Checks that the namespace is served (for a provider namespace: that its provider answers).</summary>
        public void Connect()
        {
            string ns = Namespace(null);
            if (!OsClasses.Owns(ns))
            {
                WmiClient.Call("ping", ns, null);
            }
            IsConnected = true;
        }

        internal string Namespace(ManagementPath objectPath)
        {
            WmiClient.CheckLocal(Path.Server);
            if (objectPath != null && objectPath.NamespacePath.Length > 0)
            {
                WmiClient.CheckLocal(objectPath.Server);
                return objectPath.NamespacePath;
            }
            return Path.NamespacePath.Length > 0 ? Path.NamespacePath : @"root\cimv2";
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery()
        {
        }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public virtual string QueryString { get; set; }

        /// <summary>
        /// Always "WQL" and read-only in this stub, unlike the public class, where the query
        /// language can be set.
        /// </summary>
        public string QueryLanguage => "WQL";

        /// <summary>"select ..." is a query; anything else a class name (+ condition).</summary>
        internal static string Compose(string queryOrClassName, string condition)
        {
            if (Regex.IsMatch(queryOrClassName ?? string.Empty, @"^\s*select\s", RegexOptions.IgnoreCase))
            {
                return queryOrClassName;
            }
            return "select * from " + queryOrClassName + (string.IsNullOrEmpty(condition) ? string.Empty : " where " + condition);
        }
    }

    /// <summary>SelectQuery("Win32_UserProfile") or SelectQuery("select ... from ...").</summary>
    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryOrClassName) : base(Compose(queryOrClassName, null))
        {
        }

        public SelectQuery(string className, string condition) : base(Compose(className, condition))
        {
        }
    }

    public class EventQuery : ObjectQuery
    {
        public EventQuery()
        {
        }

        public EventQuery(string query) : base(query)
        {
        }
    }

    /// <summary>WqlEventQuery("select * from X where ...") or WqlEventQuery("X", "ApplicationId = '...'").</summary>
    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryOrEventClassName) : base(Compose(queryOrEventClassName, null))
        {
        }

        public WqlEventQuery(string eventClassName, string condition) : base(Compose(eventClassName, condition))
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _items;

        internal PropertyDataCollection(IEnumerable<KeyValuePair<string, object>> values)
        {
            _items = (values ?? new KeyValuePair<string, object>[0]).Select(v => new PropertyData(v.Key, v.Value)).ToList();
        }

        public int Count => _items.Count;

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data = _items.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (data == null)
                {
                    throw new ManagementException(ManagementStatus.NotFound, "Property " + propertyName + " not found.");
                }
                return data;
            }
        }

        public IEnumerator<PropertyData> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal Dictionary<string, object> ToRecord() => _items.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
    }

    public class ManagementBaseObject : IDisposable
    {
        internal PropertyDataCollection Data;
        private string _namespace;
        private string _className;

        internal ManagementBaseObject()
        {
        }

        internal ManagementBaseObject(WmiRow row)
        {
            Load(row);
        }

        internal void Load(WmiRow row)
        {
            _namespace = row.Namespace;
            _className = row.ClassName;
            Data = new PropertyDataCollection(row.Values);
        }

        internal virtual void EnsureLoaded()
        {
            Data = Data ?? new PropertyDataCollection(null);
        }

        public PropertyDataCollection Properties
        {
            get
            {
                EnsureLoaded();
                return Data;
            }
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            set { SetPropertyValue(propertyName, value); }
        }

        public virtual ManagementPath ClassPath => new ManagementPath { Server = Environment.MachineName, NamespacePath = _namespace, ClassName = _className };

        public object GetPropertyValue(string propertyName) => Properties[propertyName].Value;

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            Properties[propertyName].Value = propertyValue;
        }

        public virtual void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private ManagementPath _path;

        public ManagementObject() : this(null, null, null)
        {
        }

        public ManagementObject(string path) : this(null, new ManagementPath(path), null)
        {
        }

        public ManagementObject(ManagementPath path) : this(null, path, null)
        {
        }

        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            Scope = scope ?? new ManagementScope();
            _path = path ?? new ManagementPath();
        }

        internal ManagementObject(WmiRow row) : base(row)
        {
            Scope = new ManagementScope(row.Namespace);
            _path = ManagementPath.ForInstance(row);
        }

        public ManagementScope Scope { get; set; }

        public ManagementPath Path
        {
            get { return _path; }
            set
            {
                _path = value ?? new ManagementPath();
                Data = null;
            }
        }

        public override ManagementPath ClassPath => new ManagementPath { Server = Environment.MachineName, NamespacePath = Namespace, ClassName = _path.ClassName };

        internal string Namespace => Scope.Namespace(_path);

        internal override void EnsureLoaded()
        {
            if (Data == null)
            {
                Get();
            }
        }

        /// <summary>Reads the instance the path names (through its provider's [ManagementBind]).</summary>
        public virtual void Get()
        {
            if (!_path.IsInstance)
            {
                throw new ManagementException(ManagementStatus.InvalidObjectPath, "Not an instance path: " + _path.Path);
            }
            Load(WmiClient.Get(Namespace, _path.ClassName, _path.Keys));
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            var names = (string[])WmiClient.Call("params", Namespace, _path.ClassName, "method", methodName)["names"];
            return Parameters(names.ToDictionary(n => n, n => (object)null));
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            Dictionary<string, object> args = inParameters == null ? Wire.NewRecord() : inParameters.Properties.ToRecord();
            return Parameters((Dictionary<string, object>)Invoke(methodName, args, null)["out"]);
        }

        /// <summary>Arguments in the method's parameter order; out/ref values are written back into args.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            args = args ?? new object[0];
            Dictionary<string, object> reply = Invoke(methodName, null, args);
            var output = (Dictionary<string, object>)reply["out"];
            var names = (string[])reply["names"];
            var byRef = (bool[])reply["byref"];
            for (int i = 0; i < args.Length && i < names.Length; i++)
            {
                args[i] = byRef[i] ? output[names[i]] : args[i];
            }
            object result;
            output.TryGetValue("ReturnValue", out result);
            return result;
        }

        /// <summary>Writes the [ManagementConfiguration] values back and calls the provider's [ManagementCommit].</summary>
        public ManagementPath Put()
        {
            Dictionary<string, object> reply = WmiClient.Call("put", Namespace, _path.ClassName, "keys", _path.Keys, "props", Properties.ToRecord());
            Load(WmiClient.Rows(reply).Single());
            return _path;
        }

        /// <summary>On a class path: deletes the class (e.g. an installed event class).</summary>
        public void Delete()
        {
            WmiClient.Call("delete", Namespace, _path.ClassName, "keys", _path.Keys);
        }

        /// <summary>No association classes are served here, so there are no related objects.</summary>
        public ManagementObjectCollection GetRelationships(string relationshipClass) => new ManagementObjectCollection(new List<WmiRow>());

        public override string ToString() => _path.Path;

        private Dictionary<string, object> Invoke(string methodName, Dictionary<string, object> named, object[] positional)
        {
            return WmiClient.Call("invoke", Namespace, _path.ClassName, "keys", _path.Keys, "method", methodName, "args", named, "pargs", positional);
        }

        private ManagementBaseObject Parameters(Dictionary<string, object> values)
        {
            return new ManagementBaseObject(new WmiRow { Namespace = Namespace, ClassName = "__PARAMETERS", Values = values });
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass() : this(null, null, null)
        {
        }

        public ManagementClass(string path) : this(null, new ManagementPath(path), null)
        {
        }

        public ManagementClass(ManagementPath path) : this(null, path, null)
        {
        }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(scope, path, options)
        {
        }

        /// <summary>A class object carries no property values here.</summary>
        public override void Get()
        {
            // The public ManagementClass lists the properties its class defines. Here a class
            // object has none, so any property lookup on it throws ManagementException with
            // NotFound.
            Data = new PropertyDataCollection(null);
        }

        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection(WmiClient.Enumerate(Namespace, ObjectQuery.Compose(Path.ClassName, null)));
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> _items;

        internal ManagementObjectCollection(List<WmiRow> rows)
        {
            _items = rows.Select(r => (ManagementBaseObject)new ManagementObject(r)).ToList();
        }

        public int Count => _items.Count;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString) : this(null, new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(null, query)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(new ManagementScope(scope), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope ?? new ManagementScope();
            Query = query;
        }

        public ManagementScope Scope { get; set; }

        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(WmiClient.Enumerate(Scope.Namespace(null), Query.QueryString));

        public void Dispose()
        {
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        private readonly Queue<ManagementBaseObject> _queue = new Queue<ManagementBaseObject>();
        private IDisposable _subscription;
        private bool _synchronous;

        public ManagementEventWatcher(string query) : this(null, new EventQuery(query))
        {
        }

        public ManagementEventWatcher(string scope, string query) : this(new ManagementScope(scope), new EventQuery(query))
        {
        }

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            Scope = scope ?? new ManagementScope();
            Query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public ManagementScope Scope { get; set; }

        public EventQuery Query { get; set; }

        /// <summary>Subscribes; EventArrived is raised on a background thread for each event.</summary>
        public void Start()
        {
            Subscribe(false);
        }

        public void Stop()
        {
            IDisposable subscription;
            lock (_queue)
            {
                subscription = _subscription;
                _subscription = null;
                _queue.Clear();
                Monitor.PulseAll(_queue);
            }
            if (subscription != null)
            {
                subscription.Dispose();
            }
        }

        /// <summary>Subscribes if needed and blocks until the next event.</summary>
        public ManagementBaseObject WaitForNextEvent()
        {
            lock (_queue)
            {
                Subscribe(true);
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                    if (_subscription == null)
                    {
                        throw new ManagementException(ManagementStatus.Failed, "The event watcher was stopped.");
                    }
                }
                return _queue.Dequeue();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Subscribe(bool synchronous)
        {
            lock (_queue)
            {
                if (_subscription == null)
                {
                    _synchronous = synchronous;
                    _subscription = WmiClient.Subscribe(Scope.Namespace(null), Query.QueryString, OnEvent);
                }
            }
        }

        private void OnEvent(WmiRow row)
        {
            var newEvent = new ManagementBaseObject(row);
            lock (_queue)
            {
                if (_synchronous)
                {
                    _queue.Enqueue(newEvent);
                    Monitor.PulseAll(_queue);
                    return;
                }
            }
            try
            {
                EventArrived?.Invoke(this, new EventArrivedEventArgs(newEvent));
            }
            catch (Exception)
            {
                // A failing handler must not end the subscription.
            }
        }
    }

    /// <summary>Routes each client call: OS namespaces locally, the rest over the local channel.</summary>
    internal static class WmiClient
    {
        internal static void CheckLocal(string server)
        {
            // Any server other than empty, ".", "localhost" or this machine's name throws
            // NotSupported. The public classes connect to WMI on remote machines instead.
            if (!string.IsNullOrEmpty(server) && server != "." && !server.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                && !server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException(ManagementStatus.NotSupported, "WMI on other machines (" + server + ") is not supported here.");
            }
        }

        internal static List<WmiRow> Enumerate(string ns, string query)
        {
            WqlQuery parsed = WqlQuery.Parse(query);
            if (OsClasses.Owns(ns))
            {
                return OsClasses.Enumerate(ns, parsed.ClassName).Where(r => parsed.Matches(r.Values)).ToList();
            }
            return Rows(Call("enum", ns, parsed.ClassName, "query", query));
        }

        internal static WmiRow Get(string ns, string className, Dictionary<string, object> keys)
        {
            if (!OsClasses.Owns(ns))
            {
                return Rows(Call("get", ns, className, "keys", keys)).Single();
            }
            WmiRow row = OsClasses.Enumerate(ns, className).FirstOrDefault(r => WqlQuery.KeysMatch(r.Values, keys));
            if (row == null)
            {
                throw new ManagementException(ManagementStatus.NotFound, "No instance of " + className + " has these keys.");
            }
            return row;
        }

        internal static IDisposable Subscribe(string ns, string query, Action<WmiRow> onEvent)
        {
            WqlQuery parsed = WqlQuery.Parse(query);
            if (OsClasses.Owns(ns))
            {
                return OsClasses.Subscribe(ns, parsed, onEvent);
            }
            Dictionary<string, object> request = WmiChannel.Request("subscribe", ns, parsed.ClassName);
            request["query"] = query;
            return new ChannelSubscription(request, onEvent);
        }

        /// <summary>A request to the provider of a (non-OS) namespace, with extra fields given as name, value pairs.</summary>
        internal static Dictionary<string, object> Call(string op, string ns, string className, params object[] fields)
        {
            if (OsClasses.Owns(ns))
            {
                // For the OS namespaces, method calls, parameter lookups, put and delete all throw
                // NotSupported. Real WMI lets clients call methods of OS classes, such as Create
                // on Win32_Process.
                throw new ManagementException(ManagementStatus.NotSupported, "Methods and changes of " + ns + ":" + className + " are not supported here.");
            }
            Dictionary<string, object> request = WmiChannel.Request(op, ns, className);
            for (int i = 0; i < fields.Length; i += 2)
            {
                request[(string)fields[i]] = fields[i + 1];
            }
            return WmiChannel.Call(request);
        }

        internal static List<WmiRow> Rows(Dictionary<string, object> reply)
        {
            return ((object[])reply["rows"]).Select(r => WmiRow.FromRecord((Dictionary<string, object>)r)).ToList();
        }
    }
}
