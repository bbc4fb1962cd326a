/*
 * Wrappers over MessageBox that show a text under a caption, with one OK button and a warning,
 * error or information icon.
 */
using System;
using System.Windows.Forms;

namespace PwLauncher.UI
{
    internal static class UiUtils
    {
        internal static void ShowWarningMessage(string caption, string text)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal static void ShowErrorMessage(string caption, string text)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        internal static void ShowUnhandledExceptionMessage(string message, Exception e)
        {
            // Only the exception's own Message is shown, after the given message, without its
            // inner exceptions or stack trace.
            ShowErrorMessage("Неожиданная ошибка", message + "\nСообщение последнего исключения:\n" + e.Message);
        }

        internal static void ShowInfoMessage(string caption, string text)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
