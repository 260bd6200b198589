using System;
using System.Globalization;
using System.IO;
using Xunit;

using static geo.Tests.GameRun;

namespace geo.Tests
{
    /// <summary>One full-version custom game that ranks, a typed name, then the list shown.</summary>
    public class RankedSession
    {
        public readonly GameRun Run = new GameRun();
        public readonly string Output, LastScreen;

        public RankedSession()
        {
            // Custom Game, Capitals, Day; A drops, skips and ends the session, then the name is
            // cleared (stray A's may have typed letters) and GEO typed; X finishes, A leaves the list.
            Output = Run.Play(GameRun.ToMainMenu + Press("DPadDown", 30) + Press("A", 60, 2) + Press("A", 28, 52)
                + "wait 120\n" + Press("B", 10, 12) + Press("DPadRight", 10, 6) + Press("A") + Press("DPadLeft", 10, 2) + Press("A")
                + Press("DPadDown") + Press("A") + Press("X", 200) + Press("A", 60), fullVersion: true).Output;
            LastScreen = Run.LastScreen;
        }
    }

    /// <summary>Jobs 12 and 13: name entry and saving, the high-score lists across runs.</summary>
    public class HighScoreTests : IClassFixture<RankedSession>
    {
        readonly RankedSession session;
        readonly string[] frames;

        public HighScoreTests(RankedSession session)
        {
            this.session = session;
            frames = session.Output.Split("--- frame ");
        }

        int FirstFrame(string text, int from = 0)
        {
            return Array.FindIndex(frames, from, f => f.Contains(text));
        }

        [Fact]
        public void RankedSessionAsksTheNameWithTheGamertagThenListsIt()
        {
            string tag = Environment.UserName.Substring(0, Math.Min(10, Environment.UserName.Length));
            int keyboard = FirstFrame("Enter Your Name");
            Assert.True(keyboard > FirstFrame("Capitals High Score  [255,0,0]"), session.Output);
            Assert.Contains("\n" + tag + "  [", frames[keyboard]);
            int typed = FirstFrame("\nGEO  [", keyboard);
            int list = FirstFrame("High Scores / Capitals", typed);
            Assert.True(typed > 0 && list > 0, session.Output);
            Assert.Contains("GEO  [", frames[list]);
            Assert.Contains("<playerName>GEO</playerName>", File.ReadAllText(Path.Combine(session.Run.SaveFolder, "HighScores.xml")));
            Assert.Contains("Globe Clicker  [", session.LastScreen);
        }

        [Fact]
        public void HighScoresOfTheLastRunShowFromTheMainMenuInTheChosenUnit()
        {
            string saved = File.ReadAllText(Path.Combine(session.Run.SaveFolder, "HighScores.xml"));
            double miles = double.Parse(saved.Split("GEO</playerName>")[1].Split("<averageAccuracyMiles>")[1].Split('<')[0], CultureInfo.InvariantCulture);
            File.WriteAllText(Path.Combine(session.Run.SaveFolder, "Settings.xml"),
                "<?xml version=\"1.0\"?><SaveData><Sensitivity>5</Sensitivity><Units>Km</Units>" +
                "<BordersColorIndex>0</BordersColorIndex><BordersActive>true</BordersActive><lang>English</lang></SaveData>");

            // A new start in trial mode: High Scores, then right, left, left, B.
            string output = session.Run.Play(GameRun.ToMainMenu + Press("DPadDown", 20, 3) + Press("A", 60)
                + Press("DPadRight", 60) + Press("DPadLeft", 60, 2) + Press("B", 60)).Output;
            string[] lists = output.Split("High Scores / ");
            Assert.True(lists.Length > 4, output);
            Assert.StartsWith("Challenge", lists[1]);
            Assert.Contains("No score yet", lists[1]);
            Assert.StartsWith("Capitals", lists[2]);
            Assert.Contains("GEO  [", lists[2]);
            Assert.Contains("(Km)", lists[2]);
            Assert.Contains(((int)(miles * 1.609344)).ToString("#,0", new NumberFormatInfo { NumberGroupSeparator = " " }) + "  [", lists[2]);
            Assert.StartsWith("Challenge", lists[3]);
            Assert.StartsWith("South America", lists[4]);
            Assert.Contains("High Scores  [255,0,0]", session.Run.LastScreen);
        }
    }

    /// <summary>
    /// Job 22. The notice is seen in a process of its own: a save takes a few frames only while
    /// its serializer is new to the process, so a warm test process may finish one between two
    /// frames.
    /// </summary>
    public class SavingNoticeTests
    {
        [Fact]
        public void SavingNoticeShowsWhileTheSettingsAreWritten()
        {
            // Settings, Sensitivity, one step right, then B leaves and saves.
            GameRun run = new GameRun().PlayProcess(GameRun.ToMainMenu + Press("DPadDown", 20, 2) + Press("A", 60, 2)
                + Press("DPadRight", 30) + Press("B", 120));
            Assert.Contains("Saving... Please do not quit the game.", run.Output);
            Assert.DoesNotContain("Saving...", run.Output.Substring(run.Output.LastIndexOf("--- frame ")));
            Assert.Contains("<Sensitivity>6</Sensitivity>", File.ReadAllText(Path.Combine(run.SaveFolder, "Settings.xml")));
        }

        [Fact]
        public void ASaveAskedWhileAnotherSaveRunsIsSkippedAndCanBeAskedAgain()
        {
            using (GeoGame game = new GeoGame())
            {
                GeoGame.CallBacks callBacks = new GeoGame.CallBacks(game);
                game.state = new GeoGame.State(callBacks);
                game.state.savingInProgress = true;
                GeoGame.BackgroundLaunch launch = new GeoGame.BackgroundLaunch(callBacks);
                launch.Launch(GeoGame.BackgroundLaunch.ID.SaveSettings);
                launch.Launch(GeoGame.BackgroundLaunch.ID.SaveHighScores);
                Assert.True(launch.isFinished(GeoGame.BackgroundLaunch.ID.SaveSettings));
                Assert.True(launch.isFinished(GeoGame.BackgroundLaunch.ID.SaveHighScores));
            }
        }
    }
}
