using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace Intel.EVLEVIA.Common.UI.Contracts
{
    /// <summary>
    /// Exports an applet's resource dictionary (its view templates) under the contract
    /// "ApplicationResources" that the main UI and the wizard import and merge.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ApplicationResourcesAttribute : ExportAttribute
    {
        public ApplicationResourcesAttribute()
            : base("ApplicationResources", typeof(ResourceDictionary))
        {
        }
    }
}
