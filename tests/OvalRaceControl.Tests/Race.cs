/*
 * Runs the program as its own process in a temporary folder, pointed at a local LFS host. Tests
 * must call Launch, Start or Output before Expect, and dispose the Race to stop the process and
 * remove the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace OvalRaceControl.Tests
{
    // The built program in a folder of its own, with the shipped config.ini and help file, connected to
    // a stand-in LFS host that holds the admin alice (UCID 1) and the racer bob (UCID 2)
    sealed class Race : IDisposable
    {
        /// <summary>
        /// Port 0 leaves the choice of port to the host, and its actual port is written into
        /// config.ini.
        /// </summary>
        public readonly LfsHost.LfsHost Host = new LfsHost.LfsHost(0);
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private Process program;

        public Race(params string[] settings)
        {
            string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.ini"));
            // Caller settings are applied first, so port and rcm clear win when the same key is
            // given twice.
            foreach (string setting in new List<string>(settings) { "port=" + Host.Port, "rcm clear=1" })
            {
                // This replaces the whole line for that key. A key that is not in the file adds
                // nothing.
                config = Regex.Replace(config, "^" + setting.Split('=')[0] + "=.*$", setting, RegexOptions.Multiline);
            }
            File.WriteAllText(Path.Combine(folder, "config.ini"), config);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "help.txt"), Path.Combine(folder, "help.txt"));
            // Both connections exist before launch, so the program finds them when it asks for
            // connections at start.
            Host.NewConnection(1, "alice", "Alice", true);
            Host.NewConnection(2, "bob", "Bob", false);
        }

        public void Launch()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "OvalRaceControl.dll") + "\"");
            start.WorkingDirectory = folder;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            program = Process.Start(start);
            // Input is closed at once, so any console read gets end of input instead of waiting.
            program.StandardInput.Close();
        }

        public Race Start()
        {
            Launch();
            // TINY 14 is the last startup request, so tests go on only after the program has asked
            // for connections and players.
            Expect("TINY 14");
            return this;
        }

        public string Output()
        {
            Launch();
            // The output is read only after exit, within 30 seconds.
            Assert.True(program.WaitForExit(30000));
            return program.StandardOutput.ReadToEnd();
        }

        // Waits until the host has printed a line holding each text, in any order; returns the other lines
        public List<string> Expect(params string[] texts)
        {
            List<string> wanted = new List<string>(texts);
            List<string> others = new List<string>();
            while (wanted.Count > 0)
            {
                // The 5 second timeout applies to each line, not to the whole call.
                Assert.True(Host.Received.TryTake(out string line, 5000), "Waiting for " + String.Join(", ", wanted) + " after:\n" + String.Join("\n", others));
                // Each line removes at most one wanted text, the first it contains.
                int found = wanted.FindIndex(text => line.Contains(text));
                if (found >= 0)
                    wanted.RemoveAt(found);
                else
                    others.Add(line);
            }
            return others;
        }

        public void Dispose()
        {
            // The program is stopped before its folder is deleted, because it runs inside that
            // folder.
            if (program != null && !program.HasExited)
                program.Kill(true);
            Host.Close();
            Directory.Delete(folder, true);
        }
    }
}
