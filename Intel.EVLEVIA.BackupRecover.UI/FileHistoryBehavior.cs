/*
 * Builds BackupSettings for File History from the current user's configuration XML under
 * LocalApplicationData and from the last run time that WMI reports for the user's SID.
 * LoadSettings replaces Settings on every call. Tasks, FileHistoryFrequencyString and
 * FileHistoryFormattedTarget read that object, so LoadSettings must run first. The other methods
 * open the File History Control Panel page, run FileHistory.exe, and map a volume name to a drive
 * letter by probing every letter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Intel.EVLEVIA.BackupRecover.Common;
using Intel.EVLEVIA.BackupRecover.Common.WMI;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.Utils;
using WmiBackupRecover = Intel.EVLEVIA.BackupRecover.Common.WMI.BackupRecover;

namespace Intel.EVLEVIA.BackupRecover.UI
{
    /// <summary>
    /// Behavior from Windows 8 on. It reads the per-user File History configuration
    /// XML and the last run time, and opens File History.
    /// </summary>
    class FileHistoryBehavior : IBackupBehavior
    {
        /// <summary>
        /// Shared by every instance and filled on first use of Sid.
        /// </summary>
        private static SecurityIdentifier _sid;

        public string WatcherString
        {
            get
            {
                return GlobalApplicationInfo.BackupRecoverGuid.ToString();
            }
        }

        private readonly string _configPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
              + "\\Microsoft\\Windows\\FileHistory\\Configuration\\Config1.xml";


        public BackupSettings Settings { get; set; }

        
        public BackupSettings LoadSettings()
        {
            try
            {
                // A fresh object on each call, so values from an earlier load never carry over;
                // when the file is missing, only the last-run time is filled.
                Settings = new BackupSettings();

                if (File.Exists(_configPath))
                {
                    var xDoc = new XmlDocument();
                    // With no resolver, the loader fetches no external DTDs or entities that the
                    // file references.
                    xDoc.XmlResolver = null;
                    xDoc.Load(_configPath);

                    XmlNode cfgNode = xDoc.SelectSingleNode("DataProtectionUserConfig");
                    if (cfgNode != null)
                    {
                        var fileHistoryState = cfgNode.SelectSingleNode("DPStatus");
                        if (fileHistoryState != null)
                        {
                            var status = fileHistoryState.InnerText.Trim();
                            // Exact, case-sensitive match after trimming, so " ENABLED " counts
                            // and "Enabled" does not. Here, configured means enabled.
                            Settings.FileHistoryEnabled = "ENABLED".Equals(status);
                            Settings.IsConfigured = Settings.FileHistoryEnabled;
                        }

                        var fileHistoryFrequency = cfgNode.SelectSingleNode("DPFrequency");
                        if (fileHistoryFrequency != null)
                        {
                            // Int32.Parse throws on non-numeric text; the catch below logs it, and
                            // the remaining steps, including the last-run lookup, are skipped.
                            Settings.FileHistoryFrequency = Int32.Parse(fileHistoryFrequency.InnerText.Trim());
                        }
                    }
                }

                Settings.LastTimeTaskRun = WmiBackupRecover.GetLastTimeFileHistoryRun(Sid.ToString());
                Settings.RestoreOptionAvailable = Settings.FileHistoryEnabled;
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the partly filled Settings is still returned.
                EvleviaLogger.Instance.Error(ex);
            }

            return Settings;
        }


        public string FileHistoryFormattedTarget
        {
            get
            {
                // Example: target name "Backup" with letter "E" gives "Backup (E:\)".
                return Settings.FileHistoryTargetName + " (" + Settings.FileHistoryTargetLetter + ":\\)";
            }
        }

        public List<ViewModel.BackupAndRestoreTaskViewModel> Tasks
        {
            get
            {
                // A new list on each read: an On/Off row whose FileHistoryEnabled setter fills
                // Details and its color, a frequency row, and a last-backup row with the task
                // status.
                return new List<ViewModel.BackupAndRestoreTaskViewModel>
                {
                    new ViewModel.BackupAndRestoreTaskViewModel
                    {
                        Name = Resources.SoftwareMonitor_FileHistory,
                        FileHistoryEnabled = Settings.FileHistoryEnabled
                    },
                    new ViewModel.BackupAndRestoreTaskViewModel
                    {
                        Name = Resources.Frequency,
                        Details = (FileHistoryFrequencyString)
                    },
                    new ViewModel.BackupAndRestoreTaskViewModel
                    {
                        Name = Resources.BackupRecover_Tasks_Last_Backup,
                        Details = Settings.IsConfigured ? Settings.LastTimeTaskRun.ToTaskTime()
                            : Resources.BackupRecover_SummaryViewModel_NotYetSetUp,
                        TaskStatus = Settings.BackupStatus
                    }
                };
            }
        }

        /// <summary>
        /// Opens the page without waiting. The password is unused, and a failure in Process.Start
        /// reaches the caller.
        /// </summary>
        public void LaunchBackup(SecureString password)
        {
            var startInfo = new ProcessStartInfo("Control.exe", "/name Microsoft.FileHistory")
            {
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }

        public void BrowseRestoredFiles()
        {
            var wow64Value = new IntPtr();

            // Same pattern as the backup setup launch: redirection is reverted in finally,
            // WaitForExit blocks until FileHistory.exe closes, and failures are only logged.
            WindowsRedirectionHelper.Wow64DisableWow64FsRedirection(ref wow64Value);
            var backupStatusProcess = new Process
            {
                StartInfo = 
                {
                    UseShellExecute = true,
                    FileName = Environment.SystemDirectory + @"\FileHistory.exe",
                    CreateNoWindow = true
                }
            };
            try
            {
                backupStatusProcess.Start();
                backupStatusProcess.WaitForExit();
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
            }
            finally
            {
                backupStatusProcess.Dispose();
                WindowsRedirectionHelper.Wow64RevertWow64FsRedirection(wow64Value);
            }
        }


        /// <summary>
        /// Returns the first lower-case letter from a to z whose volume name equals volumeGuid
        /// exactly, or null for null input or no match. Letters without a volume make the call
        /// return false and are skipped.
        /// </summary>
        public string GetVolumeLetter(string volumeGuid)
        {
            if (volumeGuid == null) return null;

            for (char letter = 'a'; letter <= 'z'; letter++)
            {
                var sb = new StringBuilder(100);
                if (NativeMethods.GetVolumeNameForVolumeMountPoint(String.Format(@"{0}:\", letter), sb, 100))
                {
                    if (sb.ToString() == volumeGuid)
                    {
                        return letter.ToString();
                    }
                }
            }

            return null;
        }


        public string FileHistoryTargetLetter { get; set; }
        public bool FileHistoryConfigured { get; set; }

        /// <summary>
        /// The frequency is treated as seconds. Examples: 600 gives every 10 minutes, 3600 every
        /// hour, 7200 every 2 hours, 86400 daily and 172800 every 2 days. Division truncates, so
        /// 5400 shows as 1 hour, and a disabled or non-positive value gives Not_Scheduled.
        /// </summary>
        public string FileHistoryFrequencyString
        {
            get
            {
                if (!Settings.FileHistoryEnabled || Settings.FileHistoryFrequency <= 0)
                {
                    return Resources.Not_Scheduled;
                }

                if (Settings.FileHistoryFrequency < 3600) // 1-59 minutes
                {
                    return String.Format(Resources.Every_Minutes, (Settings.FileHistoryFrequency/60));
                }

                if (Settings.FileHistoryFrequency == 3600) // 1 hour
                {
                    return String.Format(Resources.Every_hour);
                }

                if (Settings.FileHistoryFrequency < 3600 * 24) // 1-23 hours
                {
                    return String.Format(Resources.Every_x_Hours, (Settings.FileHistoryFrequency/3600));
                }

                if (Settings.FileHistoryFrequency == 3600*24) // 1 day
                {
                    return String.Format(Resources.Daily);
                }

                // more than 1 day
                return String.Format(Resources.Every_x_Days, (Settings.FileHistoryFrequency/(3600*24)));
            }
        }

        private static SecurityIdentifier Sid
        {
            get
            {
                // Read from WindowsIdentity.GetCurrent().User and kept for the life of the
                // process; if nothing is obtained, it stays null and is tried again on the next
                // read.
                if (_sid == null)
                {
                    WindowsIdentity currentWI = WindowsIdentity.GetCurrent();
                    if (currentWI != null)
                    {
                        _sid = currentWI.User;
                    }
                }
                return _sid;
            }
        }

        static class NativeMethods
        {
            /// <summary>
            /// With no CharSet, the string arguments are marshalled as ANSI; SetLastError keeps the
            /// Win32 error code for Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern bool GetVolumeNameForVolumeMountPoint(
            string lpszVolumeMountPoint,
            [Out] StringBuilder lpszVolumeName,
            uint cchBufferLength);
        }
    }
}
