// Stand-in for Windows WMI (decoupled provider hosting and the class repository): the classes the
// process publishes, how a channel request reaches them by reflection over the
// System.Management.Instrumentation attributes, the installed event schema, and event delivery.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;

namespace System.Management
{
    internal static class ProviderHost
    {
        private const BindingFlags PublicMembers = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, ProvidedClass> Classes = new Dictionary<string, ProvidedClass>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The installed event schema is kept only in this process's memory and is lost when the
        /// process exits, unlike the Windows WMI repository, which keeps installed classes across
        /// restarts.
        /// </summary>
        private static readonly HashSet<string> Schema = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<Subscriber> Subscribers = new List<Subscriber>();
        private static ChannelServer _server;

        internal sealed class Subscriber
        {
            internal string Key;
            internal WqlQuery Query;
            internal Stream Stream;
        }

        private sealed class Member
        {
            internal string Name;
            internal MemberInfo Info;
            internal bool IsKey;
            internal bool IsConfiguration;
        }

        private sealed class ProvidedClass
        {
            internal string Namespace;
            internal string Name;
            internal Type Type;
            internal bool IsEvent;
            internal List<Member> Members = new List<Member>();
            internal MethodInfo Enumerator;
            internal MethodInfo Commit;
            internal MethodBase Binder;

            internal string Key => Namespace + ":" + Name;
        }

        internal static void Register(IEnumerable<Type> types)
        {
            lock (Sync)
            {
                List<ProvidedClass> added = types.Select(Describe).Where(c => c != null && !Classes.ContainsKey(c.Key)).ToList();
                added.ForEach(c => Classes[c.Key] = c);
                if (_server == null && Classes.Count > 0)
                {
                    try
                    {
                        // Clients reach these classes over this process's own channel endpoint,
                        // not through the Windows WMI service, which is what relays client calls
                        // to decoupled providers on Windows.
                        _server = new ChannelServer(WmiChannel.EndPoint);
                    }
                    catch
                    {
                        added.ForEach(c => Classes.Remove(c.Key));
                        throw;
                    }
                }
            }
        }

        internal static void Unregister(IEnumerable<Type> types)
        {
            lock (Sync)
            {
                foreach (ProvidedClass pc in types.Select(Describe).Where(c => c != null))
                {
                    Classes.Remove(pc.Key);
                }
                if (_server != null && Classes.Count == 0)
                {
                    _server.Stop();
                    _server = null;
                }
            }
        }

        /// <summary>Installer side: records (or removes) the assembly's classes in the schema, here and in a running provider.</summary>
        internal static void InstallSchema(Assembly assembly, bool install)
        {
            string[] keys = assembly.GetTypes().Select(Describe).Where(c => c != null).Select(c => c.Key).ToArray();
            bool serving;
            lock (Sync)
            {
                ChangeSchema(keys, install);
                serving = _server != null;
            }
            try
            {
                if (!serving && keys.Length > 0)
                {
                    Dictionary<string, object> request = WmiChannel.Request("schema", null, null);
                    request["keys"] = keys;
                    request["install"] = install;
                    WmiChannel.Call(request);
                }
            }
            catch (ManagementException)
            {
                // No provider running: it registers its classes itself when it starts.
            }
        }

        private static void ChangeSchema(string[] keys, bool install)
        {
            foreach (string key in keys)
            {
                if (install)
                {
                    Schema.Add(key);
                }
                else
                {
                    Schema.Remove(key);
                }
            }
        }

        /// <summary>Delivers to the subscribers of this process's channel (a process that serves no channel has none).</summary>
        internal static void Fire(object eventData)
        {
            ProvidedClass pc = Describe(eventData.GetType());
            if (pc == null || !pc.IsEvent)
            {
                throw new ArgumentException(eventData.GetType() + " is not an [InstrumentationClass(InstrumentationType.Event)] class.");
            }
            Dispatch(pc.Key, RowOf(pc, eventData));
        }

        private static bool IsInstalled(string key)
        {
            ProvidedClass pc;
            return Schema.Contains(key) || (Classes.TryGetValue(key, out pc) && pc.IsEvent);
        }

        private static void Dispatch(string key, WmiRow row)
        {
            Subscriber[] targets;
            lock (Sync)
            {
                if (!IsInstalled(key))
                {
                    throw new DirectoryNotFoundException("The WMI schema of event class " + key + " is not installed.");
                }
                targets = Subscribers.Where(s => SameName(s.Key, key) && s.Query.Matches(row.Values)).ToArray();
            }
            Dictionary<string, object> frame = row.ToRecord();
            foreach (Subscriber subscriber in targets)
            {
                try
                {
                    lock (subscriber)
                    {
                        Wire.WriteFrame(subscriber.Stream, frame);
                    }
                }
                catch (Exception)
                {
                    Unsubscribe(subscriber);
                    subscriber.Stream.Close();
                }
            }
        }

