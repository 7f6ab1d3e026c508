using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// Carousel section of the service data file (element "Carousel"): the tiles of the
    /// registered ISV applications, in display order.
    /// </summary>
    [Serializable]
    public class IsvCarouselData
    {
        public IsvCarouselData()
        {
            CarouselApplications = new List<IsvUIApplication>();
        }

        public List<IsvUIApplication> CarouselApplications { get; set; }
    }
}
