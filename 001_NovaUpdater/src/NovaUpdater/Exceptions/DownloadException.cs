/*
 * Wraps any failure while downloading the new launcher executable, keeping the cause as
 * InnerException; MainWindow shows a download error for it.
 */
using System;
using System.Runtime.Serialization;

namespace NovaUpdater.Exceptions {
    [Serializable]
    internal class DownloadException : Exception {
        public DownloadException() {
        }

        public DownloadException(string message) : base(message) {
        }

        public DownloadException(string message, Exception innerException) : base(message, innerException) {
        }

        protected DownloadException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
