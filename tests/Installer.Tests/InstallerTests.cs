/*
 * Calls the installer helper's non-public Run method by reflection, with setup's switches, and
 * checks its integer exit codes. Each test runs in a fresh temporary working folder that Dispose
 * deletes. The product's Version value under HKLM is read at construction and restored or removed
 * in Dispose, because the hotfix checks read and rewrite it. Parallel runs are turned off for the
 * assembly, so one test at a time changes the process-wide current directory and the registry
 * value. Tests that need the service either start one or hold it exclusively.
 */
using System;
using System.IO;
using System.Reflection;
using InstallerHelper = EVLEVIA_Proxy.EVLEVIA;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;
using ServiceManagerClient = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.EVLEVIA.Installer.Tests
{
    /// <summary>
    /// The installer helper's switches through its own Run, as setup runs them. Mono has no public
    /// desktop or Start menu folder (both read as empty), so both lie in the current folder; the
    /// helper names the shortcuts after the product in lower case, and file names here are
    /// case-sensitive.
    /// </summary>
    public sealed class InstallerTests : IDisposable
    {
        private const string ProductKey = @"Software\Intel\Intel(R) Small Business Advantage";
        /// <summary>
        /// The folder the helper uses for the start-menu backup; after -postInstall it must be
        /// gone.
        /// </summary>
        private static readonly string Backup = Path.Combine(Path.GetTempPath(), "3b61da48-c568-47a0-9b63-4fc5501c5135");

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evlevia-installer-" + Guid.NewGuid());
        private readonly string _previousFolder = Environment.CurrentDirectory;
        /// <summary>
        /// Read once, before any test writes it; null when the value is absent.
        /// </summary>
        private readonly object _previousVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKey, "Version", null);

        public InstallerTests()
        {
            Directory.CreateDirectory(_folder);
            // Relative paths, including the shortcut locations the summary describes, now resolve
            // inside this fresh folder.
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            // The current directory goes back before the folder is removed. Then the Version value
            // is put back as found, or deleted when it was absent; false means a missing value
            // raises no error.
            Environment.CurrentDirectory = _previousFolder;
            Directory.Delete(_folder, true);
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                if (_previousVersion == null)
                    key.DeleteValue("Version", false);
                else
                    key.SetValue("Version", _previousVersion);
            }
        }

        private static int Run(params string[] args)
        {
            // Passing true to CreateInstance reaches a non-public constructor. Run is found as a
            // non-public instance method, and its int result is the exit code. Exceptions thrown
            // inside Run arrive wrapped in TargetInvocationException.
            var helper = Activator.CreateInstance(typeof(InstallerHelper), true);
            return (int)typeof(InstallerHelper).GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, new object[] { args });
        }

        private static void InstalledVersion(string version)
        {
            // CreateSubKey opens the key or creates it, so this also works when the product key
            // doesn't exist yet.
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
                key.SetValue("Version", version);
        }

        [Fact]
        public void NoOrUnknownSwitchFails()
        {
            // No arguments, or a switch the helper doesn't handle, both give exit code 1.
            Assert.Equal(1, Run());
            Assert.Equal(1, Run("-install"));
        }

        [Fact]
        public void ChecksThePasswordWithTheRunningService()
        {
            using (new RunningService())
            {
                // -chkpw gives 0 for the password used at enrollment and 1 for any other.
                Assert.Equal(0, Enroll());
                Assert.Equal(0, Run("-chkpw", Password));
                Assert.Equal(1, Run("-chkpw", "Wrong-Pass1"));
            }
        }

        [Fact]
        public void HotfixOnlyOverAListedOtherVersion()
        {
            using (RunningService.Exclusive())
            {
                InstalledVersion(typeof(InstallerHelper).Assembly.GetName().Version.ToString());
                Assert.Equal(2, Run("-caninstallhotfix"));
                InstalledVersion("1.1.25.4");
                Assert.Equal(0, Run("-caninstallhotfix"));
                InstalledVersion("1.2.0.0");
                Assert.Equal(1, Run("-caninstallhotfix"));
            }
        }

        [Fact]
        public void UnconfiguresTheServiceAndDeletesItsFiles()
        {
            using (new RunningService())
            {
                Assert.Equal(0, Enroll());
                // The GUI data folder is created so that its removal by -delFiles can be checked.
                Directory.CreateDirectory(GlobalApplicationInfo.ApplicationGuiDataPath);

                // A wrong password gives 1 and leaves the service configured.
                Assert.Equal(1, Run("-uncnfg", "Wrong-Pass1", "-delFiles"));
                Assert.True(new ServiceManagerClient().IsServiceConfigured());

                // The right password unconfigures the service, and -delFiles removes both the GUI
                // data folder and the service data file.
                Assert.Equal(0, Run("-uncnfg", Password, "-delFiles"));
                Assert.False(new ServiceManagerClient().IsServiceConfigured());
                Assert.False(Directory.Exists(GlobalApplicationInfo.ApplicationGuiDataPath));
                Assert.False(File.Exists(GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceDataFileName)));
            }
        }

        [Fact]
        public void HotfixKeepsTheShortcutsAndUninstallRemovesThem()
        {
            using (RunningService.Exclusive())
            {
                var startMenu = HotfixAndPostInstall(true);
                // After -postInstall, the desktop shortcut in the current folder exists with the
                // start-menu shortcut's content.
                Assert.Equal("shortcut", File.ReadAllText("evlevia.lnk"));

                // The two uninstall switches, in this order, remove both the start-menu folder and
                // the desktop shortcut.
                Assert.Equal(0, Run("-PreUnInstall"));
                Assert.Equal(0, Run("-postUnInstall"));
                Assert.False(Directory.Exists(startMenu));
                Assert.False(File.Exists("evlevia.lnk"));
            }
        }

        [Fact]
        public void HotfixRestoresAStartMenuWithoutTheShortcut()
        {
            using (RunningService.Exclusive())
            {
                // Without a shortcut, only Help.url has to come back; the asserts inside the
                // helper method are the whole test.
                HotfixAndPostInstall(false);
            }
        }

        /// <summary>
        /// A hotfix over 1.0.17.2 backs up the start menu, the upgrade removes it and -postInstall
        /// restores it and drops the backup; returns the start menu folder.
        /// </summary>
        private static string HotfixAndPostInstall(bool withShortcut)
        {
            // Relative to the current folder, which holds the Start menu here.
            var startMenu = Path.Combine("Intel", "evlevia");
            Directory.CreateDirectory(startMenu);
            if (withShortcut)
                File.WriteAllText(Path.Combine(startMenu, "evlevia.lnk"), "shortcut");
            File.WriteAllText(Path.Combine(startMenu, "Help.url"), "help");
            // A version for which -caninstallhotfix gives 0 and the start menu is backed up.
            InstalledVersion("1.0.17.2");
            Assert.Equal(0, Run("-caninstallhotfix"));

            // the upgrade removes the shortcuts
            Directory.Delete("Intel", true);
            // -postInstall restores Help.url from the backup and then deletes the backup folder.
            Assert.Equal(0, Run("-postInstall"));
            Assert.True(File.Exists(Path.Combine(startMenu, "Help.url")));
            Assert.False(Directory.Exists(Backup));
            return startMenu;
        }
    }
}
