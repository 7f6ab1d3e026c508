using System.Globalization;
using System.Resources;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// Looks up the text of a message by its id in the MessagesResource table.
    /// A message with no text in the table reads as its id's name.
    /// </summary>
    public static class LocalizedMessages
    {
        // Names are matched ignoring case, as the resource compiler keeps them: it drops a name
        // that differs from another only in case, so EMPTY reads the Empty entry.
        private static readonly ResourceManager Resources =
            new ResourceManager("Intel.EVLEVIA.Utils.MessagesResource", typeof(LocalizedMessages).Assembly) { IgnoreCase = true };

        /// <summary>
        /// The culture of the localized texts; the current UI culture until set.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string GetMessage(MessagesId id)
        {
            return GetMessage(id, Culture ?? CultureInfo.CurrentUICulture);
        }

        public static string GetMessage(MessagesId id, CultureInfo culture)
        {
            return Resources.GetString(id.ToString(), culture) ?? id.ToString();
        }

        /// <summary>
        /// The English text, for logs and the event log.
        /// </summary>
        public static string GetUnlocalizedMessage(MessagesId id)
        {
            return GetMessage(id, CultureInfo.InvariantCulture);
        }

        public static string GetMessage(NonLocalizedMessagesId id)
        {
            return Resources.GetString(id.ToString(), CultureInfo.InvariantCulture) ?? id.ToString();
        }
    }
}
