/*
 * Builds update and website URLs by appending fixed paths to the mirror and site held in one
 * ServerConfiguration. Update URLs therefore point at UpdatesUrl, the mirror the loader recorded.
 */
using Newtonsoft.Json;
using PwLauncher.Exceptions;
using PwLauncher.Model;
using PwLauncher.Services;

namespace ServerConfigurationLoader.Storage
{
    public class StringConfigurationHolder
    {
        private static readonly string LAUNCHER_EXE_NAME = "PwLegendsLauncher.exe";

        private readonly ServerConfiguration _config;

        public StringConfigurationHolder(ServerConfiguration config)
        {
            _config = config;
        }

        public string GetClientVersionUrl()
        {
            return _config.UpdatesUrl + "/client.version.json";
        }

        public string GetLauncherVersionUrl()
        {
            return _config.UpdatesUrl + "/launcher.version.json";
        }

        public string GetNewLauncherUrl(bool test)
        {
            if (test)
            {
                return _config.UpdatesUrl + "/launcher/test/" + LAUNCHER_EXE_NAME;
            }

            return _config.UpdatesUrl + "/launcher/" + LAUNCHER_EXE_NAME;
        }

        public string GetRegistrationPageUrl()
        {
            // A null Site concatenates as empty, giving just /site/account.
            return _config.Site + "/site/account";
        }

        public string GetSiteUrl()
        {
            return _config.Site;
        }
    }
}
