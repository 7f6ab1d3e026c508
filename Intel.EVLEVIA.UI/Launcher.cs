using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// Runs one of the application's helper jobs in a process of its own (the main application's
    /// exe started with -&lt;helper&gt;), handing it its values through environment variables,
    /// and returns what the helper writes ("True" or "False").
    /// </summary>
    internal static class Launcher
    {
        internal const string ProvisioningModeAnswer = "ProvisioningMode";

        public static string LaunchUIHelper(ProcessUtils.LaunchedProcEnvVariable helper, StringDictionary environment)
        {
            var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "-" + helper)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            foreach (string name in environment.Keys)
                startInfo.EnvironmentVariables[name] = environment[name];

            string answer;
            using (var process = Process.Start(startInfo))
            {
                answer = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
            }
            if (answer == ProvisioningModeAnswer)
                throw new ProvisioningModeException(MessagesId.ProvisioningModeMessage);
            return answer;
        }
    }

    /// <summary>
    /// The first-setup helper (-IsvEvleviaInitWorker): configures the service with the password
    /// and remediation question and answer it is handed, and writes True or False.
    /// </summary>
    internal static class InitWorker
    {
        public static readonly string Argument = "-" + ProcessUtils.LaunchedProcEnvVariable.IsvEvleviaInitWorker;

        public static void Run()
        {
            string answer;
            try
            {
                var password = SecurityUtils.ConvertToSecureString(Read(ProcessUtils.LaunchedProcEnvVariable.InitPswrd));
                var question = Read(ProcessUtils.LaunchedProcEnvVariable.InitRemediationQuestion);
                var remediationAnswer = SecurityUtils.ConvertToSecureString(Read(ProcessUtils.LaunchedProcEnvVariable.InitRemediationAnswer));
                new ServiceManager.Common.ServiceManager().EnrollService(password, question, remediationAnswer);
                answer = bool.TrueString;
            }
            catch (CommunicationLayerException exception) when (exception.Status == Status.ProvisioningModeError)
            {
                EvleviaLogger.Instance.Error(exception, SupportInfo.ProvisioningModeError);
                answer = Launcher.ProvisioningModeAnswer;
            }
            catch (Exception exception)
            {
                EvleviaLogger.Instance.Error(exception, SupportInfo.ConfigurationError);
                answer = bool.FalseString;
            }
            Console.Out.Write(answer);
            Console.Out.Flush();
        }

        private static string Read(ProcessUtils.LaunchedProcEnvVariable name)
        {
            return Environment.GetEnvironmentVariable(name.ToString()) ?? string.Empty;
        }
    }
}
