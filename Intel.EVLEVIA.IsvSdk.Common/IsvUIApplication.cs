using System;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// One ISV carousel tile, the name the service and the registration request use for an
    /// IsvCarouselApplication (all members are inherited).
    /// </summary>
    [Serializable]
    public class IsvUIApplication : IsvCarouselApplication
    {
    }
}
