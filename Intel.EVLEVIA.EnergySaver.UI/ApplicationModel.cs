namespace Intel.EVLEVIA.EnergySaver.UI
{
    using System.ComponentModel.Composition;
    using Intel.EVLEVIA.Common.Contracts;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Utils;

    /// <summary>
    /// Exports the application Model.
    /// </summary>
    [Export]
    internal class ApplicationModel : ApplicationModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationModel"/> class.
        /// </summary>
        public ApplicationModel()
        {
            // Name and short description come from localized resources, so they follow the UI
            // culture. Status starts as Normal on every construction.
            this.ApplicationName = Intel.EVLEVIA.Common.UI.Properties.Resources.EnergySaver;
            this.ShortDescription = LocalizedMessages.GetMessage(MessagesId.EnergySaverShortDescription);
            this.Status = ApplicationStatus.Normal;
        }
    }
}
