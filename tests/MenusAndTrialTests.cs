/*
 * Plays one scripted pad session in trial mode and checks the printed frames, the saved
 * Settings.xml and how long the run took. FourMinuteRun is an xUnit class fixture, so the script
 * plays once, in its constructor, and every test in MenusAndTrialTests reads that same output.
 * Steps.Frame cuts the output at "--- frame " markers and returns the first frame that holds a
 * given text. When a text also appears earlier in the run, tests pass an after anchor so the
 * search starts past the earlier screens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static geo.Tests.GameRun;
using static geo.Tests.Steps;

namespace geo.Tests
{
    /// <summary>
    /// The one run past the 4 minutes of the trial, in trial mode: buy, settings, credits, then a
    /// challenge with pause and pad disconnect, played to its summary, then left until the trial
    /// limit ends the program.
    /// </summary>
    public class FourMinuteRun
    {
        public GameRun Run = new GameRun();
        public TimeSpan Took;
        /// <summary>
        /// The steps form one string of lines. The unplug, plug and wait lines are written out by
        /// hand, and the trial test below counts each "wait n" line as n frames and every other
        /// line as one.
        /// </summary>
        public readonly string Script = GameRun.ToMainMenu
            + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("A", 60)               // Buy the Full Game
            + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("DPadUp", 10)
            + Press("A", 60) + Press("A", 60)                                           // Settings, Sensitivity
            + Press("DPadRight", 20) + Press("DPadRight", 20) + Press("DPadLeft", 20)
            + Press("B", 60) + Press("DPadDown", 20) + Press("A", 60) + Press("A", 60)  // Controls and back
            + Press("DPadDown", 20) + Press("A", 60) + Press("A", 30)                   // Display: units
            + Press("DPadDown", 20) + Press("A", 30) + Press("DPadDown", 20) + Press("A", 30)
            + Press("B", 60) + Press("B", 60)
            + Press("DPadDown", 10) + Press("DPadDown", 10) + Press("A", 120)           // About
            + Press("DPadDown", 60) + Press("B", 60)
            + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("DPadUp", 10)
            + Press("A", 120) + Press("A", 300)                                         // Challenge, level 1
            + Press("Start", 60) + Press("Start", 60)
            + "unplug\nwait 60\nplug\nwait 60\n"
            + string.Concat(Enumerable.Repeat(Press("A", 620), 8))                      // eight answers
            + "wait 12000\n";

        public FourMinuteRun()
        {
            // The wall-clock time of the whole run is kept so the trial test can compare it with
            // the length of the script.
            Stopwatch clock = Stopwatch.StartNew();
            Run.Play(Script);
            Took = clock.Elapsed;
        }

        public string Frame(string text, string after = null) { return Steps.Frame(Run.Output, text, after); }
    }

    public static class Steps
    {
        /// <summary>The first printed frame after the text `after` that holds `text`.</summary>
        public static string Frame(string output, string text, string after = null)
        {
            // With after given, the search starts where after is first printed. If after never
            // appears, IndexOf gives -1 and Substring throws, which fails the test that asked.
            output = after == null ? output : output.Substring(output.IndexOf(after));
            // Gives an empty string when no frame matches, so the Contains checks fail on the
            // frame text rather than on a null.
            return output.Split("--- frame ").FirstOrDefault(f => f.Contains(text)) ?? "";
        }
    }

    /// <summary>Jobs 14-19, 21, 23 and 25 from one run.</summary>
    public class MenusAndTrialTests : IClassFixture<FourMinuteRun>
    {
        readonly FourMinuteRun run;
        public MenusAndTrialTests(FourMinuteRun run) { this.run = run; }

        [Fact]
        public void SettingsHubListsItsThreeScreens()
        {
            string hub = run.Frame("Sensitivity  [255,0,0]");
            foreach (string entry in new[] { "Settings", "Controls", "Display" })
                Assert.Contains(entry, hub);
        }

        [Fact]
        public void SensitivityMovesWithTheDPadAndIsSavedOnLeaving()
        {
            Assert.Contains("Rotation speed of the globe", run.Frame("Sensitivity  [0,0,0]"));
            // 5 at the factory, two steps right, one left. (StartTests shows it saved on leaving.)
            Assert.Contains("<Sensitivity>6</Sensitivity>", File.ReadAllText(Path.Combine(run.Run.SaveFolder, "Settings.xml")));
        }

        [Fact]
        public void ControlsScreenShowsItsLabels()
        {
            string controls = run.Frame("Rotate");
            foreach (string label in new[] { "Controls", "Zoom", "Select" })
                Assert.Contains(label, controls);
        }

        [Fact]
        public void DisplaySwitchesAreSavedAndTheUnitsShowInTheHudAndSummary()
        {
            Assert.Contains("Miles", run.Frame("Units  [255,0,0]"));
            // The search starts after "Miles" first appears, so it finds the Units frame after the
            // switch, not before it.
            Assert.Contains("Km", run.Frame("Units  [255,0,0]", "Miles"));
            Assert.Contains("Show Borders  [255,0,0]", run.Frame("Off  [255,0,0]"));
            string saved = File.ReadAllText(Path.Combine(run.Run.SaveFolder, "Settings.xml"));
            Assert.Contains("<Units>Km</Units>", saved);
            Assert.Contains("<BordersActive>false</BordersActive>", saved);
            Assert.Contains("<BordersColorIndex>1</BordersColorIndex>", saved);
            // The Level 1 anchor skips the Display settings frames that also show Km, and lands on
            // the challenge HUD.
            Assert.Contains("1/8", run.Frame("Km", "Level 1"));
            Assert.Contains("Km", run.Frame("Accuracy ("));
        }

        [Fact]
        public void CreditsShowAndScrollWithTheDPad()
        {
            string credits = run.Frame("About / Globe Clicker");
            Assert.Contains("Testing & Feedback", credits);
            // From the first frame showing "Testing & Feedback", a later About frame no longer
            // holds it, which shows the credits scrolled.
            Assert.DoesNotContain("Testing & Feedback", run.Frame("About / Globe Clicker", "Testing & Feedback"));
        }

        [Fact]
        public void StartPausesThePlayAndResumesIt()
        {
            string pause = run.Frame("Pause", "Population");
            Assert.Contains("Challenge  [255,0,0]", pause);
            Assert.DoesNotContain("Population", pause);
            Assert.Contains("Population", run.Frame("1/8", "Pause"));
        }

        [Fact]
        public void UnpluggedPadShowsTheMessageAndPlayGoesOnWhenPluggedBack()
        {
            string message = "The controller is disconnected. | Please reconnect controller #1";
            string screen = run.Frame(message);
            // Substring from the first newline drops the frame header. What remains must be the
            // message alone, in black.
            Assert.Equal(message + "  [0,0,0]", screen.Substring(screen.IndexOf('\n')).Trim());
            Assert.Contains("Population", run.Frame("1/8", message));
        }

        [Fact]
        public void TrialOffersTheMarketplaceOnBuyAndOnceAfterFourMinutesThenQuits()
        {
            string output = run.Run.Output;
            string[] offers = output.Split("[guide] marketplace");
            // Three parts mean exactly two marketplace offers: one from the Buy entry and one at
            // the trial limit.
            Assert.Equal(3, offers.Length);
            // Buying bought nothing: the entry is still there.
            Assert.Contains("Buy the Full Game", run.Frame("Settings  [255,0,0]", "[guide] marketplace"));
            // The second offer comes after the summary; then only the quit-trial picture, and the
            // program ends on its timer, long before the script does.
            Assert.Contains("Accuracy (", offers[1]);
            // The last part is only a frame header: nothing else is printed after the second
            // offer.
            Assert.Matches(@"^\s*--- frame \d+\s*$", offers[2]);
            // The frames the script would take. At 60 frames a second, the run must end at least
            // 20 seconds sooner than that.
            int scriptFrames = run.Script.Split('\n').Sum(l => l.StartsWith("wait ") ? int.Parse(l.Substring(5)) : 1);
            Assert.True(run.Took.TotalSeconds < scriptFrames / 60.0 - 20, run.Took.ToString());
        }

        [Fact]
        public void PresenceFollowsMenusCreditsAndPlay()
        {
            string[] presence = run.Run.Output.Split('\n').Where(l => l.StartsWith("[presence]")).Distinct().ToArray();
            // Distinct keeps the first-seen order, so this also checks the sequence: menu, then
            // credits, then play.
            Assert.Equal(new[] { "[presence] AtMenu", "[presence] WatchingCredits", "[presence] Score" }, presence);
            string output = run.Run.Output;
            Assert.True(output.IndexOf("[presence] WatchingCredits") < output.LastIndexOf("[presence] AtMenu"));
        }
    }
}
