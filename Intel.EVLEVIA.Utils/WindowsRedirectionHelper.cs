using System;
using System.Runtime.InteropServices;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Turns the WOW64 file-system redirection of the calling thread off and back on (kernel32),
    /// so a 32-bit process reaches the native system folder.
    /// </summary>
    public static class WindowsRedirectionHelper
    {
        /// <summary>
        /// Turns redirection off; <paramref name="oldValue"/> receives what Revert needs.
        /// </summary>
        public static bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue)
        {
            return NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue);
        }

        /// <summary>
        /// Turns redirection back on with the value Disable returned.
        /// </summary>
        public static bool Wow64RevertWow64FsRedirection(IntPtr oldValue)
        {
            return NativeMethods.Wow64RevertWow64FsRedirection(oldValue);
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);
        }
    }
}
