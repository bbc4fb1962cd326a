/*
 * Runs the update in order: it fetches the launcher configuration from every update server at once
 * and keeps the first good answer. It then compares the installed launcher's ProductVersion with
 * the version the server publishes. If they differ, it downloads the new executable over the old
 * one, and in every case it then starts the launcher. Each step goes through a *Safely wrapper
 * that rethrows failures as a step-specific exception, so MainWindow can tell which step failed.
 * _configurationHolder is set in UpdateAndStartLauncher and must exist before the version check
 * and the download run. Download progress is reported through DownloadProgress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using NLog;
using NovaUpdater.Exceptions;
using PwLauncher.Exceptions;
using PwLauncher.Model;
using PwLauncher.Services;
using System.Linq;
using System.Threading.Tasks;
using ServerConfigurationLoader.Storage;
using PwLauncher.Config;

namespace NovaUpdater.Services {
    public class LauncherUpdater {

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        private static readonly string LAUNCHER_EXE_NAME = @"DraviZaLauncher.exe";
        /// <summary>
        /// Both the version check and the download target use this path, so a download overwrites
        /// the installed launcher in place.
        /// </summary>
        private static readonly string LAUNCHER_FILE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LAUNCHER_EXE_NAME);

        /// <summary>
        /// Null until UpdateAndStartLauncher builds it from the downloaded configuration.
        /// </summary>
        private StringConfigurationHolder _configurationHolder;

        public delegate void DownloadProgressEventHandler(int downloadedPercent);
        /// <summary>
        /// Raised with a 0–100 percentage from WebClient progress callbacks, not necessarily on the
        /// UI thread.
        /// </summary>
        public event DownloadProgressEventHandler DownloadProgress;

        public void UpdateAndStartLauncher() {
            var urls = new List<string>() { "https://updates.example", "https://updates2.example", "https://updates3.example"};
            // The relative path resolves against the current working directory; if the file exists
            // it fully replaces the three built-in addresses, and every line, blank ones included,
            // becomes a base URL.
            if (File.Exists("update_servers.conf")) {
                urls = File.ReadAllLines("update_servers.conf").ToList();
            }
            var remoteConfig = DownloadServerConfigurationSafely(urls);
            _configurationHolder = new StringConfigurationHolder(remoteConfig);
            var isUpdateAvailable = IsUpdateAvailableSafely();
            // Equal versions skip the download; the launcher is started either way.
            if(isUpdateAvailable) {
                DownloadLauncherSafely();
            }
            StartLauncherSafely();
        }

        private void StartLauncherSafely() {
            try {
                StartLauncher();
            } catch(Exception e) {
                throw new LauncherStartingException(@"Exception when starting launcher", e);
            }
        }

        private void DownloadLauncherSafely() {
            try {
                DownloadLauncher();
            } catch(Exception e) {
                throw new DownloadException(@"Exception when downloading of new launcher version", e);
            }
        }

        private bool IsUpdateAvailableSafely() {
            try {
                return IsUpdateAvailable();
            } catch(Exception e) {
                throw new UpdateCheckingException(@"Exception when checking if launcher update available", e);
            }
        }

        /// <summary>
        /// Метод для загрузки конфигурации с сервера. Запрашивает все адреса одновременно и берет первый успешный ответ. <br/>
        /// Нужно, если во время работы один из серверов ляжет и не сможет выдать конфигурацию.
        /// </summary>
        /// <param name="urls">Список адресов серверов обновлений. К каждому адресу добавляется путь к конфигурации лаунчера.</param>
        /// <exception cref="ConfigurationDownloadingException">Пробрасывается, если не удалось скачать конфигурацию. Например, ни один из серверов обновлений не доступен.</exception>
        private ServerConfiguration DownloadServerConfigurationSafely(List<string> urls) {
            // Starts one task per base URL, then repeatedly awaits whichever finishes next and
            // removes it from the list. A failure is remembered and the loop goes on; the first
            // non-null config ends the loop, and the rest are not waited for. Example: with three
            // servers, if server 2 fails first and server 1 then succeeds, server 1's config is
            // used. If all fail, the last exception seen becomes the inner exception.
            ServerConfiguration serverConfig = null;
            Exception exception = null;
            var workingQueue = new List<Task<ServerConfiguration>>();
            foreach (string url in urls) {
                // Нужно, чтоб сервер не ждал, пока клиент взаимодействует с другим сервером
                Task<ServerConfiguration> downloadRequest = Task.Run(() => {
                    // Records which base URL answered. A null deserialization result makes this
                    // line throw, so the task counts as a failed server.
                    ServerConfiguration downloadedConfig = DownloadServerConfiguration(url + "/launcher/configV2.json").GetAwaiter().GetResult();
                    downloadedConfig.UpdatesUrl = url;
                    return downloadedConfig;
                });
                workingQueue.Add(downloadRequest);
            }
            // Нужно, чтоб получали только первый ответ.Вариант Task.WaitAll длится минуту
            while (workingQueue.Any()) {
                // WhenAny completes with the finished task even when that task faulted, so
                // failures surface only at GetResult below.
                var finishedFirst = Task.WhenAny(workingQueue).GetAwaiter().GetResult();
                workingQueue.Remove(finishedFirst);
                ServerConfiguration config = null;
                try {
                    // GetAwaiter().GetResult() rethrows the task's own exception, not an
                    // AggregateException.
                    config = finishedFirst.GetAwaiter().GetResult();
                } catch(Exception e) {
                    exception = e;
                }
                if (config != null) {
                    serverConfig = config;
                    break;
                }
            }
            if(serverConfig == null) {
                throw new ConfigurationDownloadingException(@"Getting configuration from server failed", exception);
            }
            return serverConfig;
        }

        /// <summary>
        /// Метод получения конфигурации с сервера. <br/>
        /// Метод выполняется в другом потоке для возможности ожидать ответ от сервера из любого метода программы без блокировки метода, который его вызвал.
        /// </summary>
        /// <param name="url">Адрес конфигурации лаунчера</param>
        /// <returns>Конфигурацию лаунчера, загруженную с сервера <b>или Task, получивший исключение непосредственно при загрузке</b>.</returns>
        private Task<ServerConfiguration> DownloadServerConfiguration(string url) {
            // NetworkException passes through as is; any other error, including a JSON parse
            // failure, becomes IncorrectResponseException with the cause kept.
            return Task.Run(() => {
                try {
                    string body = NetworkService.DownloadString(url);
                    return JsonConvert.DeserializeObject<ServerConfiguration>(body);
                } catch(NetworkException e) {
                    throw e;
                } catch(Exception e) {
                    throw new IncorrectResponseException(@"An error was occured when getting launcher configuration", e);
                }
            });
        }

        /// <summary>
        /// Does not wait for the launcher to exit; it returns as soon as the process starts.
        /// </summary>
        internal void StartLauncher() {
            var launcherProcess = new Process();
            launcherProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            launcherProcess.StartInfo.FileName = LAUNCHER_FILE_PATH;
            // Arguments starts out empty, so the result is " -byUpdater".
            launcherProcess.StartInfo.Arguments += @" -byUpdater";
            _log.Debug(@"Starting launcher process:");
            _log.Debug(@"Working directory: " + launcherProcess.StartInfo.WorkingDirectory);
            _log.Debug(@"File name:         " + launcherProcess.StartInfo.FileName);
            _log.Debug(@"Arguments:         " + launcherProcess.StartInfo.Arguments);
            launcherProcess.Start();
        }

        private void DownloadLauncher() {
            using(var webClient = new WebClient()) {
                webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                var url = _configurationHolder.GetNewLauncherUrl(StartupConfig.IsTestProfile);
                // Wait blocks until the file is written; the URL is the test or production variant
                // depending on StartupConfig.IsTestProfile.
                webClient.DownloadFileTaskAsync(new Uri(url), LAUNCHER_FILE_PATH).Wait();
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            DownloadProgress?.Invoke(e.ProgressPercentage);
        }

        private bool IsUpdateAvailable() {
            var currentVersion = GetCurrentLauncherVersion();
            var actualVersion = GetActualLauncherVersion();
            return !currentVersion.Equals(actualVersion);
        }

        /// <summary>
        /// Version here is System.Version, not the Model class, so ProductVersion is parsed. A
        /// missing file or an unparsable string yields new Version(), which is 0.0, so an update
        /// follows unless the server also reports 0.0.
        /// </summary>
        private Version GetCurrentLauncherVersion() {
            Version currentVersion;
            if(File.Exists(LAUNCHER_FILE_PATH)) {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(LAUNCHER_FILE_PATH);
                try {
                    currentVersion = new Version(myFileVersionInfo.ProductVersion);
                } catch {

                    currentVersion = new Version();
                }
            } else {
                return new Version();
            }
            return currentVersion;
        }

        private Version GetActualLauncherVersion() {
            try {
                var url = _configurationHolder.GetLauncherVersionUrl();
                var body = NetworkService.DownloadString(url);
                // The body is JSON with a Value field, which is then parsed into a System.Version;
                // a parse failure ends in IncorrectResponseException.
                var deserializedVersion = JsonConvert.DeserializeObject<Model.Version>(body);
                return new Version(deserializedVersion.Value);
            } catch(NetworkException e) {
                // Network failures are rewrapped with the cause kept; both paths end up inside
                // UpdateCheckingException through IsUpdateAvailableSafely.
                throw new NetworkException(@"Exception when getting actual launcher version from server", e);
            } catch(Exception e) {
                throw new IncorrectResponseException(@"Server sent an incorrect answer", e);
            }
        }
    }
}
