/*
 * MEF catalog that admits assemblies only after checks. Each path is loaded reflection-only, its
 * strong name is compared with the executing assembly's, and its referenced assemblies' signatures
 * are validated against the base folder. Only then is an AssemblyCatalog for that path added to a
 * private aggregate, which Parts and GetExports forward to. Each rejection is logged and reported
 * through SafeCode.TestSafeCode with OnError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.Security.Authenticode
{
    public class SignedCatalog : ComposablePartCatalog
    {
        private const bool TestSafeCode = true;
        /// <summary>
        /// Static, so one handler is shared by every instance and is passed to TestSafeCode on each
        /// rejection or exception.
        /// </summary>
        public static Action<string, string> OnError { private get; set; }

        // all assemblies must match against the executing assembly
        // referenced assemblies must carry a valid signature
        private readonly AggregateCatalog _aggregateCatalog = new AggregateCatalog();
        public SignedCatalog(IEnumerable<string> assemblies)
        {

            EvleviaLogger evleviaLogger = new EvleviaLogger();
            // BaseDirectory may or may not end with a separator; either way this yields the base
            // folder itself. For example, "C:\App\Bin\" becomes "C:\App\Bin", and the logger
            // below is named "BinSignedCatalog".
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var folderName = Path.GetFileName(dir);
            evleviaLogger.Init(folderName + "SignedCatalog");
            evleviaLogger.Info("*** SignedCatalog path: " + dir);
            var executing = Assembly.GetExecutingAssembly().GetName();
            var safeCode = new SafeCode();
            try
            {
                foreach (var assembly in assemblies)
                {
                    evleviaLogger.Info("*** SignedCatalog: " + assembly);
                    // A reflection-only load lets the name and references be inspected without
                    // running the assembly's code; the executable AssemblyCatalog is built from
                    // the path only after both checks pass.
                    var partAssembly = Assembly.ReflectionOnlyLoadFrom(assembly);
                    if (!SafeCode.StrongNameMatch(partAssembly.GetName(), executing))
                    {
                        evleviaLogger.Warning("*** Not StrongName: " + partAssembly.FullName); 
                        // Because the constant is true, this passes false; continue then leaves
                        // this assembly out of the catalog.
                        safeCode.TestSafeCode(!TestSafeCode, OnError);
                        continue;
                    }

                    evleviaLogger.Info("*** VALIDATING: '" + partAssembly.FullName + "' @ '" + dir + "'");
                    evleviaLogger.Info(Environment.NewLine + safeCode.Log);
                    if (!safeCode.ValidateReferencedAssembliesSignature(partAssembly, dir,0)) 
                    {
                        safeCode.TestSafeCode(!TestSafeCode, OnError);
                        continue;
                    }
                    evleviaLogger.Info("*** VALID: " + partAssembly.FullName);

                    _aggregateCatalog.Catalogs.Add(new AssemblyCatalog(assembly));
                }
            }
            catch (Exception e)
            {
                // An exception from any path stops the loop, so later assemblies are never
                // examined, while those already added stay in the catalog.
                evleviaLogger.Warning(e);
                safeCode.TestSafeCode(!TestSafeCode, OnError);
            }
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            // Only assemblies that passed both checks contribute parts.
            get { return _aggregateCatalog.Parts; }
        }

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return _aggregateCatalog.GetExports(definition);
        }
    }
}
