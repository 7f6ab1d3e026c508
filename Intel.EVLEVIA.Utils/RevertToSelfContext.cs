using System;
using System.Security;
using System.Security.Principal;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Runs a block under the process's own identity instead of the impersonated caller's, and
    /// impersonates the caller again on Dispose.
    /// </summary>
    public sealed class RevertToSelfContext : IDisposable
    {
        private WindowsImpersonationContext _context;

        public RevertToSelfContext()
        {
            try
            {
                _context = WindowsIdentity.Impersonate(IntPtr.Zero);
            }
            catch (SecurityException)
            {
                // Mono on Unix has no impersonation: token 0 means uid 0 there, which a process that
                // is not root may not switch to. Nothing is impersonated, so nothing is dropped.
                _context = null;
            }
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Undo();
                _context.Dispose();
                _context = null;
            }
        }
    }
}
