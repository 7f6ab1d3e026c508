// Stand-in for the client side of the Windows service control manager (System.ServiceProcess
// ServiceController, which Mono does not implement off Windows). Here Debian's mono-service plays
// the service control manager: a service runs while a mono-service process runs its program. Which
// program a service name stands for is the appSettings key "MonoService:<service name>" of the
// process's configuration file (value: the service's exe file name).
using System.Configuration;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        /// <summary>
        /// Running while mono-service runs the service's program, else Stopped. A service name
        /// with no program in the configuration is not installed, as Windows says of an unknown name.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                var program = ConfigurationManager.AppSettings["MonoService:" + _serviceName];
                if (string.IsNullOrWhiteSpace(program))
                    throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", _serviceName));
                return Directory.GetDirectories("/proc").Any(folder => RunsUnderMonoService(folder, program))
                    ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        private static bool RunsUnderMonoService(string processFolder, string program)
        {
            string[] arguments;
            try
            {
                arguments = File.ReadAllText(Path.Combine(processFolder, "cmdline")).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception)
            {
                // not a process, or one that has just ended
                return false;
            }
            var service = Array.FindIndex(arguments, argument => Path.GetFileName(argument) == "mono-service.exe");
            return service >= 0 && arguments.Skip(service + 1).Any(argument =>
                !argument.StartsWith("-") && string.Equals(Path.GetFileName(argument), program, StringComparison.OrdinalIgnoreCase));
        }
    }
}
