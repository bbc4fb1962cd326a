/*
 * Exception with the standard constructors. The tests expect ConfigurationLoader to raise it when
 * a mirror answers with a body that isn't a configuration.
 */
using System;
using System.Runtime.Serialization;

namespace PwLauncher.Exceptions
{
    [Serializable]
    public class IncorrectResponseException : Exception
    {
        public IncorrectResponseException()
        {
        }

        public IncorrectResponseException(string message) : base(message)
        {
        }

        public IncorrectResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected IncorrectResponseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
