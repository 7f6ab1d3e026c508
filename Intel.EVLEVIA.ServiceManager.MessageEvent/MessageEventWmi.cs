#region Using Directives

using Intel.EVLEVIA.Common.Contracts;
using System.ComponentModel.Composition;

#endregion Using Directives

namespace Intel.EVLEVIA.ServiceManager.MessageEvent
{
    /// <summary>
    /// WMI provider that represents message event
    /// </summary>
    [Export(typeof(IWmiProvider))]
    public class MessageEventWmi : WmiProviderBase
    {
        /// <summary>
        /// The WMI Provider name
        /// </summary>
        public override string Name
        {
            // Fixed name under which this provider is exported through MEF.
            get { return "MessageEvent"; }
        }
    }
}
