/*
 * Tests LauncherUpdater against a local TestServer mirror. The constructor copies the updater's
 * own assembly beside the tests as the local launcher and serves the same bytes as the new
 * launcher. That lets a download be compared byte for byte, and lets the version answer match or
 * differ from the local product version. The mirror list starts with a closed address, so each
 * test also goes through the fallback to the second mirror. Dispose stops the mirror and deletes
 * the local launcher.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NovaUpdater.Exceptions;
using NovaUpdater.Services;
using Xunit;

namespace NovaUpdater.Tests
{
    public class LauncherUpdaterTests : IDisposable
    {
        private static readonly string LauncherPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DraviZaLauncher.exe");
        private static readonly string VersionedFile = typeof(LauncherUpdater).Assembly.Location;

        private readonly TestServer _mirror = new TestServer();

        public LauncherUpdaterTests()
        {
            _mirror.Add("/launcher/configV2.json", "{\"Site\":\"http://site.test\"}");
            _mirror.Files["/launcher/PwLegendsLauncher.exe"] = File.ReadAllBytes(VersionedFile);
            // The local launcher is a copy of a file with a known product version.
            File.Copy(VersionedFile, LauncherPath, true);
            TestServer.UseMirrors(TestServer.ClosedUrl(), _mirror.Url);
        }

        public void Dispose()
        {
            _mirror.Dispose();
            File.Delete(LauncherPath);
        }

        private static string LocalVersionJson()
        {
            // Builds the version answer from the local launcher's product version, so the updater
            // finds no other version to fetch.
            return "{\"Value\":\"" + FileVersionInfo.GetVersionInfo(VersionedFile).ProductVersion + "\"}";
        }

        [Fact]
        public void UpdateAndStartLauncher_DownloadsAnotherVersionWithProgress()
        {
            _mirror.Add("/launcher.version.json", "{\"Value\":\"99.0.0.0\"}");
            File.WriteAllText(LauncherPath, "old launcher");
            var updater = new LauncherUpdater();
            var progress = new ConcurrentQueue<int>();
            updater.DownloadProgress += percent => progress.Enqueue(percent);

            // The launcher is started from the updater's folder, not from the working directory.
            updater.UpdateAndStartLauncher();

            Assert.Equal(File.ReadAllBytes(VersionedFile), File.ReadAllBytes(LauncherPath));
            // Progress reports are collected in a concurrent queue, and the test waits up to five
            // seconds for a report of 100 percent rather than checking at once.
            Assert.True(SpinWait.SpinUntil(() => progress.Contains(100), 5000));
        }

        [Fact]
        public void UpdateAndStartLauncher_KeepsLauncherOfTheSameVersion()
        {
            _mirror.Add("/launcher.version.json", LocalVersionJson());

            new LauncherUpdater().UpdateAndStartLauncher();

            Assert.Contains("/launcher.version.json", _mirror.Requests);
            // With equal versions the update must end after the version check, without requesting
            // the launcher file.
            Assert.DoesNotContain("/launcher/PwLegendsLauncher.exe", _mirror.Requests);
        }

        [Fact]
        public void UpdateAndStartLauncher_EachFailingStepHasItsOwnException()
        {
            // The same updater is reused across all three calls. The test expects each call to see
            // the mirror's current files and each failing step to raise its own exception type.
            var updater = new LauncherUpdater();
            // no launcher.version.json on the mirror
            Assert.Throws<UpdateCheckingException>(() => updater.UpdateAndStartLauncher());

            _mirror.Add("/launcher.version.json", "{\"Value\":\"99.0.0.0\"}");
            _mirror.Files.Remove("/launcher/PwLegendsLauncher.exe");
            Assert.Throws<DownloadException>(() => updater.UpdateAndStartLauncher());

            // With only a closed address listed, the configuration download fails before any
            // version check.
            TestServer.UseMirrors(TestServer.ClosedUrl());
            Assert.Throws<ConfigurationDownloadingException>(() => updater.UpdateAndStartLauncher());
        }
    }
}
