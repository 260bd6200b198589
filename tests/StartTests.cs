/*
 * Drives the built game through GameRun scripts, which are lines naming pad buttons, empty lines
 * and "wait N" lines. The tests then read the captured output, in which each menu entry is
 * followed by its colour as [r,g,b] and red marks the selected entry. The tests cover the order of
 * the start screens, how a failure during play is reported, wrapping in the main menu, and
 * settings read from the save folder at start. PlayProcess also reports an exit code and the error
 * text, and it can run another copy of the game assembly.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace geo.Tests
{
    /// <summary>Jobs 1-4: start, splash, storage and the main menu.</summary>
    public class StartTests
    {
        [Fact]
        public void StartLoadsThenSplashWaitsForAPadThenMainMenu()
        {
            GameRun run = new GameRun().PlayProcess(GameRun.ToMainMenu);
            string output = run.Output;

            // The positions of the first LOADING, the first prompt and the first red Challenge
            // must rise in that order, so the menu only appears after the splash. The whole output
            // is the failure message.
            int loading = output.IndexOf("LOADING ");
            int pressAnyKey = output.IndexOf("Press any button");
            int menu = output.IndexOf("Challenge  [255,0,0]");
            Assert.True(loading >= 0 && loading < pressAnyKey && pressAnyKey < menu, output);
            Assert.Contains("/ 10", output);
            // Once A is released the pad is chosen and the prompt is gone.
            Assert.DoesNotContain("Press any button", output.Substring(menu));
        }

        [Fact]
        public void AFailureWhileTheGameRunsIsReportedAndEndsWithAnErrorCode()
        {
            // A copy of the built game whose English strings lack the splash prompt.
            string built = Path.GetDirectoryName(typeof(GeoGame).Assembly.Location);
            // Every built file is copied with its relative folders kept, so the copy can run from
            // the new folder.
            string copy = Directory.CreateTempSubdirectory("geo-game").FullName;
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(built, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string strings = Path.Combine(copy, "Content", "Data", "strings", "programStrings-EN.csv");
            // Only the line whose key is "PRESS_ANY_KEY" is dropped, so the splash asks for a
            // string that is missing.
            File.WriteAllLines(strings, File.ReadAllLines(strings).Where(line => !line.StartsWith("\"PRESS_ANY_KEY\"")));

            // The wait gives the splash time to reach the missing string; the run must end with
            // code 1 and name the key on the error stream.
            GameRun run = new GameRun().PlayProcess("wait 1200\n", Path.Combine(copy, "geo.dll"));
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("PRESS_ANY_KEY", run.Errors);
        }

        [Fact]
        public void MainMenuListsTheEntriesAndTheSelectionWrapsBothWays()
        {
            // The menu opens on Challenge; one DPadUp moves to Quit, the last entry.
            GameRun run = new GameRun().Play(GameRun.ToMainMenu + "DPadUp\n\nwait 30\n");
            string screen = run.LastScreen;

            foreach (string entry in new[] { "Globe Clicker", "Challenge", "Custom Game", "Settings", "High Scores", "About", "Buy the Full Game" })
                Assert.Contains(entry, screen);
            Assert.Contains("Quit  [255,0,0]", screen);

            // From Quit, one DPadDown wraps back to Challenge and a second one reaches Custom
            // Game.
            run = new GameRun().Play(GameRun.ToMainMenu + "DPadUp\n\nwait 30\nDPadDown\n\nwait 30\nDPadDown\n\nwait 30\n");
            Assert.Contains("Custom Game  [255,0,0]", run.LastScreen);
        }

        [Fact]
        public void SettingsSavedInTheStorageFolderAreReadAtStart()
        {
            GameRun run = new GameRun();
            Directory.CreateDirectory(run.SaveFolder);
            // The file is written before the game starts, so the values read at start (Km, borders
            // off, sensitivity 7) differ from the factory Miles, on and 5.
            File.WriteAllText(Path.Combine(run.SaveFolder, "Settings.xml"),
                "<?xml version=\"1.0\"?><SaveData><Sensitivity>7</Sensitivity><Units>Km</Units>" +
                "<BordersColorIndex>0</BordersColorIndex><BordersActive>false</BordersActive><lang>English</lang></SaveData>");

            // Settings, then Display, then Sensitivity: one step right, and back.
            run.Play(GameRun.ToMainMenu + "DPadDown\n\nwait 20\nDPadDown\n\nwait 20\nA\n\nwait 60\nDPadDown\n\nwait 20\nDPadDown\n\nwait 20\nA\n\nwait 60\n"
                + "B\n\nwait 60\nDPadUp\n\nwait 20\nDPadUp\n\nwait 20\nA\n\nwait 60\nDPadRight\n\nwait 20\nB\n\nwait 60\n");
            // Km and Off can only come from the file, since the factory values are Miles and on.
            Assert.Contains("Km  [0,0,0]", run.Output);
            Assert.Contains("Off  [255,0,0]", run.Output);
            // 7 read, one step right, saved on leaving (the factory value would give 6).
            Assert.Contains("<Sensitivity>8</Sensitivity>", File.ReadAllText(Path.Combine(run.SaveFolder, "Settings.xml")));
        }
    }
}
