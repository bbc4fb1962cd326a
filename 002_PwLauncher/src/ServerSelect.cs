/*
 * Dialog that fetches the battle server list from the site's GraphQL endpoint, pings each host and
 * shows names with average round-trip times in a drop-down list. Start writes the selected
 * server's host into the game's configuration file and launches the game client with the player's
 * name. The _servers dictionary, keyed by server name, is shared by list filling, pinging and the
 * config rewrite, and the list's indexes follow its enumeration order. Loading the form and the
 * Ping button both start a refresh, and only one refresh runs at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using NLog;
using PwLauncher.UI;

namespace PwLauncher
{
    public class ServerSelect : Form
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keeps its previous value when a refresh's request fails, and the list is rebuilt from it
        /// anyway. Duplicate server names make ToDictionary throw, which the catch in
        /// CheckPingsTask logs.
        /// </summary>
        private Dictionary<string, BattleServer> _servers;
        private string _playerName;
        private string _siteUrl;
        /// <summary>
        /// Holds the refresh in progress. CheckPings starts a new one only once this is null or
        /// completed, so clicks during a refresh only log.
        /// </summary>
        private Task _pingTask;

        /// <summary>
        /// Mirrors the response shape data.server.battleServers[]; Json.NET matches the lower-case
        /// JSON names to these properties without regard to case.
        /// </summary>
        private class Resp
        {
            public ResponseData Data { get; set; }

            public class ResponseData
            {
                public ServerData Server { get; set; }

                public class ServerData
                {
                    public List<BattleServer> BattleServers { get; set; }
                }
            }
        }
        private class BattleServer
        {
            public string Name { get; set; }
            public string Host { get; set; }
            /// <summary>
            /// Starts empty because the query returns no pings; Ping appends each round-trip time
            /// in milliseconds.
            /// </summary>
            public List<double> Pings { get; set; } = new List<double>();
        }
        public ServerSelect(string playerName, string siteUrl)
        {
            InitializeComponent();
            _playerName = playerName;
            _siteUrl = siteUrl;
        }

        /// <summary>
        /// The first refresh begins as soon as the dialog loads.
        /// </summary>
        private void ServerSelect_Load(object sender, EventArgs e)
        {
            CheckPings();
        }
        private void CheckPings()
        {
            _log.Info("Checking pings for battle servers");

            if (_pingTask == null || _pingTask.IsCompleted)
            {
                _pingTask = CheckPingsTask();
            }
        }

        /// <summary>
        /// Started from UI event handlers, so each await resumes on the UI thread and serverList
        /// can be edited directly. Servers are pinged one after another, with four pings for each
        /// server running in parallel.
        /// </summary>
        private async Task CheckPingsTask()
        {
            _log.Info("Getting battle server list");

            // Serialized as a single query field that asks only for each battle server's name and
            // host.
            var request = new
            {
                query = "query {\r\n  server {\r\n    battleServers{\r\n" +
                "name,\r\n" +
                "host\r\n" +
                "        }\r\n  }\r\n}"
            };
            string serverUrl = _siteUrl + "/graphql";
            StringContent content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage resp = await client.PostAsync(serverUrl, content);
                    if (resp.IsSuccessStatusCode)
                    {
                        Resp response = JsonConvert.DeserializeObject<Resp>(await resp.Content.ReadAsStringAsync());
                        // Names become keys and the whole BattleServer object is the value, so
                        // Host and Pings are reached by name.
                        _servers = response.Data.Server.BattleServers.ToDictionary(x => x.Name, x => x);
                    }
                    else
                    {
                        _log.Warn(string.Format("Getting battle server faild, error code: {0}", resp.StatusCode));
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "Getting battle server failed with exception");
                }
            }
            // The list is rebuilt even when the request failed, from whatever _servers already
            // held. With no servers it stays empty and nothing is selected.
            serverList.Items.Clear();
            var srvCount = _servers?.Count ?? 0;
            _log.Info(string.Format("Found {0}, pinging of servers", srvCount));
            if (srvCount != 0)
            {
                // Entries are added in the dictionary's enumeration order, which ChangeServer
                // relies on when it maps the selected index back to a server.
                serverList.Items.AddRange(_servers.Select(x => x.Key).ToArray());
                serverList.SelectedIndex = 0;
                foreach (var item in _servers)
                {

                    List<Task> pingTasks = new List<Task>();
                    // Four pings per server run together; their times are averaged below.
                    for (int i = 0; i < 4; i++)
                    {
                        pingTasks.Add(Ping(item.Value));
                    }
                    await Task.WhenAll(pingTasks);

                    // Example: replies of 20, 21, 21 and 21 ms average 20.75 and show as "Name
                    // (20.75 ms)". With no recorded replies the label reads "Name (- ms)".
                    var averagePing = item.Value.Pings.Count > 0 ? Math.Round(item.Value.Pings.Average(), 2).ToString() : "-";
                    var srvName = item.Key + " (" + averagePing + " ms)";
                    // IndexOf finds the plain name, so each entry is renamed once per refresh.
                    var index = serverList.Items.IndexOf(item.Key);
                    if (index >= 0)
                    {
                        serverList.Items[index] = srvName;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one ping to the host part of "host:port" and stores the reply's round-trip time
        /// before the returned task ends; PingCompleted may be raised only after that.
        /// </summary>
        private async Task Ping(BattleServer srv)
        {
            using (Ping ping = new Ping())
            {
                PingReply reply = await ping.SendPingAsync(srv.Host.Split(':')[0]);
                if (reply != null)
                {
                    // The four pings of one server append to the same list. Their continuations
                    // resume on the UI thread, so the appends happen one at a time.
                    _servers[srv.Name].Pings.Add(reply.RoundtripTime);
                }
            }
        }

        /// <summary>
        /// Starts the client only when no PW_Game process is running, a server is selected and
        /// ChangeServer succeeded. Otherwise it logs and tells the user why.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            if (Process.GetProcessesByName("PW_Game").Length == 0)
            {
                _log.Info("Battle client process not found");
                if (serverList.SelectedIndex >= 0)
                {
                    if (!ChangeServer())
                        return;
                    Process p = new Process
                    {
                        StartInfo =
                        {
                            WorkingDirectory = ".\\PvP\\Bin",
                            FileName = ".\\PW_Game.exe"
                        }
                    };
                    p.StartInfo.Arguments += " -dev_login ";
                    // Takes at most 13 characters, then removes double quotes so the name can't
                    // end the quoted argument early; for example, AVeryLongPlayerName becomes
                    // AVeryLongPlay.
                    string playerName = (_playerName.Length > 13 ? _playerName.Substring(0, 13) : _playerName).Replace("\"", string.Empty);
                    // The quoted value is the name followed by one space, giving -dev_login
                    // "AVeryLongPlay ".
                    p.StartInfo.Arguments += "\"" + playerName + " \"";
                    _log.Info("Starting battle client");
                    p.Start();
                    // Dispose releases only this Process object; the started game keeps running.
                    p.Dispose();
                }
                else
                {
                    _log.Warn("Battle client was not started cause battle server is not selected");
                    UiUtils.ShowInfoMessage("Некорректный запуск", "Вы не выбрали игровой сервер! Выберите сервер!");
                }
            }
            else
            {
                _log.Warn("Found battle client process, game will NOT be started");
                UiUtils.ShowInfoMessage("Обратите внимание", "Игра уже запущена");
            }
        }

        /// <summary>
        /// Rewrites the login_address line of game.cfg with the selected server's host before the
        /// client starts; false when game.cfg is missing, and the client is then not started.
        /// </summary>
        private bool ChangeServer()
        {
            _log.Info("Changing server address in battle client configuration file");

            // Relative to the current working directory, like the client paths in
            // StartButton_Click.
            string gameCfgPath = ".\\PvP\\Profiles\\game.cfg";
            if (File.Exists(gameCfgPath))
            {
                string[] gamecfg = File.ReadAllLines(gameCfgPath);

                // The first line containing login_address is the one replaced; a file with no such
                // line makes First throw.
                string loginAddress = gamecfg.First(x => x.Contains("login_address"));
                int loginAddressIndex = Array.IndexOf(gamecfg, loginAddress);
                // The host goes in as stored, with the port if the server reported one, giving
                // login_address host:port.
                loginAddress = "login_address " + _servers.ElementAt(serverList.SelectedIndex).Value.Host;
                // The new line replaces the one that First found.
                gamecfg[loginAddressIndex] = loginAddress;
                // Writes every line back, changed or not, before the client is started.
                File.WriteAllLines(gameCfgPath, gamecfg);
                return true;
            }
            else
            {
                _log.Error("Battle client configuration file not found");
                UiUtils.ShowErrorMessage("Ошибка", "Не удалось найти конфигурационный файл боевого клиента. Возможно, клиент поврежден. Запустите проверку целостности файлов клиента.");
                return false;
            }
        }

        private void PingButton_Click(object sender, EventArgs e)
        {
            CheckPings();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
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
        private System.Windows.Forms.Button PingButton;
        private System.Windows.Forms.ComboBox serverList;
        private System.Windows.Forms.Button StartButton;
        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// serverList is a DropDownList, so only listed servers can be chosen. Through AcceptButton
        /// and CancelButton, Enter triggers Start and Escape triggers Cancel, and Load starts the
        /// first refresh.
        /// </summary>
        private void InitializeComponent()
        {
            PingButton = new Button();
            serverList = new ComboBox();
            StartButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            // 
            // PingButton
            // 
            PingButton.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            PingButton.Location = new Point(12, 49);
            PingButton.Name = "PingButton";
            PingButton.Size = new Size(100, 35);
            PingButton.TabIndex = 0;
            PingButton.Text = "Ping";
            PingButton.UseVisualStyleBackColor = true;
            PingButton.Click += PingButton_Click;
            // 
            // serverList
            // 
            serverList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            serverList.DropDownStyle = ComboBoxStyle.DropDownList;
            serverList.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            serverList.FormattingEnabled = true;
            serverList.Location = new Point(12, 12);
            serverList.Name = "serverList";
            serverList.Size = new Size(312, 31);
            serverList.TabIndex = 1;
            // 
            // StartButton
            // 
            StartButton.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            StartButton.Location = new Point(118, 49);
            StartButton.Name = "StartButton";
            StartButton.Size = new Size(100, 35);
            StartButton.TabIndex = 2;
            StartButton.Text = "Запуск";
            StartButton.UseVisualStyleBackColor = true;
            StartButton.Click += StartButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            cancelButton.Location = new Point(224, 49);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(100, 35);
            cancelButton.TabIndex = 3;
            cancelButton.Text = "Отмена";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += CancelButton_Click;
            // 
            // ServerSelect
            // 
            AcceptButton = StartButton;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = cancelButton;
            ClientSize = new Size(336, 96);
            ControlBox = false;
            Controls.Add(cancelButton);
            Controls.Add(StartButton);
            Controls.Add(serverList);
            Controls.Add(PingButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "ServerSelect";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Выберите сервер";
            Load += ServerSelect_Load;
            ResumeLayout(false);
        }

        #endregion
    }
}
