/*
 * Starts the launcher, exiting early when another copy is running or the updater did not start it.
 * It then shows a splash screen on a pool thread while the server configuration downloads and the
 * local one loads in parallel. The download's continuation closes the splash, and Main waits for
 * the splash loop and both loads before opening the main window with both configurations. A failed
 * download shows an error and ends the process, while a failed local load falls back to defaults.
 * Profile and log-level warnings appear before the splash.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;
using PwLauncher.Config;
using PwLauncher.Exceptions;
using PwLauncher.Model;
using PwLauncher.Services;
using PwLauncher.UI;

namespace PwLauncher
{
    static class Program
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        [STAThread]
        static void Main(string[] args)
        {
            // Returns false in three cases: another copy was brought forward, the helper reports
            // the launcher was not started by the updater, or no updater was found. Main then ends
            // without any UI setup.
            if (!CheckIfLauncherCanStart(args))
                return;

            _log.Info("Launcher was started by updater, start");

            //Включить поддержку высокого DPI
            if (Environment.OSVersion.Version.Major >= 6)
                NativeMethods.SetProcessDPIAware();

            _log.Info($"Launcher started, version {Application.ProductVersion}, profile {StartupConfig.CurrentProfile}");
            ShowDebugMessages();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SplashWindow startingScreen = new SplashWindow();

            // Application.Run gives the splash its own message loop on a pool thread, so it stays
            // responsive while Main blocks. This task ends only when the splash closes, which
            // LoadServerConfiguration's continuation does.
            Task splashTask = Task.Run(() => Application.Run(startingScreen));

            _log.Info("Downloading server configuration");
            // Both loads start before any waiting, so the download and the local read overlap.
            Task<ServerConfiguration> serverConfigurationTask = LoadServerConfiguration(startingScreen);
            _log.Info("Loading local launcher configuration");
            Task<LauncherConfiguration> localConfigurationTask = LoadLocalConfiguration();

            _log.Info("Waiting until getting both launcher configurations");
            // Waiting on splashTask as well means the splash loop has ended before the main
            // window's loop starts.
            Task.WaitAll(splashTask, serverConfigurationTask, localConfigurationTask);

            _log.Info("Configurations got, opening main window");

            // Result does not block here because WaitAll has returned. A failed download never
            // reaches this point, since its continuation exits the process.
            ServerConfiguration serverConfiguration = serverConfigurationTask.Result;
            LauncherConfiguration localConfiguration = localConfigurationTask.Result;

            // Blocks until the main window closes; the final log line runs after that.
            Application.Run(new MainWindow(serverConfiguration, localConfiguration));

            _log.Info("Launcher closed");
        }

        /// <summary>
        /// Runs the load on a pool thread. Any exception inside becomes a warning log, a warning
        /// message and the default configuration, so load errors never fault the returned task.
        /// </summary>
        private static Task<LauncherConfiguration> LoadLocalConfiguration()
        {
            return Task.Run(() =>
            {
                try
                {
                    LauncherConfiguration localConfig = LocalConfigurationService.LoadConfiguration();
                    _log.Info("Loaded local launcher configuration");
                    return localConfig;
                }
                catch (Exception ex)
                {
                    _log.Warn(ex, "Exception when loading local configuration, default configuration will be applied");
                    UiUtils.ShowWarningMessage("Обратите внимание", "Не удалось загрузить конфигурацию лаунчера, будет использоваться конфигурация по умолчанию");
                    return LocalConfigurationService.GetDefaultConfiguration();
                }
            });
        }

        private static Task<ServerConfiguration> LoadServerConfiguration(SplashWindow startingScreen)
        {
            // The continuation runs whether the download succeeded or failed. It closes the splash
            // first in both cases, which is what lets the wait in Main finish.
            return ConfigurationLoader.DownloadConfiguration().ContinueWith(launcherConfigurationTask =>
            {
                startingScreen.ThreadSafeClose();

                if (launcherConfigurationTask.IsFaulted)
                {
                    // A faulted task holds an AggregateException; its InnerException is the
                    // exception the download threw, and the handler switches on that.
                    var ex = launcherConfigurationTask.Exception.InnerException;
                    _log.Error(ex, "Exception when downloading launcher config from server ");
                    HandleExceptionsOfGettingConfiguration(launcherConfigurationTask.Exception.InnerException);
                    _log.Info("Launcher close cause exception");
                    // Exit ends the process here, so Result below is read only after a successful
                    // download.
                    Environment.Exit(0);
                }

                _log.Info("Launcher config downloaded");

                return launcherConfigurationTask.Result;
            });
        }

        /// <summary>
        /// Maps the download failure to a message. NetworkException and IncorrectResponseException
        /// get specific texts, and any other type shows the unhandled-exception dialog with the
        /// exception attached. Every text says the launcher will close.
        /// </summary>
        private static void HandleExceptionsOfGettingConfiguration(Exception ex)
        {
            switch (ex)
            {
                case NetworkException _:
                    UiUtils.ShowErrorMessage("Ошибка получения данных",
                        "Не удалось получить данные от сервера, проверьте подключение к интернету." + "\n" +
                         "Лаунчер будет закрыт.");
                    break;
                case IncorrectResponseException _:
                    UiUtils.ShowErrorMessage("Ошибка обработки данных",
                        "Сервер предоставил некорректную конфигурацию. Дальнейшая работа лаунчера невозможна." + "\n" +
                        "Лаунчер будет закрыт.");
                    break;
                default:
                    UiUtils.ShowUnhandledExceptionMessage(
                        "Во время загрузки конфигурации от сервера произошла неожиданная ошибка. Приносим извинения за неудобство." + "\n" +
                        "Лаунчер будет закрыт.", ex);
                    break;
            }
        }

        private static bool CheckIfLauncherCanStart(string[] args)
        {
            //Если запущен другой экземпляр лаунчера, поднимет его окно наверх и выйдет, не запуская второй экземпляр
            if (FindAndActivateLauncherCopyIfExist())
                return false;

            try
            {
                //Попробует запустить апдейтер, если лаунчер был запущен не апдейтером
                //Если не смог запустить апдейтер (не нашёл его?) - выбросит исключение 
                if (!LauncherUpdaterHelper.IsLauncherStartedByUpdaterOtherwiseStartUpdater(args))
                    return false;
            }
            catch (UpdaterNotFoundException)
            {
                _log.Error("Launcher was started NOT by updater, closing");
                UiUtils.ShowErrorMessage("Ошибка", "Лаунчер запущен некорректно!" + "\n" +
                    "Проверьте правильность установки лаунчера и повторите попытку.");
                // A missing updater is reported to the user; other exceptions from the helper are
                // not caught here.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows one warning when the startup profile isn't PROD and another when this logger has
        /// debug enabled; both can appear in one run.
        /// </summary>
        private static void ShowDebugMessages()
        {
            // не боевые конфиги запуска
            if (StartupConfig.CurrentProfile != StartupProfile.PROD)
                UiUtils.ShowWarningMessage("Внимание!", $"Обратите внимание: ланучер запущен с профилем {StartupConfig.CurrentProfile}");

            if (_log.IsDebugEnabled)
                UiUtils.ShowWarningMessage("Внимание!", "Включено логирование уровня DEBUG");
        }

        /// <summary>
        /// Looks for another process with the same process name and the same product name in its
        /// main module. Returns true as soon as one matches, after bringing its main window forward
        /// if it has one.
        /// </summary>
        private static bool FindAndActivateLauncherCopyIfExist()
        {
            // код для существующего процесса
            Process currentProcess = Process.GetCurrentProcess();
            int id = currentProcess.Id;
            string productName = currentProcess.MainModule.FileVersionInfo.ProductName;

            var sameProcesses = Process.GetProcesses()
                .Where(x => x.ProcessName == currentProcess.ProcessName);

            foreach (Process otherProcess in sameProcesses)
            {
                try
                {
                    // Reading MainModule of another process can throw; the empty catch below then
                    // skips that process and moves on.
                    string otherProductName = otherProcess.MainModule.FileVersionInfo.ProductName;

                    // если есть другой запущенный процесс
                    // https://stackoverflow.com/a/2002146


                    if (otherProcess.Id != id && productName.Equals(otherProductName))
                    {
                        // проверка, что процессы - один и тот же продукт
                        IntPtr handle = otherProcess.MainWindowHandle;
                        // A matching copy with no main window handle still counts, so the new
                        // instance exits without activating anything.
                        if (handle != IntPtr.Zero)
                        {
                            NativeMethods.SetForegroundWindow(handle);
                            NativeMethods.ShowWindow(handle, /*SW_SHOW*/5);
                        }

                        return true;
                    }
                }
                catch (Exception) { }

            }

            return false;
        }
    }
}
