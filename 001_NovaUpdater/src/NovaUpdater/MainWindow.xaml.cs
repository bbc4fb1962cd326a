/*
 * Runs the whole launcher update on a background task once the window loads, then closes itself. A
 * single static LauncherUpdater is shared by every window. Its DownloadProgress events are
 * marshalled to the UI thread to drive the progress bar. If the task faults, its exception is
 * unwrapped and shown on the UI thread as a message chosen by exception type. The window can be
 * dragged with the left mouse button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NLog;
using NovaUpdater.Exceptions;
using NovaUpdater.Services;
using NovaUpdater.UI;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace NovaUpdater {
    public partial class MainWindow : Window {

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every window shares it; each constructor call adds another progress handler
        /// to it.
        /// </summary>
        private static readonly LauncherUpdater _launcherUpdater = new LauncherUpdater();

        public MainWindow() {
            _log.Info(@"Starting launcher updater");
            try { 
                InitializeComponent();
                this.MouseDown += DragMoveWindow;
                _launcherUpdater.DownloadProgress += LauncherUpdater_DownloadProgress;
            } catch(Exception e) {
                _log.Error(@"Exception in main window class", e);
                MessageBox.Show(e.Message);
            }
            _log.Info(@"Launcher updater closed");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // чтобы интерфейс не подвисал при обновлении: все обновление в фоне
            // обновление -> закрытие окна или обработка исключения и закрытие окна -> переключение в UI-поток
            Task
                .Run(() => {
                    // Runs on a thread pool thread; an exception here does not crash the app, it
                    // faults the task and is handled in the continuation.
                    _launcherUpdater.UpdateAndStartLauncher();
                })
                .ContinueWith((updatingTask) => {
                    // Task.Exception is an AggregateException; its InnerException is the typed
                    // exception thrown by LauncherUpdater.
                    if(updatingTask.IsFaulted) {
                        HandleCheckUpdateExceptionThreadSafe(updatingTask.Exception.InnerException);
                    }
                    // Runs after both success and failure; after a failure it comes only once the
                    // error dialog is dismissed, because that dialog is shown through a blocking
                    // Invoke.
                    Dispatcher.Invoke(() => { Close(); });
                });
        }

        /// <summary>
        /// The continuation runs off the UI thread, so this normally takes the Invoke branch.
        /// </summary>
        private void HandleCheckUpdateExceptionThreadSafe(Exception e) {
            if(Dispatcher.CheckAccess()) {
                HandleCheckUpdateException(e);
            } else {
                Dispatcher.Invoke(() => { HandleCheckUpdateException(e); });
            }
        }

        private void HandleCheckUpdateException(Exception e) {
            _log.Error(e, @"Updater will be closed cause launcher updating failed with exception");
            // Checked in the same order as the update steps; anything not thrown by those steps
            // falls through to the generic message, which includes the exception text.
            if(e is ConfigurationDownloadingException) {
                UITools.ShowErrorMessage(@"Ошибка", "Не удалось обновить лаунчер, т.к. не удалось загрузить конфигурацию.\nМодуль обновления будет закрыт.");
            } else if(e is UpdateCheckingException) {
                UITools.ShowErrorMessage(@"Ошибка", "Не удалось проверить обновления.\nМодуль обновления будет закрыт.");
            } else if(e is DownloadException) {
                UITools.ShowErrorMessage(@"Ошибка", "Не удалось скачать свежую версию лаунчера.\nМодуль обновления будет закрыт.");
            } else if(e is LauncherStartingException) {
                UITools.ShowErrorMessage(@"Ошибка", "Не удалось запустить лаунчер.\nМодуль обновления будет закрыт.");
            } else {
                UITools.ShowUnhandledExceptionMessage("Не удалось обновить лаунчер из-за неизвестной ошибки, обратитесь к разработчикам.\nМодуль обновления будет закрыт.", e);
            }
            Close();
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e) {
            if(e.ChangedButton == MouseButton.Left) {
                this.DragMove();
            }
        }

        /// <summary>
        /// Called from the download's progress callbacks off the UI thread; the first call switches
        /// the bar from indeterminate to a 0–100 value.
        /// </summary>
        private void LauncherUpdater_DownloadProgress(int downloadedPercent) {
            Dispatcher.Invoke(() => {
                ProgressBar.IsIndeterminate = false;
                ProgressBar.Value = downloadedPercent;
            });
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
