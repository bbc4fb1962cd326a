/*
 * Tests the start path of the launcher. It covers the guard that lets the launcher run only when
 * the updater started it, and the local configuration read from the working directory. It also
 * checks a blocking wait on the server configuration while a Windows Forms context is installed.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PwLauncher.Exceptions;
using PwLauncher.Services;
using Xunit;

namespace PwLauncher.Tests
{
    public class LauncherStartTests
    {
        [Fact]
        public void StartGuard_LetsOnlyTheUpdatersStartThrough()
        {
            Assert.True(LauncherUpdaterHelper.IsLauncherStartedByUpdaterOtherwiseStartUpdater(new[] { "-byUpdater" }));
            // The tests' folder holds no updater.
            Assert.Throws<UpdaterNotFoundException>(() => LauncherUpdaterHelper.IsLauncherStartedByUpdaterOtherwiseStartUpdater(new string[0]));
        }

        [Fact]
        public void LocalConfiguration_IsReadFromTheWorkingDirectoryElseDefault()
        {
            // An empty mirror list still gives a fresh working directory, here one without
            // launcher_config.json. The default configuration therefore comes back, with a null
            // client version.
            TestServer.UseMirrors();
            Assert.Null(LocalConfigurationService.LoadConfiguration().ClientVersion);
            Assert.Equal(LocalConfigurationService.GetDefaultConfiguration().ConfigFileVersion, LocalConfigurationService.LoadConfiguration().ConfigFileVersion);

            File.WriteAllText("launcher_config.json", "{\"ConfigFileVersion\":\"1.0\",\"ClientVersion\":\"0.9.1\"}");
            Assert.Equal("0.9.1", LocalConfigurationService.LoadConfiguration().ClientVersion);

            // Truncated JSON must come out as LocalConfigurationException, not as the JSON
            // library's own exception.
            File.WriteAllText("launcher_config.json", "{\"ClientVersion\":");
            Assert.Throws<LocalConfigurationException>(() => LocalConfigurationService.LoadConfiguration());
        }

        [Fact]
        public void ServerConfiguration_ArrivesWhileTheStartingThreadWaitsForIt()
        {
            using (var mirror = new TestServer())
            {
                mirror.Add("/launcher/configV2.json", "{\"Site\":\"http://site.test\"}");
                TestServer.UseMirrors(mirror.Url);
                // Program blocks its main thread, which holds the Windows Forms context.
                SynchronizationContext previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try
                {
                    // The context installed above belongs to this thread, which now blocks.
                    // Continuations that captured it could not run, so finishing within ten
                    // seconds shows that the loader doesn't need the blocked thread.
                    Assert.True(ConfigurationLoader.DownloadConfiguration().Wait(10000));
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }
            }
        }
    }
}
