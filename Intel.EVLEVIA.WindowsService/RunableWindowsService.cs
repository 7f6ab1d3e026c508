using System.ComponentModel.Composition;
using System.ServiceProcess;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.WindowsService
{
    /// <summary>
    /// The Windows service: at start it registers the WMI providers and starts the service pieces;
    /// at stop it does the reverse.
    /// </summary>
    [Export]
    class RunableWindowsService : ServiceBase, IRunable
    {
        private readonly IServiceHost _host;
        private readonly IWmiProviderHost _wmiProviderHost;
        private readonly ILogger _logger;

        [ImportingConstructor]
        public RunableWindowsService(IServiceHost host, IWmiProviderHost wmiProviderHost, ILogger logger)
        {
            _host = host;
            _wmiProviderHost = wmiProviderHost;
            _logger = logger;
            ServiceName = LocalizedMessages.GetMessage(NonLocalizedMessagesId.ServiceEventLogName);
            CanHandlePowerEvent = true;
        }

        public void Run()
        {
            Run(this);
        }

        protected override void OnStart(string[] args)
        {
            _wmiProviderHost.Register();
            _host.Start();
            _logger.Info(LocalizedMessages.GetUnlocalizedMessage(MessagesId.ServiceStart));
        }

        protected override void OnStop()
        {
            _host.Stop();
            _wmiProviderHost.Unregister();
            _logger.Info(LocalizedMessages.GetUnlocalizedMessage(MessagesId.ServiceStop));
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return _host.OnPowerEvent(powerStatus);
        }
    }

    /// <summary>
    /// The same service run from a console, without the service control manager: start, wait for Enter, stop.
    /// </summary>
    [Export]
    class RunableConsoleService : IRunable
    {
        private readonly IServiceHost _host;
        private readonly IWmiProviderHost _wmiProviderHost;

        [ImportingConstructor]
        public RunableConsoleService(IServiceHost host, IWmiProviderHost wmiProviderHost)
        {
            _host = host;
            _wmiProviderHost = wmiProviderHost;
        }

        public void Run()
        {
            _wmiProviderHost.Register();
            _host.Start();
            System.Console.ReadLine();
            _host.Stop();
            _wmiProviderHost.Unregister();
        }
    }
}
