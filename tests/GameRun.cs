using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace geo.Tests
{
    /// <summary>
    /// Starts the real game in this process, as Program.Main does, with the pad script as
    /// standard input, and gives back what it printed. Runs are one at a time.
    /// </summary>
    public class GameRun
    {
        /// <summary>The splash and loading frames, then A pressed and released: the pad is chosen.</summary>
        public const string ToMainMenu = "wait 900\nA\n\nwait 240\n";

        /// <summary>A button pressed for a frame and released, then `wait` frames; `times` over.</summary>
        public static string Press(string button, int wait = 10, int times = 1)
        {
            return string.Concat(System.Linq.Enumerable.Repeat(button + "\n\nwait " + wait + "\n", times));
        }

        public string Home { get; private set; }
        public string Output { get; private set; }
        public string Errors { get; private set; }
        public int ExitCode { get; private set; }
        public string SaveFolder { get { return Path.Combine(Home, "SavedGames", GeoGame.GameName); } }

        public GameRun(string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("geo-home").FullName;
        }

        /// <summary>fullVersion is the test's own call to XNA's Guide.SimulateTrialMode.</summary>
        public GameRun Play(string script, string culture = "en-US", bool fullVersion = false)
        {
            lock (typeof(GameRun))
            {
                TextReader input = Console.In;
                TextWriter output = Console.Out;
                CultureInfo previousCulture = CultureInfo.CurrentCulture;
                StringWriter printed = new StringWriter();
                Environment.SetEnvironmentVariable("HOME", Home);
                Console.SetIn(new StringReader(script));
                Console.SetOut(printed);
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                Guide.SimulateTrialMode = !fullVersion;
                try
                {
                    using (GeoGame game = new GeoGame())
                        game.Run();
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                    CultureInfo.CurrentCulture = previousCulture;
                    Console.SetIn(input);
                    Console.SetOut(output);
                }
                Output = printed.ToString();
                return this;
            }
        }

        /// <summary>
        /// Starts the built game as a process of its own, as the README's start command does: a
        /// new runtime, so the first loads and saves take the time they take on a player's start.
        /// gameDll is another copy of the built game to start; lang is the process's LANG.
        /// </summary>
        public GameRun PlayProcess(string script, string gameDll = null, string lang = "en_US.UTF-8")
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + (gameDll ?? typeof(GeoGame).Assembly.Location) + "\"")
                { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["HOME"] = Home;
            start.Environment["LANG"] = lang;
            using (Process game = Process.Start(start))
            {
                game.StandardInput.Write(script);
                game.StandardInput.Close();
                System.Threading.Tasks.Task<string> errors = game.StandardError.ReadToEndAsync();
                Output = game.StandardOutput.ReadToEnd();
                game.WaitForExit();
                Errors = errors.Result;
                ExitCode = game.ExitCode;
            }
            return this;
        }

        /// <summary>The texts of the last printed frame that holds text.</summary>
        public string LastScreen
        {
            get
            {
                string[] frames = Output.Split("--- frame ");
                for (int i = frames.Length - 1; i >= 0; i--)
                {
                    string body = frames[i].Substring(frames[i].IndexOf('\n') + 1);
                    if (body.Trim().Length > 0)
                        return body;
                }
                return "";
            }
        }
    }
}
