using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Security.Authenticode
{
    /// <summary>
    /// Code-signing checks run before the program uses its own code: the Authenticode signature of
    /// the native libraries it loads, and the strong name of its assemblies and their references.
    /// A failed check stops the program.
    /// </summary>
    public class SafeCode
    {
        private const int MaxReferenceDepth = 4;
        private readonly StringBuilder _log = new StringBuilder();

        /// <summary>
        /// What the checks found, for the caller's log.
        /// </summary>
        public string Log
        {
            get { return _log.ToString(); }
        }

        /// <summary>
        /// Checks the Authenticode signature of each listed native library found in the program's folder.
        /// </summary>
        public static void TestSafeCode(List<string> unmanagedDlls, Action<string, string> onError)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var ok = unmanagedDlls.Select(dll => Path.Combine(folder, dll))
                                  .Where(File.Exists)
                                  .All(Authenticode.VerifyFileTrust);
            new SafeCode().TestSafeCode(ok, onError);
        }

        /// <summary>
        /// Reports a failed check to the user (onError) or to the event log, and stops the program.
        /// </summary>
        public void TestSafeCode(bool ok, Action<string, string> onError)
        {
            if (ok)
                return;
            var message = LocalizedMessages.GetMessage(MessagesId.IntelCodeCompromisedCannotContinue);
            if (onError != null)
                onError(message, LocalizedMessages.GetMessage(MessagesId.ProductName));
            else
                WriteToEventLog(message + Environment.NewLine + Log, EventLogEntryType.Error, true);
            Environment.Exit(-1);
        }

        /// <summary>
        /// Checks the localized resource assemblies of the culture (the program folder's culture
        /// subfolder): each must carry this program's strong name.
        /// </summary>
        public static void TestSafeLocalizationResources(string culture, Action<string, string> onError)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, culture ?? string.Empty);
            if (string.IsNullOrEmpty(culture) || !Directory.Exists(folder))
                return;
            var executing = Assembly.GetExecutingAssembly().GetName();
            var safeCode = new SafeCode();
            bool ok;
            try
            {
                ok = Directory.GetFiles(folder, "*.resources.dll")
                              .All(file => StrongNameMatch(Assembly.ReflectionOnlyLoadFrom(file).GetName(), executing));
            }
            catch (Exception e)
            {
                safeCode._log.AppendLine(e.ToString());
                ok = false;
            }
            safeCode.TestSafeCode(ok, onError);
        }

        public static bool StrongNameMatch(AssemblyName assemblyName, AssemblyName reference)
        {
            var token = assemblyName.GetPublicKeyToken();
            return token != null && token.Length > 0 && token.SequenceEqual(reference.GetPublicKeyToken() ?? new byte[0]);
        }

        /// <summary>
        /// The assemblies that the given one references from the program's folder must carry this
        /// program's strong name, down to their own references; others must be strong-named.
        /// </summary>
        public bool ValidateReferencedAssembliesSignature(Assembly assembly, string folder, int depth)
        {
            var executing = Assembly.GetExecutingAssembly().GetName();
            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                var file = new[] { ".dll", ".exe" }.Select(ext => Path.Combine(folder, reference.Name + ext)).FirstOrDefault(File.Exists);
                if (file == null)
                {
                    var token = reference.GetPublicKeyToken();
                    if (token == null || token.Length == 0)
                    {
                        _log.AppendLine("Not signed: " + reference.FullName);
                        return false;
                    }
                    continue;
                }

                var referenced = Assembly.ReflectionOnlyLoadFrom(file);
                if (!StrongNameMatch(referenced.GetName(), executing))
                {
                    _log.AppendLine("Not strong-named with this program's key: " + referenced.FullName);
                    return false;
                }
                _log.AppendLine("Valid: " + referenced.FullName);
                if (depth < MaxReferenceDepth && !ValidateReferencedAssembliesSignature(referenced, folder, depth + 1))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes to the event log under the service's source (service) or the application's.
        /// </summary>
        public static void WriteToEventLog(string message, EventLogEntryType type, bool service)
        {
            var source = LocalizedMessages.GetMessage(service ? NonLocalizedMessagesId.ServiceEventLogName : NonLocalizedMessagesId.GuiEventLogName);
            try
            {
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, LocalizedMessages.GetMessage(NonLocalizedMessagesId.EventLogLogName));
                EventLog.WriteEntry(source, message, type);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, message);
            }
        }
    }
}
