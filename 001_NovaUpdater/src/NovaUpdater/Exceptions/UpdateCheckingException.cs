/*
 * Wraps any failure while comparing the installed and published launcher versions, keeping the
 * cause; MainWindow reports it as a failed update check.
 */
using System;
using System.Runtime.Serialization;

namespace NovaUpdater.Exceptions {
    [Serializable]
    internal class UpdateCheckingException : Exception {
        public UpdateCheckingException() {
        }

        public UpdateCheckingException(string message) : base(message) {
        }

        public UpdateCheckingException(string message, Exception innerException) : base(message, innerException) {
        }

        protected UpdateCheckingException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
