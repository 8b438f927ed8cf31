using System;
using System.Runtime.Serialization;

namespace RLX_FHS
{
    /// <summary>
    /// This class provides a base frame for all Serial Port channel exceptions.
    /// </summary>
    public class FHSChannelException : Exception
    {
        /// <summary>
        /// This default message applies when no message is given.
        /// </summary>
        public FHSChannelException() : base("Generic FHS channel exception.") 
        { 
        }

        public FHSChannelException(String message) : base(message) 
        { 
        }

        public FHSChannelException(String message, Exception innerException) : base(message, innerException) 
        { 
        }

        /// <summary>
        /// This is a baby constructor owing to the Gods of .NET.
        /// </summary>
        public FHSChannelException(SerializationInfo info, StreamingContext context) : base(info, context) 
        { 
        }
    }

    /// <summary>
    /// This exception is thrown when the radio responds with the ERROR\r signal or the command is otherwise invalid or instructing an invalid access.
    /// </summary>
    public class CommandFailedException : FHSChannelException
    {
        /// <summary>
        /// This derives from FHSChannelException, so catching the base type also catches error
        /// replies and invalid response shapes.
        /// </summary>
        public CommandFailedException() : base("Radio command failed.") { }
        public CommandFailedException(String message) : base(message) { }
        public CommandFailedException(String message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Deserialization constructor that forwards to the base.
        /// </summary>
        public CommandFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
