using System;
using System.Runtime.InteropServices;

namespace Intel.EVLEVIA.ServiceManager.Service
{
    /// <summary>
    /// What Windows' power management allows on this machine.
    /// </summary>
    internal static class WindowsPowerManagement
    {
        /// <summary>
        /// Whether the machine can sleep (powrprof); false where Windows' power management is
        /// missing.
        /// </summary>
        public static bool SuspendEnabled()
        {
            try
            {
                return NativeMethods.IsPwrSuspendAllowed();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }

        private static class NativeMethods
        {
            [DllImport("powrprof.dll")]
            [return: MarshalAs(UnmanagedType.U1)]
            internal static extern bool IsPwrSuspendAllowed();
        }
    }
}
