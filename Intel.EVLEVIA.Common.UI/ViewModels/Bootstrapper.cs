using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Security.Authenticode;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// Composes a front end from the signed assemblies of CatalogFiles (the UI's twin of the
    /// service's BootstrapperService): SignedCatalog admits an assembly only when its strong name
    /// and those of its references match the program's, and stops the program otherwise. Run
    /// then starts the part exported as "RunableApp" (T), which shows the main window; with
    /// ShowMainWindowsOnStart false it is composed but not run, and the caller shows the window.
    /// </summary>
    public class Bootstrapper<T> where T : IRunable
    {
        private const string RunableContract = "RunableApp";

        public Bootstrapper()
        {
            ShowMainWindowsOnStart = true;
        }

        /// <summary>
        /// The assembly files of the program's folder that make up the catalog.
        /// </summary>
        public List<string> CatalogFiles { get; set; }

        public bool ShowMainWindowsOnStart { get; set; }

        public CompositionContainer Container { get; private set; }

        /// <summary>
        /// The composed RunableApp part.
        /// </summary>
        public T Runable { get; private set; }

        public void Run()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new SignedCatalog(CatalogFiles.Select(file => Path.Combine(folder, file)));
            Container = new CompositionContainer(catalog);
            Runable = Container.GetExportedValue<T>(RunableContract);
            if (ShowMainWindowsOnStart)
            {
                Runable.Run();
            }
        }

        public void Shutdown()
        {
            if (Container != null)
            {
                Container.Dispose();
                Container = null;
            }
        }
    }
}
