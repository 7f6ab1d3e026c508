using System.ComponentModel.Composition;
using System.Windows;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.UI.ConfigurationWizard.Views.Shell;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.Internal
{
    /// <summary>
    /// The wizard's entry part. Once composed, the wizard window is the application's main window
    /// (hidden until shown); Run shows it.
    /// </summary>
    [Export("RunableApp", typeof(RunableApp))]
    public class RunableApp : IRunable, IPartImportsSatisfiedNotification
    {
        [Import]
        private ShellView Shell { get; set; }

        public void OnImportsSatisfied()
        {
            Application.Current.MainWindow = Shell;
        }

        public void Run()
        {
            Shell.Show();
        }
    }
}
