using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// Watches the service's messages for NotEvleviaMachineDetected (the service found that the
    /// platform does not support the product). The UI then closes and starts again with -NotSbt
    /// and its culture, which shows the unsupported-platform message without starting anything.
    /// </summary>
    internal sealed class IsSbtWatcher : IDisposable
    {
        private const int UnsupportedPlatformExitCode = 100;
        private readonly string _culture;
        private MessageEventWatcherImpl _watcher;

        public IsSbtWatcher(string culture)
        {
            _culture = culture;
            _watcher = new MessageEventWatcherImpl();
            _watcher.EventArrived += OnMessage;
            _watcher.Start();
        }

        private void OnMessage(EvleviaMessage message)
        {
            if (message.EventId != (int)MessagesId.NotEvleviaMachineDetected)
                return;

            EvleviaLogger.Instance.SupportInfo(SupportInfo.PlatformNotSupported);
            var application = Application.Current;
            if (application == null)
                return;
            application.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The new instance starts once this one has exited, so that it is not taken for
                // a second instance.
                application.Exit += (sender, args) => Process.Start(Assembly.GetEntryAssembly().Location,
                    string.Format("{0} -lang {1}", App.NotSbtArgument, _culture));
                application.Shutdown(UnsupportedPlatformExitCode);
            }));
        }

        public void Dispose()
        {
            if (_watcher == null)
                return;
            _watcher.EventArrived -= OnMessage;
            _watcher.Stop();
            _watcher.Dispose();
            _watcher = null;
        }
    }
}
