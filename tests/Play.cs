using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IV_EFLC.Tests
{
    /// <summary>
    /// Starts the built game in a scratch copy of its folder, with only the settings files a test
    /// writes, types the commands and gives back the lines the game printed.
    /// </summary>
    internal static class Play
    {
        private static readonly string GameDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Play).Assembly.Location), "../../../game"));

        public static string[] Game(string commands, params (string name, string text)[] settings)
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid());
            foreach (string file in Directory.GetFiles(GameDir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".ini") && !f.EndsWith(".dat")))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dir + file.Substring(GameDir.Length)));
                File.Copy(file, dir + file.Substring(GameDir.Length));
            }
            foreach (var (name, text) in settings)
                File.WriteAllText(Path.Combine(dir, "scripts", name), text);

            var start = new ProcessStartInfo("mono", "GTA.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                // A locale that writes decimals with a comma, as a player's may: the settings files still read alike.
                EnvironmentVariables = { ["LC_ALL"] = "de_DE.UTF-8" }
            };
            using (Process game = Process.Start(start))
            {
                game.StandardInput.Write(commands);
                game.StandardInput.Close();
                string output = game.StandardOutput.ReadToEnd();
                game.WaitForExit();
                Directory.Delete(dir, true);
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
