using System.Collections.Generic;

namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    /// Treats two alerts as the same when their messages are equal, so rows for one message
    /// collapse into one.
    /// </summary>
    internal class AlertsComparer : IEqualityComparer<AlertTaskViewModel>
    {
        public bool Equals(AlertTaskViewModel x, AlertTaskViewModel y)
        {
            //Check whether the compared objects are the same! 
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null. 
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            //Check whether the alerts' messages are equal. 
            return x.Message.Equals(y.Message);
        }

        /// <summary>
        /// Must stay consistent with Equals: equal messages give equal hash codes, and a null
        /// message gives zero.
        /// </summary>
        public int GetHashCode(AlertTaskViewModel obj)
        {
            //Check whether the message is null 
            if (ReferenceEquals(obj.Message, null)) return 0;

            //Get hash code for the message if it is not null. 
            return obj.Message.GetHashCode();
        }
    }
}
