/*
 * Wraps any failure while starting the launcher process, keeping the cause as InnerException;
 * MainWindow reports it as a failure to start the launcher.
 */
using System;
using System.Runtime.Serialization;

namespace NovaUpdater.Exceptions {
    [Serializable]
    internal class LauncherStartingException : Exception {
        public LauncherStartingException() {
        }

        public LauncherStartingException(string message) : base(message) {
        }

        public LauncherStartingException(string message, Exception innerException) : base(message, innerException) {
        }

        protected LauncherStartingException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
