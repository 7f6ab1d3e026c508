/*
 * Reads every instance of the WMI class EVLEVIA_IsvCarouselApplications in the root\SynoLor
 * namespace and copies each one's string properties into an object that callers can only read.
 * GetInstances runs the query once and builds the whole list before returning. The private
 * constructor does the per-instance copying, so instances can only come from a query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Intel.EVLEVIA.ServiceManager.Common.WMI
{
    /// <summary>
    /// The client side of the service's WMI class EVLEVIA_IsvCarouselApplications: the carousel
    /// tiles of the registered third-party applications.
    /// </summary>
    public class IsvCarouselApplications
    {
        /// <summary>
        /// Each property is cast straight to string. A property with no value stays null, and a
        /// property of another type throws InvalidCastException.
        /// </summary>
        private IsvCarouselApplications(ManagementBaseObject instance)
        {
            ApplicationName = (string)instance["ApplicationName"];
            Description = (string)instance["Description"];
            LaunchCommand = (string)instance["LaunchCommand"];
            LaunchCommandArguments = (string)instance["LaunchCommandArguments"];
            LargeImage = (string)instance["LargeImage"];
            DescriptionImage = (string)instance["DescriptionImage"];
            DescriptionLinkText = (string)instance["DescriptionLinkText"];
            DescriptionLinkUri = (string)instance["DescriptionLinkUri"];
            Guid = (string)instance["Guid"];
        }

        public string ApplicationName { get; private set; }
        public string Description { get; private set; }
        public string LaunchCommand { get; private set; }
        public string LaunchCommandArguments { get; private set; }
        public string LargeImage { get; private set; }
        public string DescriptionImage { get; private set; }
        public string DescriptionLinkText { get; private set; }
        public string DescriptionLinkUri { get; private set; }
        public string Guid { get; private set; }

        public static IEnumerable<IsvCarouselApplications> GetInstances()
        {
            // The path has the form "namespace:class", so this binds the class itself and lists
            // all of its instances.
            using (var applications = new ManagementClass(@"root\SynoLor:EVLEVIA_IsvCarouselApplications"))
            {
                // ToList forces the whole enumeration while the ManagementClass is still alive;
                // returning a lazy query would enumerate it after the using block has disposed it.
                return applications.GetInstances().Cast<ManagementBaseObject>().Select(instance => new IsvCarouselApplications(instance)).ToList();
            }
        }
    }
}
