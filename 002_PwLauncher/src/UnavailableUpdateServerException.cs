/*
 * Declares a second serializable exception with the same shape: it has no extra fields, and each
 * constructor passes its arguments unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace PwLauncher
{
    [Serializable]
    public class UnavailableUpdateServerException : Exception
    {
        public UnavailableUpdateServerException()
        {
        }

        public UnavailableUpdateServerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the original failure as InnerException, so whoever catches this exception can
        /// still reach the underlying cause.
        /// </summary>
        public UnavailableUpdateServerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected UnavailableUpdateServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
