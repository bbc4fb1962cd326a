using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PwLauncher.Exceptions;

namespace PwLauncher.Services
{
    public static class LauncherUpdaterHelper
    {
        private static readonly string UPDATER_EXE_NAME = "NovaUpdater.exe";
        /// <summary>
        /// The argument that the updater starts the launcher with.
        /// </summary>
        private static readonly string BY_UPDATER_ARGUMENT = "-byUpdater";

        /// <summary>
        /// True when the updater started the launcher; otherwise starts the updater from the
        /// launcher's folder and returns false.
        /// </summary>
        /// <exception cref="UpdaterNotFoundException">The updater is not in the launcher's folder.</exception>
        public static bool IsLauncherStartedByUpdaterOtherwiseStartUpdater(string[] args)
        {
            if (args.Contains(BY_UPDATER_ARGUMENT))
                return true;

            string launcherFolder = AppDomain.CurrentDomain.BaseDirectory;
            string updaterPath = Path.Combine(launcherFolder, UPDATER_EXE_NAME);
            if (!File.Exists(updaterPath))
                throw new UpdaterNotFoundException("Updater not found: " + updaterPath);

            Process.Start(new ProcessStartInfo(updaterPath) { WorkingDirectory = launcherFolder });
            return false;
        }
    }
}
