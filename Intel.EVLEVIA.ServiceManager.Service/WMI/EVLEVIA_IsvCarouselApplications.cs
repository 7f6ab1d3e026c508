/*
 * Exposes the registered carousel applications to WMI, one instance per application, keyed by its
 * name. The enumerator asks the imported service manager for the application records. It copies
 * each record's launch command, arguments, images, description, description link and Guid into a
 * new instance, all as plain strings. The bind constructor sets only the key, so an instance bound
 * that way carries no other values.
 */
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.IsvSdk.Common;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    [ManagementEntity(Name = "EVLEVIA_IsvCarouselApplications", Singleton = false)]
    public class EVLEVIA_IsvCarouselApplications : WmiImportedBase<EnrollmentWmiImports>
    {
        [ManagementKey]
        public string ApplicationName
        {
            get;
            set;
        }

        [ManagementProbe]
        public string Description
        {
            get;
            set;
        }

        [ManagementProbe]
        public string LaunchCommand
        {
            get;
            set;
        }

        [ManagementProbe]
        public string LaunchCommandArguments
        {
            get;
            set;
        }

        [ManagementProbe]
        public string LargeImage
        {
            get;
            set;
        }

        [ManagementProbe]
        public string DescriptionImage
        {
            get;
            set;
        }

        [ManagementProbe]
        public string DescriptionLinkText
        {
            get;
            set;
        }

        [ManagementProbe]
        public string DescriptionLinkUri
        {
            get;
            set;
        }

        [ManagementProbe]
        public string Guid
        {
            get;
            set;
        }

        [ManagementBind]
        public EVLEVIA_IsvCarouselApplications([ManagementName("ApplicationName")] string name)
        {
            this.ApplicationName = name;
        }

        [ManagementEnumerator]
        public static System.Collections.Generic.IEnumerable<EVLEVIA_IsvCarouselApplications> Enumerate()
        {
            try
            {
                var applications = Imports.ServiceManager.EnumerateIsvCarouselApplications();

                // ToList runs every copy inside the try, so a failure while reading any record is
                // caught here and not later by the WMI caller.
                return applications.Select(app => new EVLEVIA_IsvCarouselApplications(app.ApplicationName)
                {
                    LaunchCommand = app.LaunchCommand,
                    LaunchCommandArguments = app.LaunchCommandArguments,
                    LargeImage = app.LargeImage,
                    Description = app.Description,
                    DescriptionImage = app.DescriptionImage,
                    DescriptionLinkText = app.DescriptionLinkText,
                    DescriptionLinkUri = app.DescriptionLinkUri,
                    Guid = app.Guid
                }).ToList();
            }
            catch (System.Exception exc)
            {
                // On any exception the error is logged and the method falls through to return null
                // instead of a partial list.
                Imports.Logger.Error(exc);
            }

            return null;
        }
    }
}
