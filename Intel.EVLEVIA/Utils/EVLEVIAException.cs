/*
 * An exception that carries a MessagesId. Its message is that id's localized text, formatted with
 * the given arguments, and EventId survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// An exception whose message is the text of a MessagesId, formatted with the given arguments.
    /// </summary>
    [Serializable]
    public class EVLEVIAException : Exception
    {
        public MessagesId EventId { get; private set; }

        public EVLEVIAException(MessagesId eventId, params object[] args)
            : base(string.Format(LocalizedMessages.GetMessage(eventId), args))
        {
            EventId = eventId;
        }

        protected EVLEVIAException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the int that GetObjectData stores under the same key, so the two key
            // names must stay in step.
            EventId = (MessagesId)info.GetInt32("EventId");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("EventId", (int)EventId);
        }
    }
}
