/*
 * Supplies the USB blocker's entry in the main window's list, with a localized name, a localized
 * short description and a normal status.
 */
namespace Intel.EVLEVIA.UsbBlocker.UI
{
    using System.ComponentModel.Composition;
    using Intel.EVLEVIA.Common.Contracts;
    using Intel.EVLEVIA.Utils;

    /// <summary>
    /// The USB blocker as the main window lists it.
    /// </summary>
    [Export]
    internal class ApplicationModel : ApplicationModelBase
    {
        public ApplicationModel()
        {
            ApplicationName = LocalizedMessages.GetMessage(MessagesId.UsbBlockerMessage);
            ShortDescription = LocalizedMessages.GetMessage(MessagesId.UsbBlockerDescription);
            // Within this class the status is set only here, when the model is constructed.
            Status = ApplicationStatus.Normal;
        }
    }
}
