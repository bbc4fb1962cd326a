// Stand-in for the game client, PvP/Bin/PW_Game.exe in the game folder: it records the arguments it
// was started with and the login_address line it reads in ../Profiles/game.cfg to PW_Game.log in
// its working directory, shows them and runs until its window is closed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

static class PwGame
{
    private const string RuntimeName = "PW_Game";

    [STAThread]
    static void Main(string[] args)
    {
        // Mono names another process after its runtime's file, not after the program, so the
        // stand-in runs again under a copy of the runtime named PW_Game: the name the launcher
        // looks for.
        if (Environment.GetEnvironmentVariable("PW_GAME_RUNTIME") == null)
        {
            if (!File.Exists(RuntimeName))
                File.Copy("/proc/self/exe", RuntimeName);
            var startInfo = new ProcessStartInfo("./" + RuntimeName, "PW_Game.exe " + string.Join(" ", args.Select(arg => "\"" + arg + "\""))) { UseShellExecute = false };
            startInfo.EnvironmentVariables["PW_GAME_RUNTIME"] = RuntimeName;
            Process.Start(startInfo);
            return;
        }

        string loginAddress = File.ReadAllLines("../Profiles/game.cfg").FirstOrDefault(line => line.Contains("login_address"));
        string[] record = args.Select(arg => "argument: [" + arg + "]").Concat(new[] { loginAddress }).ToArray();
        File.WriteAllLines("PW_Game.log", record);
        var form = new Form { Text = "PW_Game", Width = 400, Height = 150 };
        form.Controls.Add(new Label { Text = string.Join(Environment.NewLine, record), Dock = DockStyle.Fill });
        Application.Run(form);
    }
}
