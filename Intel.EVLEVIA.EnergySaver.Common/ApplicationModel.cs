/*
 * Fills in an application model for MEF composition, setting its name, localized short description
 * and Normal status once, when it is constructed.
 */
using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.EnergySaver.Common
{
	/// <summary>
	/// An Export with no contract makes MEF publish this class under its own type.
	/// </summary>
	[Export]
	class ApplicationModel : ApplicationModelBase
	{
		public ApplicationModel()
		{
            base.ApplicationName = Intel.EVLEVIA.Common.UI.Properties.Resources.EnergySaver;
            base.ShortDescription = LocalizedMessages.GetMessage(MessagesId.APPLICATION_MODEL_SHORT_DESCRIPTION);
			base.Status = ApplicationStatus.Normal;
		}
	}
}
