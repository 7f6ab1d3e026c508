using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.Security.Authenticode;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.WindowsService
{
    /// <summary>
    /// Composes the service from the signed assemblies of CatalogFiles and the configuration file
    /// read from disk, publishes the composition for the WMI classes, and runs T.
    /// </summary>
    class BootstrapperService<T> : IRunable where T : IRunable
    {
        private readonly string[] _args;

        public BootstrapperService(string[] args)
        {
            _args = args;
        }

        public List<string> CatalogFiles { private get; set; }

        public void Run()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new SignedCatalog(CatalogFiles.Select(file => Path.Combine(folder, file)));
            var serviceDataContract = AttributedModelServices.GetContractName(typeof(IServiceData));
            // The service data comes from the file, so the catalog's own empty ServiceData part is left out.
            var parts = new FilteredCatalog(catalog, part => part.ExportDefinitions.All(export => export.ContractName != serviceDataContract));
            var container = new CompositionContainer(parts);
            var batch = new CompositionBatch();
            batch.AddPart(AttributedModelServices.CreatePart(ServiceData.Load(EvleviaLogger.Instance)));
            container.Compose(batch);
            WmiImportedBase.Container = container;
            container.GetExportedValue<T>().Run();
        }
    }
}
