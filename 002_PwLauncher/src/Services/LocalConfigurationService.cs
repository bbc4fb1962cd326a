using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PwLauncher.Model;

namespace PwLauncher.Services
{
    /// <summary>
    /// The launcher's own configuration: a JSON file in the working directory, beside
    /// update_servers.conf.
    /// </summary>
    public static class LocalConfigurationService
    {
        private static readonly string CONFIG_FILE_NAME = "launcher_config.json";
        private static readonly Version CURRENT_CONFIG_FILE_VERSION = new Version(1, 0);

        /// <summary>
        /// Without the file the default configuration is given.
        /// </summary>
        /// <exception cref="LocalConfigurationException">The file can't be read as a configuration.</exception>
        public static LauncherConfiguration LoadConfiguration()
        {
            if (!File.Exists(CONFIG_FILE_NAME))
                return GetDefaultConfiguration();

            LauncherConfiguration config;
            try
            {
                config = JsonConvert.DeserializeObject<LauncherConfiguration>(File.ReadAllText(CONFIG_FILE_NAME), new VersionConverter());
            }
            catch (Exception e)
            {
                throw new LocalConfigurationException("Can't read local configuration " + CONFIG_FILE_NAME, e);
            }
            return config ?? throw new LocalConfigurationException("Local configuration " + CONFIG_FILE_NAME + " is empty");
        }

        public static LauncherConfiguration GetDefaultConfiguration()
        {
            return new LauncherConfiguration(CURRENT_CONFIG_FILE_VERSION, null);
        }
    }
}
