#region Using Directives

using System;
using System.Management;
using System.Management.Instrumentation;
using System.Collections;
using System.ComponentModel;

#endregion
namespace Intel.EVLEVIA.ServiceManager.MessageEvent
{
    /// <summary>
    /// Runs during uninstall to remove the event class from the root\SynoLor namespace before the
    /// default project uninstall.
    /// </summary>
    [RunInstaller(true)]
    public class WmiInstrumentationInstaller : DefaultManagementProjectInstaller
    {
        public override void Uninstall(IDictionary savedState)
        {
            // Uninstall the WMI class we registered during the Install() phase
            try
            {
                ManagementClass EVLEVIAMessageEventClass = new ManagementClass("root\\SynoLor:EVLEVIA_MessageEvent");
                EVLEVIAMessageEventClass.Delete();
            }
            catch (Exception e)
            {
                // A failed delete is only printed so the base uninstall below still runs.
                System.Console.WriteLine(e.ToString());
            }
            // Kept in its own try so its failure is printed the same way and never aborts the
            // uninstall.
            try
            {
                // Uninstall other classes, etc.
                base.Uninstall(savedState);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }
    }
}
