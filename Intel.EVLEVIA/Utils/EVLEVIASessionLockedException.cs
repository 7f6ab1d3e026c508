/*
 * An exception for a locked session, built from a message id; the product name is supplied to the
 * base class.
 */
using System;
using Intel.EVLEVIA.Common.Configuration;
using System.Runtime.Serialization;

namespace Intel.EVLEVIA.Utils
{
    [Serializable]
    public class EVLEVIASessionLockedException : EVLEVIAException
    {
        public EVLEVIASessionLockedException(MessagesId msg) : base(msg, GlobalApplicationInfo.ProductName){}

        /// <summary>
        /// Lets serialization rebuild the exception by handing the stored data to the base
        /// constructor.
        /// </summary>
        protected EVLEVIASessionLockedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
