using System.Windows;
using System.Windows.Threading;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI
{
    /// <summary>
    /// The last stop for an exception of the UI thread: it is logged, the user is told, and the
    /// application closes with the unhandled-exception exit code.
    /// </summary>
    internal static class GlobalExceptionHandler
    {
        public static void UnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            EvleviaLogger.Instance.Error(e.Exception);
            e.Handled = true;
            MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.InternalError);
            Application.Current.Shutdown(App.UnhandledCriticalException);
        }
    }
}
