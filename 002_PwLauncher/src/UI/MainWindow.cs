using System.Drawing;
using System.Windows.Forms;
using PwLauncher.Model;

namespace PwLauncher.UI
{
    /// <summary>
    /// The launcher's main window.
    /// </summary>
    public class MainWindow : Form
    {
        private readonly ServerConfiguration _serverConfiguration;

        public MainWindow(ServerConfiguration serverConfiguration, LauncherConfiguration localConfiguration)
        {
            InitializeComponent();
            _serverConfiguration = serverConfiguration;
            clientVersionLabel.Text = "Версия клиента: " + (localConfiguration.ClientVersion ?? "-");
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
        private System.Windows.Forms.Label clientVersionLabel;

        private void InitializeComponent()
        {
            clientVersionLabel = new Label();
            SuspendLayout();
            // 
            // clientVersionLabel
            // 
            clientVersionLabel.AutoSize = true;
            clientVersionLabel.BackColor = Color.Transparent;
            clientVersionLabel.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            clientVersionLabel.Location = new Point(12, 420);
            clientVersionLabel.Name = "clientVersionLabel";
            clientVersionLabel.TabIndex = 0;
            // 
            // MainWindow
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(800, 450);
            Controls.Add(clientVersionLabel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "MainWindow";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Лаунчер";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
