using System.Windows;

namespace Intel.EVLEVIA.UI.Views
{
    internal partial class TermsAndConditionsView
    {
        public TermsAndConditionsView()
        {
            InitializeComponent();
        }

       
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // With the run-minimized flag set, the window starts minimized and off the taskbar.
            if (App.RunMinimized)
            {
                MinimizeToSysTray();
            }
        }

        private void MinimizeToSysTray()
        {
            // Set window to minimized and do not show it on the taskbar.
            WindowState = WindowState.Minimized;
            // Hiding it from the taskbar as well keeps the minimized window out of sight.
            ShowInTaskbar = false;
        }

    }
}
