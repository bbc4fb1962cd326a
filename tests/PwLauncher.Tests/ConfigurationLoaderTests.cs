/*
 * Tests how ConfigurationLoader chooses among the mirrors listed in update_servers.conf, and how
 * StringConfigurationHolder builds addresses. Each test writes its mirror list into a fresh
 * working directory through TestServer.UseMirrors.
 */
using System.Threading.Tasks;
using PwLauncher.Exceptions;
using PwLauncher.Model;
using PwLauncher.Services;
using ServerConfigurationLoader.Storage;
using Xunit;

namespace PwLauncher.Tests
{
    public class ConfigurationLoaderTests
    {
        [Fact]
        public async Task DownloadConfiguration_TakesTheMirrorThatAnswers()
        {
            using (var mirror = new TestServer())
            {
                mirror.Add("/launcher/configV2.json", "{\"Site\":\"http://site.test\",\"UpdatesUrl\":\"http://other.test\"}");
                TestServer.UseMirrors(TestServer.ClosedUrl(), mirror.Url);

                ServerConfiguration config = await ConfigurationLoader.DownloadConfiguration();

                Assert.Equal("http://site.test", config.Site);
                // The UpdatesUrl in the JSON is not kept: the loader is expected to put there the
                // address of the mirror that answered.
                Assert.Equal(mirror.Url, config.UpdatesUrl);
            }
        }

        [Fact]
        public async Task DownloadConfiguration_TellsNetworkFailureFromBadAnswer()
        {
            // Both mirrors unreachable gives NetworkException. A reachable mirror with a non-JSON
            // body gives IncorrectResponseException instead, so callers can tell the two failures
            // apart.
            TestServer.UseMirrors(TestServer.ClosedUrl(), TestServer.ClosedUrl());
            await Assert.ThrowsAsync<NetworkException>(() => ConfigurationLoader.DownloadConfiguration());

            using (var mirror = new TestServer())
            {
                mirror.Add("/launcher/configV2.json", "<html>maintenance</html>");
                TestServer.UseMirrors(mirror.Url);
                await Assert.ThrowsAsync<IncorrectResponseException>(() => ConfigurationLoader.DownloadConfiguration());
            }
        }

        [Fact]
        public void StringConfigurationHolder_BuildsAddressesOnTheMirrorThatAnswered()
        {
            var holder = new StringConfigurationHolder(new ServerConfiguration { UpdatesUrl = "http://mirror", Site = "http://site" });

            Assert.Equal("http://mirror/launcher.version.json", holder.GetLauncherVersionUrl());
            Assert.Equal("http://mirror/client.version.json", holder.GetClientVersionUrl());
            Assert.Equal("http://mirror/launcher/PwLegendsLauncher.exe", holder.GetNewLauncherUrl(false));
            Assert.Equal("http://mirror/launcher/test/PwLegendsLauncher.exe", holder.GetNewLauncherUrl(true));
            Assert.Equal("http://site", holder.GetSiteUrl());
            Assert.Equal("http://site/site/account", holder.GetRegistrationPageUrl());
        }
    }
}
