/*
 * Signals that no update server returned a usable launcher configuration; the cause is kept as
 * InnerException, and MainWindow shows a configuration error for it.
 */
using System;
using System.Runtime.Serialization;

namespace NovaUpdater.Exceptions {
    [Serializable]
    internal class ConfigurationDownloadingException : Exception {
        public ConfigurationDownloadingException() {
        }

        public ConfigurationDownloadingException(string message) : base(message) {
        }

        public ConfigurationDownloadingException(string message, Exception innerException) : base(message, innerException) {
        }

        protected ConfigurationDownloadingException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
