/*
 * Runs one install or uninstall step for the product, chosen by a command-line switch, and returns
 * the outcome as the process exit code. Main creates one EVLEVIA object, ProcessCommandLine turns
 * the arguments into runType, sPassword and DelFilesSelected, and Run dispatches on runType to a
 * single action method. Several actions gate their work on the firmware status from IsFWConfigured
 * and on the service's own state. A fixed temp folder links two separate runs: caninstallhotfix
 * may back up the Start menu folder there, and a later postInstall run restores it and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceProcess;
using System.Windows.Forms;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.PCHealthCenter.Service;
using Intel.EVLEVIA.Common.UI.Properties;
using Intel.EVLEVIA.ServiceManager;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.UsbBlocker.Service;
using Intel.EVLEVIA.Utils;


namespace EVLEVIA_Proxy
{
    /// <summary>
    /// Each process creates a single instance and runs one command. The private fields at the end
    /// carry the parsed arguments from ProcessCommandLine to the action methods.
    /// </summary>
    public sealed class EVLEVIA : IDisposable
    {
        #region private types

        /// <summary>
        /// One value per switch that selects an action. rtNone means no such switch was given,
        /// which Run reports before returning Fail.
        /// </summary>
        private enum RUN_TYPE {
            rtNone = 0,
            rtIsEVLEVIA,
            rtIsConfigured,
            rtCanInstallHotfix,
            rtCheckPassword,
            rtCheckEmptyPassword,
            rtUnConfig,
            rtPreInstall,
            rtPostInstall,
            rtPostInstallPreServiceStarting,
            rtPreUnInstall,
            rtPostUnInstall,
        };

        /// <summary>
        /// Run's result is cast to int and returned from Main, so these numbers are what the
        /// calling process sees.
        /// </summary>
        private enum ExitCode
        {
            Success = 0,
            Fail = 1,
            UpgradeVersionNotSupported = 1,
            UpgradeSameVersion = 2,
            FailedToGetFwStatus = 3,
        };

        /// <summary>
        /// Compared with the status of a CommunicationLayerException in CheckPassword to choose
        /// which error message to show.
        /// </summary>
        private const int SecLogonDeniedStatus = -2146893812;
        private const int SecUnknownCredentialsStatus = -2146893811;
        #endregion
        #region private members
        /// <summary>
        /// Any exception escaping construction or Run is logged and mapped to 1, the same number as
        /// ExitCode.Fail.
        /// </summary>
        private static int Main(string[] args)
        {          
            try
            {
                // The logger is set up before anything else so that failures in construction and
                // Run are recorded.
                EvleviaLogger.Instance.Init("SynoLorInstaller");
                var evlevia = new EVLEVIA();
                return (int)evlevia.Run(args);
            }
            catch (Exception e)
            {              
                EvleviaLogger.Instance.Error(e);
                return 1;
            }
        }

        /// <summary>
        /// Installed versions whose Start menu folder CanInstallHotfix backs up to the temp folder.
        /// They are matched with the same dot-bounded prefix test as the hotfix list.
        /// </summary>
        private readonly List<string> _hotfixShortcutsDeletionWorkaroundVersions =
            new List<string> {"1.0.15", "1.0.16", "1.0.17", "1.0.19"};

        /// <summary>
        /// A fixed name under the temp path, so a postInstall run can find the backup made by an
        /// earlier caninstallhotfix run.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(),
            // this is just a GUID for the folder name, that has low probability of collision
            "3b61da48-c568-47a0-9b63-4fc5501c5135");

        /// <summary>
        /// Starting at rtNone lets Run tell when no action switch was parsed.
        /// </summary>
        private EVLEVIA() {
            runType = RUN_TYPE.rtNone;
        }

        /// <summary>
        /// If parsing fails, no action runs and Fail is returned, even when a valid switch was also
        /// given.
        /// </summary>
        private ExitCode Run(string[] args) {
            var result = ExitCode.Fail;

            if (ProcessCommandLine(ref args)) {
                switch (runType) {
                    case RUN_TYPE.rtNone:
                        Console.WriteLine("No command provided");
                        break;
                    case RUN_TYPE.rtCheckPassword:
                    case RUN_TYPE.rtCheckEmptyPassword:
                        result = CheckPassword();
                        break;
                    case RUN_TYPE.rtIsEVLEVIA:
                        result = IsEVLEVIA();
                        break;
                    case RUN_TYPE.rtCanInstallHotfix:
                        result = CanInstallHotfix();
                        break;
                    case RUN_TYPE.rtIsConfigured:

                        // The mapping is not one-to-one. An exception while reading firmware
                        // status yields Success. Configured firmware yields Success only if the
                        // service also reports itself configured. Unconfigured firmware yields
                        // Fail.
                        var fwCfgRes = IsFWConfigured();
                        switch (fwCfgRes)
                        {
                            case EVLEVIA.ExitCode.FailedToGetFwStatus:
                                result = ExitCode.Success;
                                break;
                            case EVLEVIA.ExitCode.Success:
                                bool isConfigured;
                                var res2 = ServiceConfiguration.IsServiceConfigured(out isConfigured);
                                result = (res2 == Status.Success) && isConfigured ?
                                    ExitCode.Success : ExitCode.Fail;
                            break;

                            default:
                                result = ExitCode.Fail;
                                break;
                        }
                        break;
                    case RUN_TYPE.rtUnConfig:
                        result = Unconfigure();
                        break;
                    case RUN_TYPE.rtPreInstall:
                        result = ExitCode.Success;
                        break;
                    case RUN_TYPE.rtPostInstall:
                        result = PostInstall();
                        break;
                    case RUN_TYPE.rtPostInstallPreServiceStarting:
                        result = ExitCode.Success;
                        result = PostInstallPreServiceStarting();
                        break;
                    case RUN_TYPE.rtPreUnInstall:
                        result = PreUnInstall();
                        break;
                    case RUN_TYPE.rtPostUnInstall:
                        result = PostUnInstall();
                        break;
                }
            }
                
            return result;
        }

        /// <summary>
        /// Accepted as an install step but does no work.
        /// </summary>
        private ExitCode PostInstallPreServiceStarting()
        {
           return ExitCode.Success;
        }

        /// <summary>
        /// The post install action, this will run in the service account.
        /// </summary>
        private ExitCode PostInstall()
        {
            // The folder exists only if an earlier caninstallhotfix run backed up the Start menu.
            // It is deleted after the restore, so a repeated run finds nothing to do.
            if (Directory.Exists(_tempFolder))
            {
                //Copy the directory content
                CopyFolderContent(_tempFolder, DeleteShortcutsHelper.StartMenuFolder, true, null);

                //Get the destination path of the link
                var shortcut = DeleteShortcutsHelper.GetLinkName(_tempFolder);
                // If no shortcut was backed up, there is none to put back on the desktop.
                if (File.Exists(shortcut))
                    File.Copy(shortcut, Path.Combine(WindowsUtils.GetPublicDesktopDirectory(), Path.GetFileName(shortcut)), true);

                //Remove the folder
                Directory.Delete(_tempFolder, true);
            }

            return ExitCode.Success;
        }

        /// <summary>
        /// Decides whether an upgrade may be applied as a hotfix. Returns Fail if the installed
        /// version can't be read or isn't listed, and UpgradeSameVersion if it equals this
        /// assembly's version. Otherwise it returns Success after three side steps. Each side step
        /// has its own try, so its failure is only logged and never changes the result.
        /// </summary>
        private ExitCode CanInstallHotfix()
        {
            try
            {
                var hotfixesNames = new List<string> { "1.0.15", "1.0.16", "1.0.17", "1.0.19", "1.0.21", "1.0.22", "1.0.23", "1.0.24", "1.1.20", "1.1.21", "1.1.22", "1.1.25", "1.1.26" };
                var regs = new RegistryInterface();
                // Any nonzero return from the registry wrapper counts as failure, since without
                // the key there is no installed version to compare.
                var ret = regs.Open(RegistryInterface.HkeyLocalMachine, @"Software\Intel\Intel(R) Small Business Advantage", false, false, false);
                if (ret != 0)
                {
                    return ExitCode.Fail;
                }

                var currVersion = string.Empty;
                ret = regs.Read("Version", ref currVersion);
                if (ret != 0)
                {
                    // The key is closed on this early return as well as on the normal path below.
                    regs.Close();
                    return ExitCode.Fail;
                }

                regs.Close();

                var newVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                EvleviaLogger.Instance.Info("Current Installed Version: " + currVersion);
                EvleviaLogger.Instance.Info("Upgrade Version: " + newVersion);

                if (newVersion.Equals(currVersion, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ExitCode.UpgradeSameVersion;
                }
                
                // A listed version matches itself and its builds ("1.0.15" matches "1.0.15.3", not
                // "1.0.150"). Only versions listed here can take a hotfix; all others return Fail.
                if (hotfixesNames.Any(ver => (currVersion + ".").StartsWith(ver + ".")))
                {
                    try
                    {
                        // Only these older versions get the Start menu backup, which the
                        // postInstall run restores.
                        if (_hotfixShortcutsDeletionWorkaroundVersions.Any(ver => (currVersion + ".").StartsWith(ver + ".")))
                        {
                            // backup the start menu folder
                            CopyFolderContent(DeleteShortcutsHelper.StartMenuFolder, _tempFolder, true, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Info("Failed to copy the start menu folder");
                        EvleviaLogger.Instance.Info(ex);
                    }
                    
                    try
                    {
                        // Nested so that an ACL failure is logged while the zh-HK copy below still
                        // runs.
                        try
                        {
                            // fix FileSystemAccess Deny PL-113077
                            FileSystemAccessControl.ClearFolderAcls(GlobalApplicationInfo.ApplicationDataPath);
                        }
                        catch(Exception ex)
                        {
                            EvleviaLogger.Instance.Info("Failed to clear folder ACLs from :" + GlobalApplicationInfo.ApplicationDataPath);
                            EvleviaLogger.Instance.Info(ex);
                        }

                        // create new hk folder
                        CopyFolderContent(Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "zh-HK"), Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "zh-TW"), false,
                            filename => filename.Replace("zh-HK", "zh-TW"));
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Info("Failed to copy zh-HK folder to zh-TW folder");
                        EvleviaLogger.Instance.Info(ex);
                    }
                    
                    try
                    {
                        // decrease the next update deadline by changing last update time
                        EvleviaLogger.Instance.Verbose("Try to ZeroLastUpdateDate");
                        var proxy = new Intel.EVLEVIA.ServiceManager.Common.ServiceManager();
                        proxy.ZeroLastUpdateDate();
                    }
                    catch (Exception ex)
                    {
                        // safe to failback if this code fails
                        EvleviaLogger.Instance.Warning("Failed to ZeroLastUpdateDate");
                        EvleviaLogger.Instance.Warning(ex);
                    }
                    
                    
                    return ExitCode.Success;
                }
               // The installed version is readable and differs from this one but matches no hotfix
               // entry.
               return ExitCode.Fail;
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Info(" exception in  CanInstallHotfix : "+ e.ToString());
            }
            return ExitCode.Fail;
        }



        /// <summary>
        /// Kills the agent and, when firmware reports unconfigured, runs the unprovisioned cleanup;
        /// that result becomes the exit code.
        /// </summary>
        private ExitCode PreUnInstall()
        {
            try {
                EvleviaLogger.Instance.Info(" entered  PreUnInstall");
                return UnConfigureWhenMachineUnprovisioned();

            }
            catch (Exception e) {
               EvleviaLogger.Instance.Info(" exception in  PreUnInstall : " + e.ToString());
                return ExitCode.Fail;
            }
           
        }

        /// <summary>
        /// Both helpers catch and log their own exceptions, so a failed deletion still ends in
        /// Success here.
        /// </summary>
        private ExitCode PostUnInstall()
        {
            try
            {
                EvleviaLogger.Instance.Info(" entered  PostUnInstall");
                DeleteDesktopAndStartMenuShortcuts();
                DeleteWmiNamespaces();
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Info(" exception in  PostUnInstall : " + e.ToString());
                return ExitCode.Fail;
            }
            return ExitCode.Success;
        }

        private static void DeleteWmiNamespaces() {
            try {
                EvleviaLogger.Instance.Info("Delete SynoLor_Info WMI namespace");

                var systemFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wbem");
                var wmicToolPath = Path.Combine(systemFolder, "wmic.exe");

                // Deletes the SynoLor_Info namespace under root by running wmic. Failures are
                // logged only, so uninstall continues.
                var wmicInfo = new ProcessStartInfo(wmicToolPath, @"/namespace:\\root path __namespace where (name=""SynoLor_Info"") delete")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                var wmicProcess = new Process { StartInfo = wmicInfo };
                wmicProcess.Start();

                // The whole output is read before waiting for exit, because waiting first could
                // block if the child fills the redirected pipe.
                var wmicOutput = wmicProcess.StandardOutput.ReadToEnd();
                Console.WriteLine(wmicOutput);

                // ReadToEnd returns at end of output, which may come before the process has
                // exited, so the exit is waited for before ExitCode is read.
                wmicProcess.WaitForExit();
                var exitCode = wmicProcess.ExitCode;
                if (exitCode != 0) {
                    EvleviaLogger.Instance.Warning("Delete SynoLor_Info WMI namespace failed: " + exitCode);
                }
            }
            catch (Exception e) {
                EvleviaLogger.Instance.Warning(e);
            }
        }

        /// <summary>
        /// The shortcut path comes from GetLinkName on the public desktop, which may return a
        /// fallback name that doesn't exist. A missing shortcut or folder is logged and skipped. An
        /// exception stops the rest, so a failed shortcut delete also leaves the Start menu folder
        /// in place.
        /// </summary>
        private static void DeleteDesktopAndStartMenuShortcuts() {
            try {
                EvleviaLogger.Instance.Info("Delete shortcut and start menu folder");

                // SW install shortcut
                var shortcut = DeleteShortcutsHelper.GetLinkName(WindowsUtils.GetPublicDesktopDirectory());
                
                if (File.Exists(shortcut))
                {
                    EvleviaLogger.Instance.Info("Deleting shortcut " + shortcut);
                    File.Delete(shortcut);
                }
                else
                {
                    EvleviaLogger.Instance.Info("Shortcut " + shortcut + " not found");
                }

                // SW install start menu folder
                var startMenu = DeleteShortcutsHelper.StartMenuFolder;
                // Deleted recursively, together with every file inside it.
                if (Directory.Exists(startMenu)) {
                    EvleviaLogger.Instance.Info("Deleting start menu folder " + startMenu);
                    Directory.Delete(startMenu, true);
                }
                else {
                    EvleviaLogger.Instance.Info("Start menu folder " + startMenu + " not found");
                }

            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Warning(e);
            }
        }

        /// <summary>
        /// Copies only the files directly inside sourcePath, not its subfolders, into targetPath.
        /// targetPath is created even when the source is missing. filenameConverter may rename each
        /// target file, and with overwrite false an existing target file is left as is. Exceptions
        /// from the file calls propagate to the caller.
        /// </summary>
        private void CopyFolderContent(string sourcePath, string targetPath, bool overwrite, Func<string, string> filenameConverter)
        {
            // Create the destination folder if it does not exists
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }

            if (Directory.Exists(sourcePath))
            {
                var files = Directory.GetFiles(sourcePath);
                foreach (var file in files)
                {
                    // Work around for zh-hk to zh-tw
                    var filename = Path.GetFileName(file);
                    if (filenameConverter != null)
                    {
                        filename = filenameConverter.Invoke(filename);
                    }

                    var destinationFile = Path.Combine(targetPath, filename);

                    // With overwrite false, File.Copy is only reached when the target is absent,
                    // so it doesn't throw on an existing file.
                    if (overwrite || !File.Exists(destinationFile))
                    {
                        File.Copy(file, destinationFile, overwrite);
                    }

                    EvleviaLogger.Instance.Info(string.Format("Copied {0} -> {1}", file, destinationFile));
                }
            }
            else
            {
                EvleviaLogger.Instance.Warning("Source path does not exist!");
            }
        }

        /// <summary>
        /// Success only when the firmware query succeeds and reports true. A failed status or any
        /// exception gives Fail.
        /// </summary>
        private ExitCode IsEVLEVIA()
        {            
            try {
                bool isEVLEVIA = false;
                var status = SynoLor.EvleviaFwManagerFactory.Instance.IsEvleviaMachine(out isEVLEVIA);
                if (status != SynoLor.Status.Success) {
                    EvleviaLogger.Instance.Error("IsEvleviaMachine returned: " + status);
                    return ExitCode.Fail;
                }
                return isEVLEVIA ? ExitCode.Success : ExitCode.Fail;
            }
            catch (Exception){
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// Three outcomes: Success when configured, Fail when not configured or the query status
        /// isn't Success, and FailedToGetFwStatus on an exception. Callers below test only for
        /// Fail, so they handle an exception the same way as a configured machine.
        /// </summary>
        private ExitCode IsFWConfigured() {
            try
            {
                bool isFWConfigured = false;
                var status = SynoLor.EvleviaFwManagerFactory.Instance.IsFwConfigured(out isFWConfigured);
                EvleviaLogger.Instance.Info(" IsFWConfigured - 0 if the system is configured, 1 if not, any other value is an error        IsFwConfigured = " +
                                        isFWConfigured + "   status == Success = " + (status == SynoLor.Status.Success).ToString());
                if (status != SynoLor.Status.Success) {
                    EvleviaLogger.Instance.Error("IsEvleviaMachine returned: " + status);
                    return ExitCode.Fail;
                }
                return isFWConfigured ? ExitCode.Success : ExitCode.Fail;
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception);
                return EVLEVIA.ExitCode.FailedToGetFwStatus;
            }
        }

        /// <summary>
        /// Kills the agent first, then runs the USB and health-center cleanups only when firmware
        /// reports not configured. If the USB cleanup throws, Fail is returned and the
        /// health-center cleanup is skipped. When firmware is configured, or its status can't be
        /// read, nothing is cleaned up and Success is returned.
        /// </summary>
        private ExitCode UnConfigureWhenMachineUnprovisioned()
        {
            try {
                KillTcAgent();
                EvleviaLogger.Instance.Info(" entered  installer function unconfigureWhenMachineUnprovisioned");
                if (IsFWConfigured() == EVLEVIA.ExitCode.Fail) {
                    try {
                        EvleviaLogger.Instance.Info(" before UsbProcessing.UnconfigureWhenMachineUnprovisioned");
                        UsbProcessing.UnconfigureWhenMachineUnprovisioned();
                        EvleviaLogger.Instance.Info(" after UsbProcessing.UnconfigureWhenMachineUnprovisioned");
                    }
                    catch (Exception e) {
                        EvleviaLogger.Instance.Error(e);
                        return EVLEVIA.ExitCode.Fail;
                    }
                    try {
                        EvleviaLogger.Instance.Info(" before HealthCenter.UnconfigureWhenMachineUnprovisioned");
                        HealthCenter.UnconfigureWhenMachineUnprovisioned();
                        EvleviaLogger.Instance.Info(" after HealthCenter.UnconfigureWhenMachineUnprovisioned");

                    }
                    catch (Exception e) {
                        EvleviaLogger.Instance.Error(e);
                        return EVLEVIA.ExitCode.Fail;
                    }
                }
                return ExitCode.Success;
            }
            catch (Exception e) {
                EvleviaLogger.Instance.Error(e);
                return EVLEVIA.ExitCode.Fail;
            }
        }

        /// <summary>
        /// Checks sPassword against the configured service. Unconfigured firmware needs no
        /// password, so it returns Success. Otherwise the service must be running; if not, an error
        /// box is shown and Fail returned. A wrong password gives Fail only when the service
        /// reports itself configured. For isemptypass, sPassword is empty, so an empty SecureString
        /// is checked.
        /// </summary>
        private ExitCode CheckPassword()
        {
            try
            {
                if (IsFWConfigured() == EVLEVIA.ExitCode.Fail)
                {
                    return ExitCode.Success;
                }
                // Reading Status throws if no service with this name exists, which the general
                // catch turns into Fail.
                var ctrl = new ServiceController("Intel(R) Small Business Advantage");
                var st = ctrl.Status;
                if (st != ServiceControllerStatus.Running)
                {
                    MessageBox.Show(LocalizedMessages.GetMessage(MessagesId.FullRemovePassServiceNotRunning),
                        GlobalApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return ExitCode.Fail;
                }
                var manager = new Intel.EVLEVIA.ServiceManager.Common.ServiceManager();
                var securePass = new SecureString();
                foreach (var t in sPassword)
                {
                    securePass.AppendChar(t);
                }
                if (manager.IsServiceConfigured() && !manager.IsServicePasswordOk(securePass))
                {
                    return ExitCode.Fail;
                }
                return ExitCode.Success;
            }
            catch(CommunicationLayerException e)
            {
                // Only these two statuses show a message box, each with its own message formatted
                // with the product name. Any other communication status fails without a message.
                if((int)e.Status == SecLogonDeniedStatus || (int)e.Status == SecUnknownCredentialsStatus)
                {
                    var messageId = ((int)e.Status == SecLogonDeniedStatus) ? MessagesId.SW_ShutDownReminderMessage :
                       MessagesId.SW_DailyInteractionsEnforcedWorkingVeryLongTime;
                    MessageBox.Show(string.Format(LocalizedMessages.GetMessage(messageId), GlobalApplicationInfo.ProductName), GlobalApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return ExitCode.Fail;
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e);
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// With unconfigured firmware it runs the unprovisioned cleanup, ignores that result,
        /// deletes files and returns Success. Otherwise the service is unconfigured with sPassword
        /// if it reports itself configured. An exception from the service calls skips the file
        /// deletion and returns Fail.
        /// </summary>
        private ExitCode Unconfigure()
        {
            try
            {
                KillTcAgent();
                EvleviaLogger.Instance.Info("in Unconfigure");
                if (IsFWConfigured() == EVLEVIA.ExitCode.Fail)
                {
                    EvleviaLogger.Instance.Info("FW is not configured");
                    UnConfigureWhenMachineUnprovisioned();
                    DeleteFilesWhileUnconfiguring();
                    return ExitCode.Success;
                }

                var manager = new Intel.EVLEVIA.ServiceManager.Common.ServiceManager();
                var securePass = new SecureString();
                foreach (var t in sPassword)
                {
                    securePass.AppendChar(t);
                }
                if (manager.IsServiceConfigured())
                {
                    manager.UnconfigureService(securePass);
                }

                DeleteFilesWhileUnconfiguring();
                return ExitCode.Success;
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(e);
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// The GUI data folder is always removed; the service data file only when -delFiles was
        /// passed.
        /// </summary>
        private void DeleteFilesWhileUnconfiguring()
        {
            if(Directory.Exists(GlobalApplicationInfo.ApplicationGuiDataPath))
                Directory.Delete(GlobalApplicationInfo.ApplicationGuiDataPath, true);

            EvleviaLogger.Instance.Info(" DelFilesSelected ? NO=0, YES=1         DelFilesSelected=" + DelFilesSelected);

            if (DelFilesSelected == 1)
            {
                try
                {                    
                    // Built by plain concatenation rather than Path.Combine, so the separator must
                    // come from one of the two values.
                    var serviceDataFilePath = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceDataFileName);
                    EvleviaLogger.Instance.Info("trying to delete " + serviceDataFilePath);
                    if (File.Exists(serviceDataFilePath)) {
                        File.Delete(serviceDataFilePath);                        
                    }
                    EvleviaLogger.Instance.Info("deleted " + serviceDataFilePath);

                }
                catch (Exception e)
                {
                    EvleviaLogger.Instance.Error(" failed to del servicedata.bin files ex= "+ e.Message);
                }
            }
        }

        /// <summary>
        /// Ends every process named ismagent. An exception ends the loop, so later processes may
        /// keep running, and is only logged.
        /// </summary>
        private void KillTcAgent()
        {
            try
            {
                Process[] p = Process.GetProcessesByName("ismagent");
                foreach (Process process in p)
                {
                    process.Kill();
                }
            }
            catch (Exception e)
            {
                EvleviaLogger.Instance.Error(" failed to kill TC agnet process(ismagent) ex = " +  e.Message);
            }
        }


        /// <summary>
        /// Arguments starting with '-' or '/' are switches, matched exactly and case-sensitively;
        /// other arguments are ignored unless consumed as a password. A later action switch
        /// replaces an earlier runType, while -delFiles combines with any of them. For example,
        /// "-uncnfg pw -delFiles" gives rtUnConfig, sPassword "pw" and DelFilesSelected 1. An
        /// unknown switch or a missing password makes the result false, but parsing continues.
        /// </summary>
        private bool ProcessCommandLine(ref string[] args) {
            bool result = true;

            for (int i = 0; i < args.Length; ++i) {
                string str = args[i];
                if ((str[0] == '-') || (str[0] == '/')) {
                    string commandName = str.Substring(1);

                    switch (commandName) {
                        // Accepted with no effect, so it isn't reported as unknown.
                        case "postInstallPreUIStart":
                            break;
                        case "issba":
                            runType = RUN_TYPE.rtIsEVLEVIA;
                            break;
                        case "iscfg":
                            runType = RUN_TYPE.rtIsConfigured;
                            break;
                        case "caninstallhotfix":
                            runType = RUN_TYPE.rtCanInstallHotfix;
                            break;
                        case "chkpw":
                            try {
                                runType = RUN_TYPE.rtCheckPassword;
                                // ++i consumes the next argument as the password, so it isn't
                                // parsed as a switch even if it starts with '-'. Past the end of
                                // args the index throws, which is reported as a missing argument.
                                sPassword = args[++i];
                            }
                            catch {
                                Console.WriteLine("Missing argument");
                                result = false;
                            }
                            break;
                        case "isemptypass":
                            try {
                                runType = RUN_TYPE.rtCheckEmptyPassword;
                                sPassword = string.Empty;
                            }
                            catch {
                                Console.WriteLine("Missing argument");
                                result = false;
                            }
                            break;
                        case "uncnfg":
                            try {
                                runType = RUN_TYPE.rtUnConfig;
                                sPassword = args[++i];
                            }
                            catch {
                                Console.WriteLine("Missing argument");
                                result = false;
                            }
                            break;
                        case "delFiles":
                            DelFilesSelected = 1;
                            break;
                        case "preInstall":
                            runType = RUN_TYPE.rtPreInstall;
                            break;
                        case "postInstall":
                            runType = RUN_TYPE.rtPostInstall;
                            break;
                        case "postInstallPreServiceStarting":
                            runType = RUN_TYPE.rtPostInstallPreServiceStarting;
                            break;
                        case "PreUnInstall":
                            runType = RUN_TYPE.rtPreUnInstall;
                            break;
                        case "postUnInstall":
                            runType = RUN_TYPE.rtPostUnInstall;
                            break;
                        default:
                            Console.WriteLine("Unknown command");
                            result = false;
                            break;                        
                    }
                }
            }

            return result;
        }

        private bool _disposed;

        /// <summary>
        /// _disposed turns repeat calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Only an explicit Dispose passes true and disposes the logger singleton; the
            // finalizer path leaves it alone.
            if (disposing)
            {
                // Free managed objects
                EvleviaLogger.Instance.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EVLEVIA()
        {
            Dispose(false);
        }

        #endregion

        #region private variables
        /// <summary>
        /// 0 by default; the -delFiles switch sets it to 1, which DeleteFilesWhileUnconfiguring
        /// checks.
        /// </summary>
        private int DelFilesSelected;
        RUN_TYPE runType;
        /// <summary>
        /// Set from the next argument by chkpw and uncnfg, and to empty by isemptypass; read by
        /// CheckPassword and Unconfigure.
        /// </summary>
        string sPassword;
        #endregion
    }
}
