using System;
using System.Diagnostics;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Starts a program of a tile (a third-party application or the hybrid bottom application)
    /// with its arguments; environment variables in the command are expanded.
    /// </summary>
    public static class CommandLauncher
    {
        public static void Launch(string command, string arguments)
        {
            Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(command), arguments ?? string.Empty)
            {
                UseShellExecute = true
            });
        }
    }
}
