/*
 * Shows a warning dialog at startup when the build's startup profile is TEST; otherwise startup
 * adds nothing.
 */
using System.Windows;

namespace NovaUpdater {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        private void Application_Startup(object sender, StartupEventArgs e) {
            if(PwLauncher.Config.StartupConfig.IsTestProfile) {
                NovaUpdater.UI.UITools.ShowWarningMessage("Внимание!", "Модуль обновления запущен с профилем TEST!");
            }
        }
    }
}
