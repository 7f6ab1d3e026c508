using System;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    /// <summary>
    /// Windows Backup settings
    /// </summary>
    internal class WindowsBackupSettings
    {
        /// <summary>
        /// Gets the presentable name used by Windows backup.
        /// </summary>
        /// <value>The name of the presentable.</value>
        public static string PresentableName
        {
            // Each read opens the key anew, closes it after the read and returns the value read; a
            // nonzero result from the open or the read throws.
            get
            {
                RegistryInterface regIf = new RegistryInterface();
                long result = regIf.Open(RegistryInterface.HkeyLocalMachine, "Software\\Microsoft\\Windows\\CurrentVersion\\WindowsBackup\\ScheduleParams\\TargetDevice");
                if (result != 0)
                    throw new Exception("Open reg failed: " + result);
                // Starts empty so an existing value with no text comes back as an empty name.
                string name = string.Empty;
                result = regIf.Read("PresentableName", ref name);
                regIf.Close();
                if (result != 0)
                    throw new Exception("Open reg failed: " + result);
                return name;
            }
        }
    }
}
