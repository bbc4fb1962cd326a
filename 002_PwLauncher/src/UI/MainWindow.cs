/*
 * The main form takes the server and local configurations. It keeps the server configuration in a
 * holder that builds the site and registration addresses, and it shows the client version from the
 * local configuration. Play checks the nickname and opens the server choice as a modal dialog. The
 * two links open their addresses in the browser.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PwLauncher.Model;
using PwLauncher.Validators;
using ServerConfigurationLoader.Storage;

namespace PwLauncher.UI
{
    /// <summary>
    /// The launcher's main window: the player's nickname, the site's links and the way to the
    /// server choice.
    /// </summary>
    public class MainWindow : Form
    {
        private readonly StringConfigurationHolder _configurationHolder;

        public MainWindow(ServerConfiguration serverConfiguration, LauncherConfiguration localConfiguration)
        {
            InitializeComponent();
            _configurationHolder = new StringConfigurationHolder(serverConfiguration);
            // A missing client version, as in the default configuration, shows as a dash.
            clientVersionLabel.Text = "Версия клиента: " + (localConfiguration.ClientVersion ?? "-");
        }

        /// <summary>
        /// A nickname that NickNameValidator accepts opens the server choice.
        /// </summary>
        private void PlayButton_Click(object sender, EventArgs e)
        {
            string nickName = nickNameBox.Text;
            if (!NickNameValidator.IsValid(nickName))
            {
                // The message takes its bounds from the validator, so it stays in step with the
                // rule it reports.
                UiUtils.ShowErrorMessage("Некорректный никнейм", $"Никнейм должен содержать от {NickNameValidator.MinLength} до {NickNameValidator.MaxLength} символов.");
                return;
            }

            // ShowDialog blocks until the server choice closes. A form shown modally isn't
            // disposed when it closes, so the using block disposes it.
            using (var serverSelect = new ServerSelect(nickName, _configurationHolder.GetSiteUrl()))
            {
                serverSelect.ShowDialog(this);
            }
        }

        private void SiteLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenInBrowser(_configurationHolder.GetSiteUrl());
        }

        private void RegistrationLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenInBrowser(_configurationHolder.GetRegistrationPageUrl());
        }

        /// <summary>
        /// Windows opens an address in the default browser; Mono on Linux doesn't, so there the
        /// desktop's opener, xdg-open, gets it.
        /// </summary>
        private static void OpenInBrowser(string url)
        {
            // The address is wrapped in quotes so that xdg-open receives it as one argument.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + url + "\"");
            else
                Process.Start(url);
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
        private System.Windows.Forms.Label nickNameLabel;
        private System.Windows.Forms.TextBox nickNameBox;
        private System.Windows.Forms.Button PlayButton;
        private System.Windows.Forms.LinkLabel siteLink;
        private System.Windows.Forms.LinkLabel registrationLink;

        /// <summary>
        /// The text box's MaxLength comes from the validator, so typing can't go past the maximum;
        /// the minimum is checked only when Play is pressed. AcceptButton makes Enter press Play.
        /// </summary>
        private void InitializeComponent()
        {
            clientVersionLabel = new Label();
            nickNameLabel = new Label();
            nickNameBox = new TextBox();
            PlayButton = new Button();
            siteLink = new LinkLabel();
            registrationLink = new LinkLabel();
            SuspendLayout();
            // 
            // clientVersionLabel
            // 
            clientVersionLabel.AutoSize = true;
            clientVersionLabel.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            clientVersionLabel.Location = new Point(12, 420);
            clientVersionLabel.Name = "clientVersionLabel";
            clientVersionLabel.TabIndex = 5;
            // 
            // nickNameLabel
            // 
            nickNameLabel.AutoSize = true;
            nickNameLabel.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            nickNameLabel.Location = new Point(488, 300);
            nickNameLabel.Name = "nickNameLabel";
            nickNameLabel.TabIndex = 0;
            nickNameLabel.Text = "Никнейм";
            // 
            // nickNameBox
            // 
            nickNameBox.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            nickNameBox.Location = new Point(488, 330);
            nickNameBox.MaxLength = NickNameValidator.MaxLength;
            nickNameBox.Name = "nickNameBox";
            nickNameBox.Size = new Size(300, 30);
            nickNameBox.TabIndex = 1;
            // 
            // PlayButton
            // 
            PlayButton.Font = new Font("Tahoma", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            PlayButton.Location = new Point(488, 370);
            PlayButton.Name = "PlayButton";
            PlayButton.Size = new Size(300, 45);
            PlayButton.TabIndex = 2;
            PlayButton.Text = "Играть";
            PlayButton.UseVisualStyleBackColor = true;
            PlayButton.Click += PlayButton_Click;
            // 
            // siteLink
            // 
            siteLink.AutoSize = true;
            siteLink.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            siteLink.Location = new Point(12, 12);
            siteLink.Name = "siteLink";
            siteLink.TabIndex = 3;
            siteLink.TabStop = true;
            siteLink.Text = "Сайт";
            siteLink.LinkClicked += SiteLink_LinkClicked;
            // 
            // registrationLink
            // 
            registrationLink.AutoSize = true;
            registrationLink.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            registrationLink.Location = new Point(12, 36);
            registrationLink.Name = "registrationLink";
            registrationLink.TabIndex = 4;
            registrationLink.TabStop = true;
            registrationLink.Text = "Регистрация";
            registrationLink.LinkClicked += RegistrationLink_LinkClicked;
            // 
            // MainWindow
            // 
            AcceptButton = PlayButton;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackgroundImage = Properties.Resources._1;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(800, 450);
            Controls.Add(registrationLink);
            Controls.Add(siteLink);
            Controls.Add(PlayButton);
            Controls.Add(nickNameBox);
            Controls.Add(nickNameLabel);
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
