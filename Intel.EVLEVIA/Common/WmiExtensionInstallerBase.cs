using System.ComponentModel;
using System.Management.Instrumentation;

namespace Intel.EVLEVIA.Common
{
    /// <summary>
    /// Installer of the WMI provider schema of the assembly that subclasses it (installutil); the
    /// subclasses stay empty, RunInstaller is inherited.
    /// </summary>
    [RunInstaller(true)]
    public class WmiExtensionInstallerBase : DefaultManagementInstaller
    {
    }
}
