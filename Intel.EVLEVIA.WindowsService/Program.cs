#define TestSafeCode

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.ServiceProcess;
using Intel.EVLEVIA.Security;
using Intel.EVLEVIA.Security.Authenticode;
using Intel.EVLEVIA.Utils;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.WindowsService
{
    static class Program
    {
        static readonly List<string> UnmanagedAssemblies = new List<string>()
        {
            "UpdateServiceCProxy.dll",
            "MEILib.dll"
        };

      //this list stands for the managed API's used by the service that may be potential for MITM attack
        static readonly List<string> MefLoadedAssemblies = new List<string>()
        {
            "Intel.EVLEVIA.Utils.dll",
            "Intel.SmallBusinessAdvantage.WindowsService.exe",
            "Intel.EVLEVIA.ConfigurationData.dll",
            "Intel.SmallBusinessAdvantage.UsbBlocker.Service.dll",
            "Intel.SmallBusinessAdvantage.General.Enrollment.dll",
            "Intel.EVLEVIA.ServiceManager.Common.dll",
            "Intel.SmallBusinessAdvantage.SoftwareMonitor.Service.dll",
            "Intel.SmallBusinessAdvantage.General.MessageEvent.dll",
            "Intel.SmallBusinessAdvantage.HealthCenter.Service.dll",
            "Intel.EVLEVIA.UsbBlocker.Common.dll",
            "Intel.EVLEVIA.SoftwareMonitor.Common.dll",
            "Intel.EVLEVIA.PCHealthCenter.Common.dll",
            "Intel.EVLEVIA.EnergySaver.Common.dll",
            "Intel.EVLEVIA.BackupRecover.Common.dll",
            "Intel.SmallBusinessAdvantage.BackupRecover.Service.dll",
            "Intel.SmallBusinessAdvantage.BackupRecover.WmiEvent.dll",
            "Intel.EVLEVIA.EnergySaver.Service.dll"
        };

        private static readonly ILogger Logger = EvleviaLogger.Instance;

        // ReSharper disable once UnusedMember.Local
        static void Main(string[] args)
        {
#if TestSafeCode
            SafeCode.TestSafeCode(UnmanagedAssemblies, null);
#endif
            AppDomain.CurrentDomain.UnhandledException += unhandledExceptionEventHandler;
            
            IRunable runnable;
            const bool isConsoleApplication = false;
            
            //Init the logger should not throw exception unless its required directory access has problem.
            //however in that case its possible CreateServiceDirectory() may also get exception while creating directory,
            //so need both of them are setup in sync, otherwise CreateServiceDirectory() will not be able to log the exception or stop working.
            try
            {
                InitLogger();
                Logger.Verbose("from startup.");
            }
            //ReSharper disable once EmptyGeneralCatchClause
            catch (Exception){}

            try
            {
                CreateServiceDirectory();
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.Warning(ex);
            }

            try
            {

                if (isConsoleApplication)
                {                   
                    runnable = new BootstrapperService<RunableConsoleService>(args)
                    {
                        CatalogFiles = MefLoadedAssemblies
                    };
                }
                else
                {
                    runnable = new BootstrapperService<RunableWindowsService>(args)
                    {
                        CatalogFiles = MefLoadedAssemblies
                    };
                }

                runnable.Run();
            }
            catch (Exception ex)
            {
                if (Logger != null) Logger.Critical(ex, SupportInfo.StartEVLEVIAServiceFails);
            }
        }

        // ReSharper disable once UnusedParameter.Local
        static void unhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var ex = (Exception)args.ExceptionObject;
            SafeCode.WriteToEventLog(string.Format(LocalizedMessages.GetMessage(MessagesId.EVLEVIA_ServiceFailToStart),
                                               LocalizedMessages.GetMessage(MessagesId.ServiceName)) + Environment.NewLine + ex, EventLogEntryType.Error, true);
            Environment.Exit(-1);
        }

        private static void InitLogger()
        {
            Logger.Init(LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceEventLogName));

        }

        private static void CreateServiceDirectory()
        {      
            FileSystemAccessControl.CreateDirectoryAndSetACL(EvleviaLogger.LogFilePath, true);
            FileSystemAccessControl.CreateDirectoryAndSetACL(GlobalApplicationInfo.ApplicationGuiDataPath, true);
            FileSystemAccessControl.CreateServiceRootDataFolder(GlobalApplicationInfo.ApplicationDataPath);
        }
        
    }
}
