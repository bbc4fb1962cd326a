/*
 * Thin wrappers over MessageBox.Show that give each kind of dialog an OK button and a matching
 * icon, passing the caption and text in MessageBox's text-first order. The unhandled-exception
 * variants show an error with a fixed caption and append the exception's Message, but not its type
 * or stack trace.
 */
using System;
using System.Windows;

namespace NovaUpdater.UI {
    internal static class UITools {

        internal static void ShowWarningMessage(string caption, string text) {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        internal static void ShowErrorMessage(string caption, string text) {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        internal static void ShowUnhandledExceptionMessage(Exception e) {
            ShowErrorMessage("Неожиданная ошибка", "Произошла неожиданная ошибка. Обратитесь к разработчикам. Извините за неудобства.\nСообщение последнего исключения:\n" + e.Message);
        }

        internal static void ShowUnhandledExceptionMessage(string message, Exception e) {
            ShowErrorMessage("Неожиданная ошибка", message + "\nСообщение последнего исключения:\n" + e.Message);
        }

        internal static void ShowInfoMessage(string caption, string text) {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
