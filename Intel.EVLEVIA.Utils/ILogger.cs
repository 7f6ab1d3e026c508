/*
 * Defines the logging calls the service pieces make: per-level text and exception overloads,
 * support-log entries, formatted lines and event-log entries. EvleviaLogger implements it.
 */
using System;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Logging contract shared by the service pieces; the service exports EvleviaLogger.Instance under it.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Sets the name of the file that later level writes go to.
        /// </summary>
        void Init(string name);
        void Verbose(string message);
        void Verbose(Exception ex);
        void Info(string message);
        void Info(Exception ex);
        void Warning(string message);
        void Warning(Exception ex);
        void Error(string message);
        void Error(Exception ex);
        void Error(Exception ex, string message);
        void Critical(Exception ex, string message);
        void SupportInfo(string message);
        void SupportInfo(Exception ex, string message);
        void SupportInfo(MessagesId messageId);
        void Log(LoggingLevel level, string format, params object[] args);
        void Log(LoggingLevel level, Exception ex);
        void LogStringEventLog(int eventId, string text, SeverityLevel severityLevel);
    }

    /// <summary>
    /// Ordered from Debug up to Error; EvleviaLogger writes the level's name, such as Info, at the
    /// start of each line.
    /// </summary>
    public enum LoggingLevel
    {
        Debug,
        Verbose,
        Info,
        Warning,
        Error
    }
}
