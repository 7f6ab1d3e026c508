using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.ServiceManager.Service.WMI
{
    /// <summary>
    /// WMI provider of the service manager's classes (EVLEVIA_ServiceManager, EVLEVIA_Messages,
    /// EVLEVIA_MailSetting, EVLEVIA_ApplicationState, EVLEVIA_MessagesFilterSettings and the ISV classes).
    /// </summary>
    [Export(typeof(IWmiProvider))]
    public class EnrollmentWmi : WmiProviderBase
    {
        public override string Name
        {
            get { return "Enrollment"; }
        }
    }
}
