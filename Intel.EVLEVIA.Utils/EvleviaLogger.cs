/*
 * Appends timestamped lines to text files under the common application data folder, and writes
 * entries to the Windows event log. Each level method goes through Write, which prefixes the level
 * and targets the file named by the last Init call. Support messages go through Append straight to
 * SupportInfo.log. One lock serialises all appends. The static instance is also what MEF exports
 * as ILogger, so Init on it renames the log for every holder of that instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// File logger: one log file per name given to Init, a support log beside it, and the event log.
    /// Instance is the program's own logger; MEF hands it out as ILogger.
    /// </summary>
    public class EvleviaLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Created with the type, so Instance and the exported property always return this same
        /// object.
        /// </summary>
        private static readonly EvleviaLogger _instance = new EvleviaLogger();
        private readonly object _sync = new object();
        /// <summary>
        /// Until Init is called, level lines go to Evlevia.log.
        /// </summary>
        private string _name = "Evlevia";

        public static EvleviaLogger Instance
        {
            get { return _instance; }
        }

        [Export(typeof(ILogger))]
        public ILogger ExportedLogger
        {
            get { return Instance; }
        }

        /// <summary>
        /// The folder that holds the log files.
        /// </summary>
        public static string LogFilePath
        {
            get
            {
                // Computed on each call; both folder names come from the invariant message table,
                // not the user's language.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    LocalizedMessages.GetMessage(NonLocalizedMessagesId.ProgramDataFolderName),
                                    LocalizedMessages.GetMessage(NonLocalizedMessagesId.LogsFolderName));
            }
        }

        public void Init(string name)
        {
            _name = name;
        }

        public void Verbose(string message) { Write(LoggingLevel.Verbose, message); }
        public void Verbose(Exception ex) { Write(LoggingLevel.Verbose, ex.ToString()); }
        public void Info(string message) { Write(LoggingLevel.Info, message); }
        public void Info(Exception ex) { Write(LoggingLevel.Info, ex.ToString()); }
        public void Warning(string message) { Write(LoggingLevel.Warning, message); }
        public void Warning(Exception ex) { Write(LoggingLevel.Warning, ex.ToString()); }
        public void Error(string message) { Write(LoggingLevel.Error, message); }
        public void Error(Exception ex) { Write(LoggingLevel.Error, ex.ToString()); }
        public void Error(Exception ex, string message) { Write(LoggingLevel.Error, message + Environment.NewLine + ex); }

        public void Critical(Exception ex, string message)
        {
            // Critical entries are written at Error level with a CRITICAL prefix, then copied to
            // the support log.
            Write(LoggingLevel.Error, "CRITICAL " + message + Environment.NewLine + ex);
            SupportInfo(ex, message);
        }

        public void SupportInfo(string message)
        {
            Append("SupportInfo", message);
        }

        public void SupportInfo(Exception ex, string message)
        {
            Append("SupportInfo", message + Environment.NewLine + ex);
        }

        public void SupportInfo(MessagesId messageId)
        {
            SupportInfo(LocalizedMessages.GetUnlocalizedMessage(messageId));
        }

        public void Log(LoggingLevel level, string format, params object[] args)
        {
            // With no arguments the format is written as is, so braces in it need no escaping;
            // with arguments, string.Format throws FormatException on a malformed format.
            Write(level, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public void Log(LoggingLevel level, Exception ex)
        {
            Write(level, ex.ToString());
        }

        /// <summary>
        /// Writes to the Windows event log under the service's event-log source.
        /// </summary>
        public void LogStringEventLog(int eventId, string text, SeverityLevel severityLevel)
        {
            // Severities at or above Error map to Error, Warning maps to Warning, and every other
            // severity maps to Information.
            var type = severityLevel >= SeverityLevel.Error ? EventLogEntryType.Error
                     : severityLevel == SeverityLevel.Warning ? EventLogEntryType.Warning
                     : EventLogEntryType.Information;
            try
            {
                var source = LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceEventLogName);
                // Creating a source needs administrator rights; a failure here or in WriteEntry is
                // caught and written to the file log instead.
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, LocalizedMessages.GetMessage(NonLocalizedMessagesId.EventLogLogName));
                EventLog.WriteEntry(source, text, type, eventId);
            }
            catch (Exception ex)
            {
                Error(ex, "Event log: " + text);
            }
        }

        private void Write(LoggingLevel level, string message)
        {
            // Example: Warning with "disk low" becomes "Warning\tdisk low", and Append puts
            // "<timestamp>\t" in front and a newline after.
            Append(_name, string.Format("{0}\t{1}", level, message));
        }

        private void Append(string fileName, string line)
        {
            lock (_sync)
            {
                // IO and access failures are swallowed, so logging never throws them to the caller
                // and the line is simply lost.
                try
                {
                    // Runs on every append, so a deleted log folder is created again.
                    Directory.CreateDirectory(LogFilePath);
                    File.AppendAllText(Path.Combine(LogFilePath, fileName + ".log"),
                                       DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
