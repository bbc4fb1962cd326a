/*
 * Fixes the startup profile at PROD; IsTestProfile reports whether it is TEST. The updater uses
 * that flag to warn at startup and to choose the launcher download URL.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace PwLauncher.Config {
    public enum StartupProfile { TEST, PROD }

    public class StartupConfig {

        internal static readonly StartupProfile CurrentProfile = StartupProfile.PROD;

        public static bool IsTestProfile {
            get {
                return CurrentProfile == StartupProfile.TEST;
            }
        }
    }
}
