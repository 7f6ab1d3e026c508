/*
 * Loads each named assembly from the program's base folder and runs every installer in it that is
 * marked to run, the way installutil would. Each installer is installed and then committed in
 * turn.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Intel.EVLEVIA.ServiceManager.MessageEvent
{
    /// <summary>
    /// Runs the installers of assemblies in the service's folder again, as installutil does,
    /// so that their WMI schema is registered anew.
    /// </summary>
    public static class EVLEVIA_InstallerHelper
    {
        /// <summary>
        /// Each file name is combined with the application base directory, so relative names
        /// resolve there. An exception from loading, creating or running an installer stops the
        /// loop. Installers that already committed stay committed, because Rollback is never
        /// called.
        /// </summary>
        public static void InstallUtils(string[] assemblyFileNames)
        {
            foreach (var fileName in assemblyFileNames)
            {
                var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
                // Only concrete Installer subclasses that carry RunInstaller(true), including one
                // inherited from a base class, are run. Abstract types and types marked
                // RunInstaller(false) are skipped.
                var installers = assembly.GetTypes().Where(type => typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract &&
                    type.GetCustomAttributes(typeof(RunInstallerAttribute), true).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller));
                foreach (var type in installers)
                {
                    // Activator needs a public parameterless constructor, and each installer gets
                    // its own empty state dictionary for Install and Commit.
                    var installer = (Installer)Activator.CreateInstance(type);
                    IDictionary state = new Hashtable();
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        }
    }
}
