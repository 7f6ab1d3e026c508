/*
 * A serializable data holder describing one carousel application: its name, launch command,
 * images, description, link, a Guid string and an integer severity level, plus a derived
 * blank-check.
 */
using System;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    [Serializable]
    public class IsvCarouselApplication
    {
        public string ApplicationName { get; set; }
        public string LaunchCommand { get; set; }
        public string LaunchCommandArguments { get; set; }
        public string LargeImage { get; set;  }
        public string Description { get; set; }
        public string DescriptionImage { get; set; }
        public string DescriptionLinkText { get; set; }
        public string DescriptionLinkUri { get; set; }
        public string Guid { get; set; }
        public int SeverityLevel { get; set; }

        /// <summary>
        /// True only when all four of these fields are null or empty; Description, LargeImage,
        /// Guid, LaunchCommandArguments and SeverityLevel are ignored, so an entry with only
        /// Description set still counts as Empty.
        /// </summary>
        public bool Empty => String.IsNullOrEmpty(ApplicationName) &&
                             String.IsNullOrEmpty(DescriptionImage) && String.IsNullOrEmpty(LaunchCommand) &&
                             String.IsNullOrEmpty(DescriptionLinkUri);
    }
}
