/*
 * Tests the nickname rule and the whole start of the game from ServerSelect. A local site answers
 * the server-list query, the stub client is copied into PvP/Bin, and the test checks both the
 * rewritten game.cfg and the arguments the client logs. MainThreadContext lets the test thread run
 * the continuations posted by the form's awaits while it pumps messages.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PwLauncher.Validators;
using Xunit;

namespace PwLauncher.Tests
{
    public class ServerSelectTests
    {
        [Fact]
        public void NickName_IsFromMinLengthToMaxLength()
        {
            // Traced boundaries: 2 characters fails, 3 passes, 20 passes, 21 fails; null and empty
            // fail without throwing.
            Assert.False(NickNameValidator.IsValid(null));
            Assert.False(NickNameValidator.IsValid(""));
            Assert.False(NickNameValidator.IsValid("ab"));
            Assert.True(NickNameValidator.IsValid("abc"));
            Assert.True(NickNameValidator.IsValid(new string('a', 20)));
            Assert.False(NickNameValidator.IsValid(new string('a', 21)));
        }

        [Fact]
        public void Start_WritesTheChosenServerAndStartsTheClientWithTheNickname()
        {
            using (var site = new TestServer())
            {
                site.Add("/graphql", "{\"data\":{\"server\":{\"battleServers\":[{\"name\":\"one\",\"host\":\"127.0.0.1:7001\"},{\"name\":\"two\",\"host\":\"127.0.0.1:7002\"}]}}}");
                TestServer.UseMirrors();
                Directory.CreateDirectory("PvP/Bin");
                Directory.CreateDirectory("PvP/Profiles");
                string client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PW_Game.exe");
                File.Copy(client, "PvP/Bin/PW_Game.exe");
                // Mono looks for the relative file name in the launcher's working directory too.
                File.Copy(client, "PW_Game.exe");
                // Only the login_address line may change. The lines around it check that the other
                // settings and their order are kept.
                File.WriteAllLines("PvP/Profiles/game.cfg", new[] { "width 800", "login_address old.invalid:1", "height 600" });

                SynchronizationContext previous = SynchronizationContext.Current;
                var mainThread = new MainThreadContext();
                try
                {
                    using (var serverSelect = new ServerSelect("Player\"WithALongName", site.Url))
                    {
                        // Mono posts every Windows Forms context to the thread that first made one,
                        // which may be another test's; the launcher makes them all on its main
                        // thread. Each new control installs such a context, so this one follows.
                        SynchronizationContext.SetSynchronizationContext(mainThread);
                        serverSelect.Show();
                        // The list arrives while the form's messages are handled.
                        var serverList = (ComboBox)serverSelect.Controls["serverList"];
                        Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); mainThread.Run(); return serverList.Items.Count > 0; }, 10000));
                        serverSelect.AcceptButton.PerformClick();
                    }

                    Assert.Equal(new[] { "width 800", "login_address 127.0.0.1:7001", "height 600" }, File.ReadAllLines("PvP/Profiles/game.cfg"));
                    // The stub starts itself again under a renamed runtime before it logs
                    // anything, so the test waits up to thirty seconds for a log that names
                    // login_address.
                    Assert.True(SpinWait.SpinUntil(() => File.Exists("PvP/Bin/PW_Game.log") && File.ReadAllText("PvP/Bin/PW_Game.log").Contains("login_address"), 30000));
                    // The logged address shows that the client read game.cfg after the new address
                    // was written.
                    Assert.Equal(new[] { "argument: [-dev_login]", "argument: [PlayerWithAL ]", "login_address 127.0.0.1:7001" }, File.ReadAllLines("PvP/Bin/PW_Game.log"));
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                    // The stub runs until its window is closed, so every PW_Game process is killed
                    // here, even after a failed assertion.
                    foreach (Process game in Process.GetProcessesByName("PW_Game"))
                        game.Kill();
                }
            }
        }

        /// <summary>Runs what the awaits post on the thread that calls Run.</summary>
        private class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> _posts = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

            /// <summary>
            /// Post only queues the callback. Nothing runs until Run is called, so continuations
            /// run on the test thread between message pumps.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _posts.Enqueue(Tuple.Create(d, state));

            public void Run()
            {
                // Drains the queue, including posts added while it runs.
                while (_posts.TryDequeue(out var post))
                    post.Item1(post.Item2);
            }
        }
    }
}
