using System;
using System.ComponentModel.Composition;

namespace Intel.EVLEVIA.Common.UI.Contracts
{
    /// <summary>
    /// Exports an applet's tile view model under the contract "ApplicationViewModel" that the
    /// main UI imports for its carousel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ApplicationViewModelAttribute : ExportAttribute
    {
        public ApplicationViewModelAttribute()
            : base("ApplicationViewModel")
        {
        }
    }
}
