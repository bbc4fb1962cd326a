/*
 * Declares a serializable exception that adds no state of its own, so every constructor hands its
 * arguments straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace PwLauncher
{
    [Serializable]
    public class LocalConfigurationException : Exception
    {
        public LocalConfigurationException()
        {
        }

        public LocalConfigurationException(string message) : base(message)
        {
        }

        public LocalConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserializing an Exception-derived type calls this constructor to restore the exception
        /// from SerializationInfo, and the Serializable attribute does not supply it.
        /// </summary>
        protected LocalConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
