using System;
using System.Runtime.Serialization;

namespace RLXIB_IHW
{
    // exception to be thrown when failures on the channel level occur (ie. transaction layer exceptions will not be wrapped as this type)
    [Serializable]
    class IBIHWChannelException : Exception
    {
        public IBIHWChannelException() : base("Generic IBIHW channel exception.") { }

        public IBIHWChannelException(string message)
            : base(message)
        {

        }

        public IBIHWChannelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, needed because the type is marked Serializable. It restores
        /// the message and inner exception from the stream.
        /// </summary>
        public IBIHWChannelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    // exception to be thrown when the communication was completed but the radio had an error response
    [Serializable]
    class CommandFailedException : IBIHWChannelException
    {
        /// <summary>
        /// Derives from IBIHWChannelException, so a catch of the channel exception also catches a
        /// radio error response.
        /// </summary>
        public CommandFailedException() : base("Radio command failed.") { }

        public CommandFailedException(string message)
            : base(message)
        {

        }

        public CommandFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization counterpart for the Serializable attribute, as in the base class.
        /// </summary>
        public CommandFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