        /// <summary>Answers a subscription request; returns null (after replying) when it is refused.</summary>
        internal static Subscriber Subscribe(Dictionary<string, object> request, Stream stream)
        {
            try
            {
                var subscriber = new Subscriber { Query = WqlQuery.Parse((string)request["query"]), Stream = stream };
                subscriber.Key = request["ns"] + ":" + subscriber.Query.ClassName;
                lock (Sync)
                {
                    if (!IsInstalled(subscriber.Key))
                    {
                        Find((string)request["ns"], subscriber.Query.ClassName);
                        throw new ManagementException(ManagementStatus.InvalidClass, subscriber.Key + " is not an event class.");
                    }
                }
                lock (subscriber)
                {
                    Wire.WriteFrame(stream, Reply());
                    lock (Sync)
                    {
                        Subscribers.Add(subscriber);
                    }
                }
                return subscriber;
            }
            catch (Exception e)
            {
                Wire.WriteFrame(stream, Failure(e));
                return null;
            }
        }

        internal static void Unsubscribe(Subscriber subscriber)
        {
            lock (Sync)
            {
                Subscribers.Remove(subscriber);
            }
        }

        /// <summary>Serves one channel request: ping, enum, get, params, invoke, put, delete, schema.</summary>
        internal static Dictionary<string, object> Handle(Dictionary<string, object> request)
        {
            try
            {
                string ns = request["ns"] as string;
                string className = request["class"] as string;
                object value;
                var keys = (request.TryGetValue("keys", out value) ? value : null) as Dictionary<string, object> ?? Wire.NewRecord();
                Dictionary<string, object> reply = Reply();
                string op = (string)request["op"];
                string key = ns + ":" + className;
                ProvidedClass pc = op == "enum" || op == "get" || op == "params" || op == "invoke" || op == "put" ? Find(ns, className) : null;
                switch (op)
                {
                    case "ping":
                        lock (Sync)
                        {
                            if (!Classes.Values.Any(c => SameName(c.Namespace, ns)))
                            {
                                throw new ManagementException(ManagementStatus.InvalidNamespace, "No provider serves namespace " + ns + ".");
                            }
                        }
                        break;
                    case "enum":
                        WqlQuery query = WqlQuery.Parse((string)request["query"]);
                        reply["rows"] = EnumerateObjects(pc).Select(o => RowOf(pc, o)).Where(r => query.Matches(r.Values)).Select(r => (object)r.ToRecord()).ToArray();
                        break;
                    case "get":
                        reply["rows"] = new object[] { RowOf(pc, Bind(pc, keys)).ToRecord() };
                        break;
                    case "params":
                        reply["names"] = FindTask(pc, (string)request["method"]).GetParameters().Where(p => !p.IsOut).Select(NameOf).ToArray();
                        break;
                    case "invoke":
                        Invoke(pc, keys, request, reply);
                        break;
                    case "put":
                        object instance = Bind(pc, keys);
                        var values = (Dictionary<string, object>)request["props"];
                        foreach (Member member in pc.Members.Where(m => m.IsConfiguration && values.ContainsKey(m.Name)))
                        {
                            var property = member.Info as PropertyInfo;
                            if (property != null)
                            {
                                property.SetValue(instance, ConvertTo(values[member.Name], property.PropertyType), null);
                            }
                            else
                            {
                                ((FieldInfo)member.Info).SetValue(instance, ConvertTo(values[member.Name], ((FieldInfo)member.Info).FieldType));
                            }
                        }
                        if (pc.Commit != null)
                        {
                            pc.Commit.Invoke(pc.Commit.IsStatic ? null : instance, null);
                        }
                        reply["rows"] = new object[] { RowOf(pc, instance).ToRecord() };
                        break;
                    case "delete":
                        if (keys.Count > 0)
                        {
                            throw new ManagementException(ManagementStatus.NotSupported, "Deleting instances of " + className + " is not supported.");
                        }
                        lock (Sync)
                        {
                            // Removing a class here only drops it from this process's tables and
                            // schema set, and nothing is removed from any persistent repository as
                            // on Windows.
                            if (!(Classes.Remove(key) | Schema.Remove(key)))
                            {
                                throw new ManagementException(ManagementStatus.NotFound, "Class " + key + " not found.");
                            }
                        }
                        break;
                    case "schema":
                        lock (Sync)
                        {
                            ChangeSchema((string[])request["keys"], (bool)request["install"]);
                        }
                        break;
                    default:
                        throw new ManagementException(ManagementStatus.NotSupported, "Unknown channel operation.");
                }
                return reply;
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }

        private static Dictionary<string, object> Reply()
        {
            Dictionary<string, object> reply = Wire.NewRecord();
            reply["status"] = 0;
            return reply;
        }

        /// <summary>Provider exceptions become Failed; a missing event schema becomes NotFound.</summary>
        private static Dictionary<string, object> Failure(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            var me = e as ManagementException;
            Dictionary<string, object> reply = Wire.NewRecord();
            reply["status"] = (int)(me != null ? me.ErrorCode : e is DirectoryNotFoundException ? ManagementStatus.NotFound : ManagementStatus.Failed);
            reply["message"] = me != null ? me.Message : "The provider failed: " + e.GetType().FullName + ": " + e.Message;
            return reply;
        }

        /// <summary>A published class, or an event class only installed through an installer.</summary>
        private static ProvidedClass Find(string ns, string className)
        {
            lock (Sync)
            {
                ProvidedClass pc;
                string key = ns + ":" + className;
                if (Classes.TryGetValue(key, out pc))
                {
                    return pc;
                }
                if (Schema.Contains(key))
                {
                    return new ProvidedClass { Namespace = ns, Name = className, IsEvent = true };
                }
                if (!Classes.Values.Any(c => SameName(c.Namespace, ns)))
                {
                    throw new ManagementException(ManagementStatus.InvalidNamespace, "No provider serves namespace " + ns + ".");
                }
                throw new ManagementException(ManagementStatus.InvalidClass, "Class " + className + " not found in namespace " + ns + ".");
            }
        }

        private static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static T Attr<T>(ICustomAttributeProvider target) where T : Attribute
        {
            return target.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
        }

        private static ProvidedClass Describe(Type type)
        {
            var entity = Attr<ManagementEntityAttribute>(type);
            var instrumented = Attr<InstrumentationClassAttribute>(type);
            if (entity == null && (instrumented == null || instrumented.InstrumentationType == InstrumentationType.Abstract))
            {
                return null;
            }
            var configuration = Attr<WmiConfigurationAttribute>(type.Assembly);
            var instrumentedAssembly = Attr<InstrumentedAttribute>(type.Assembly);
            string entityNs = configuration != null ? configuration.Scope : null;
            string eventNs = instrumentedAssembly != null ? instrumentedAssembly.NamespaceName : null;
            string ns = entity != null ? entityNs ?? eventNs : eventNs ?? entityNs;
            var pc = new ProvidedClass
            {
                Type = type,
                IsEvent = entity == null && instrumented.InstrumentationType == InstrumentationType.Event,
                Name = entity != null && !string.IsNullOrEmpty(entity.Name) ? entity.Name : type.Name,
                Namespace = ManagementPath.NormalizeNamespace(string.IsNullOrEmpty(ns) ? @"root\default" : ns)
            };
            IEnumerable<MemberInfo> members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>().Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
            foreach (MemberInfo info in members)
            {
                var tag = info.GetCustomAttributes(typeof(ManagementMemberAttribute), true).OfType<ManagementMemberAttribute>()
                    .FirstOrDefault(a => a is ManagementKeyAttribute || a is ManagementProbeAttribute || a is ManagementConfigurationAttribute);
                if (entity == null || tag != null)
                {
                    pc.Members.Add(new Member
                    {
                        Name = tag != null && tag.Name != null ? tag.Name : info.Name,
                        Info = info,
                        IsKey = info.IsDefined(typeof(ManagementKeyAttribute), true),
                        IsConfiguration = info.IsDefined(typeof(ManagementConfigurationAttribute), true)
                    });
                }
            }
            MethodInfo[] methods = type.GetMethods(PublicMembers);
            pc.Enumerator = methods.FirstOrDefault(m => m.IsStatic && m.IsDefined(typeof(ManagementEnumeratorAttribute), true));
            pc.Commit = methods.FirstOrDefault(m => m.IsDefined(typeof(ManagementCommitAttribute), true));
            pc.Binder = (MethodBase)methods.FirstOrDefault(m => m.IsStatic && m.IsDefined(typeof(ManagementBindAttribute), true))
                ?? type.GetConstructors().FirstOrDefault(c => c.IsDefined(typeof(ManagementBindAttribute), true));
            return pc;
        }

        private static string NameOf(ParameterInfo parameter)
        {
            var named = Attr<ManagementNameAttribute>(parameter);
            return named != null ? named.Name : parameter.Name;
        }

        /// <summary>The static [ManagementEnumerator], null elements skipped.</summary>
        private static List<object> EnumerateObjects(ProvidedClass pc)
        {
            var items = pc.Enumerator == null ? null : pc.Enumerator.Invoke(null, null) as IEnumerable;
            return items == null ? new List<object>() : items.Cast<object>().Where(o => o != null).ToList();
        }

        private static WmiRow RowOf(ProvidedClass pc, object instance)
        {
            var row = new WmiRow { Namespace = pc.Namespace, ClassName = pc.Name, Values = Wire.NewRecord() };
            foreach (Member member in pc.Members)
            {
                var property = member.Info as PropertyInfo;
                row.Values[member.Name] = property != null ? property.GetValue(instance, null) : ((FieldInfo)member.Info).GetValue(instance);
            }
            row.KeyNames = pc.Members.Where(m => m.IsKey).Select(m => m.Name).ToArray();
            return row;
        }

        /// <summary>The [ManagementBind] constructor or method, arguments matched by [ManagementName]; else a search of the enumeration.</summary>
        private static object Bind(ProvidedClass pc, Dictionary<string, object> keys)
        {
            object instance;
            if (pc.Binder == null)
            {
                instance = EnumerateObjects(pc).FirstOrDefault(o => WqlQuery.KeysMatch(RowOf(pc, o).Values, keys));
            }
            else
            {
                ParameterInfo[] parameters = pc.Binder.GetParameters();
                var args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    object value;
                    if (!keys.TryGetValue(NameOf(parameters[i]), out value) && !(keys.Count == 1 && keys.TryGetValue(string.Empty, out value)))
                    {
                        throw new ManagementException(ManagementStatus.InvalidObjectPath, "The path of " + pc.Name + " lacks key " + NameOf(parameters[i]) + ".");
                    }
                    args[i] = ConvertTo(value, parameters[i].ParameterType);
                }
                var constructor = pc.Binder as ConstructorInfo;
                instance = constructor != null ? constructor.Invoke(args) : pc.Binder.Invoke(null, args);
            }
            if (instance == null)
            {
                throw new ManagementException(ManagementStatus.NotFound, "No instance of " + pc.Name + " has these keys.");
            }
            return instance;
        }

