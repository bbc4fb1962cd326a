using System;
using System.Drawing;
using System.Windows.Forms;

namespace PwLauncher.UI
{
    /// <summary>
    /// Borderless splash shown while the configurations load.
    /// </summary>
    public class SplashWindow : Form
    {
        /// <summary>
        /// Set by ThreadSafeClose; a close asked for before the window was shown happens when it
        /// is shown.
        /// </summary>
        private volatile bool _closeRequested;

        public SplashWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the splash from any thread.
        /// </summary>
        public void ThreadSafeClose()
        {
            _closeRequested = true;
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(Close));
            }
        }

        private void SplashWindow_Shown(object sender, EventArgs e)
        {
            if (_closeRequested)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // SplashWindow
            // 
            BackgroundImage = Properties.Resources.splash_background;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(600, 300);
            FormBorderStyle = FormBorderStyle.None;
            Name = "SplashWindow";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "SplashWindow";
            Shown += SplashWindow_Shown;
            ResumeLayout(false);
        }

        #endregion
    }
}
