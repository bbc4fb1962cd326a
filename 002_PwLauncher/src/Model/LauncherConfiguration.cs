/*
 * Launcher settings: a configuration file version fixed at construction and a client version
 * string that can be changed later.
 */
using System;

namespace PwLauncher.Model
{
    public class LauncherConfiguration
    {
        public Version ConfigFileVersion { get; }
        public string ClientVersion { get; set; }


        public LauncherConfiguration(Version configFileVersion, string clientVersion)
        {
            ConfigFileVersion = configFileVersion;
            ClientVersion = clientVersion;
        }
    }
}
