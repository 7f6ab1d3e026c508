using System.Diagnostics;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Common.Extensions
{
    /// <summary>
    /// Small helpers of the UI start-up: trace output of a step or a count, and the blank-text test.
    /// </summary>
    public static class DiagnosticExtensions
    {
        /// <summary>
        /// Writes the text to the trace listeners.
        /// </summary>
        public static void Out(this string text)
        {
            Trace.WriteLine(text);
        }

        /// <summary>
        /// Writes the value with its label to the trace listeners.
        /// </summary>
        public static void Out(this int value, string label)
        {
            Trace.WriteLine(label + ": " + value);
        }

        /// <summary>
        /// True when the text is null, empty or only white space.
        /// </summary>
        public static bool IsTrimmedStringNullOrEmpty(this string text)
        {
            return StringUtils.IsTrimmedStringNullOrEmpty(text);
        }
    }
}