        private static MethodInfo FindTask(ProvidedClass pc, string name)
        {
            MethodInfo method = pc.Type == null ? null : pc.Type.GetMethods(PublicMembers)
                .FirstOrDefault(m => SameName(m.Name, name) && m.IsDefined(typeof(ManagementTaskAttribute), true));
            if (method == null)
            {
                throw new ManagementException(ManagementStatus.InvalidMethod, "Class " + pc.Name + " has no method " + name + ".");
            }
            return method;
        }

        /// <summary>Static tasks directly, instance tasks on the bound instance; replies ReturnValue and the out/ref values.</summary>
        private static void Invoke(ProvidedClass pc, Dictionary<string, object> keys, Dictionary<string, object> request, Dictionary<string, object> reply)
        {
            MethodInfo method = FindTask(pc, (string)request["method"]);
            if (!method.IsStatic && keys.Count == 0)
            {
                throw new ManagementException(ManagementStatus.InvalidMethod, method.Name + " is an instance method: invoke it on an instance of " + pc.Name + ".");
            }
            object target = method.IsStatic ? null : Bind(pc, keys);
            ParameterInfo[] parameters = method.GetParameters();
            var named = request["args"] as Dictionary<string, object>;
            var positional = request["pargs"] as object[];
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                object value = null;
                if (positional != null && i < positional.Length)
                {
                    value = positional[i];
                }
                else if (named != null)
                {
                    named.TryGetValue(NameOf(parameters[i]), out value);
                }
                Type type = parameters[i].ParameterType;
                args[i] = ConvertTo(parameters[i].IsOut ? null : value, type.IsByRef ? type.GetElementType() : type);
            }
            object result = method.Invoke(target, args);
            Dictionary<string, object> output = Wire.NewRecord();
            if (method.ReturnType != typeof(void))
            {
                output["ReturnValue"] = result;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    output[NameOf(parameters[i])] = args[i];
                }
            }
            reply["out"] = output;
            reply["names"] = parameters.Select(NameOf).ToArray();
            reply["byref"] = parameters.Select(p => p.ParameterType.IsByRef).ToArray();
        }

        /// <summary>Client values to the provider's types (char[] from string, int from long, enum from int, ...).</summary>
        private static object ConvertTo(object value, Type target)
        {
            if (value == null || target.IsInstanceOfType(value))
            {
                return value ?? (target.IsValueType ? Activator.CreateInstance(target) : null);
            }
            target = Nullable.GetUnderlyingType(target) ?? target;
            var array = value as Array;
            try
            {
                if (target.IsArray && array != null)
                {
                    Array result = Array.CreateInstance(target.GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        result.SetValue(ConvertTo(array.GetValue(i), target.GetElementType()), i);
                    }
                    return result;
                }
                return target == typeof(char[]) ? value.ToString().ToCharArray()
                    : target == typeof(string) && value is char[] ? new string((char[])value)
                    : target.IsEnum ? Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture))
                    : target == typeof(Guid) ? new Guid(value.ToString())
                    : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new ManagementException(ManagementStatus.InvalidParameter, string.Format("{0} cannot be passed as {1}: {2}", value, target.Name, e.Message));
            }
        }
    }
}
