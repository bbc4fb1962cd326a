/*
 * Exception for a request that fails at the network level. NetworkService wraps each WebException
 * in it and keeps the original as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace PwLauncher.Exceptions
{
    [Serializable]
    public class NetworkException : Exception
    {
        public NetworkException()
        {
        }

        public NetworkException(string message) : base(message)
        {
        }

        public NetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected NetworkException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
