using System;
using System.Runtime.Serialization;

namespace PwLauncher.Exceptions
{
    /// <summary>
    /// Thrown when the launcher was not started by the updater and the updater is not beside it.
    /// </summary>
    [Serializable]
    public class UpdaterNotFoundException : Exception
    {
        public UpdaterNotFoundException()
        {
        }

        public UpdaterNotFoundException(string message) : base(message)
        {
        }

        public UpdaterNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected UpdaterNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
