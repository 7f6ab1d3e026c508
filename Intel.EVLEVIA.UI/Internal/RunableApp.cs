using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.UI.Services;
using Intel.EVLEVIA.UI.Views;

namespace Intel.EVLEVIA.UI.Internal
{
    /// <summary>
    /// Will initialize the Main view parts for this application
    /// </summary>
    [Export("RunableApp", typeof(RunableApp))]
    internal class RunableApp : IRunable
    {
        private const string Name = "RunableApp";

        /// <summary>
        /// Filled in by MEF composition. Run does nothing while it is null.
        /// </summary>
        [Import]
        private MainWindow MainApplicationWindow { get; set; }

        /// <summary>
        /// Initialize the main window
        /// </summary>
        public void Run()
        {
            if (MainApplicationWindow != null)
            {
                // The theme is applied before Show so the window first appears styled.
                ThemeService.ApplyDefaultTheme(MainApplicationWindow);
                MainApplicationWindow.Show();
            }
        }
    }
}
