/*
 * Plays two whole scripted sessions, a challenge and a custom game, and checks the text frames
 * they print, in order. Each run is a class fixture whose Output is filled once through
 * Play.Plain, which strips the black colour tag so patterns can match bare lines. Other colour
 * tags stay, and tests look for entries printed with [255,0,0]. Play.Seen finds a text at or after
 * an earlier match, so a passing test also proves the order of the screens. Numbers print with a
 * space between thousands, which Play.Number removes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace geo.Tests
{
    /// <summary>Pad-script pieces and readers of the printed frames shared by the play tests.</summary>
    public static class Play
    {
        /// <summary>Turns the globe, drops the pin (A), skips the drop and hastens the fly-over (A),
        /// skips the stare at the answer (A) and lets the zoom-out end: one question answered.</summary>
        public static readonly string Answer = Repeat("LeftThumbstick=0.6,0.3\n", 10) + "A\n\nwait 5\nA\n\nwait 60\nA\n\nwait 80\n";

        public static string Repeat(string s, int n) { return string.Concat(Enumerable.Repeat(s, n)); }

        /// <summary>The output without the black colour of the overlay texts; other colours stay.</summary>
        public static string Plain(GameRun run) { return run.Output.Replace("  [0,0,0]", ""); }

        /// <summary>Where text is first printed at or after from; fails when it never is.</summary>
        public static int Seen(string output, string text, int from = 0)
        {
            int i = output.IndexOf(text, from, StringComparison.Ordinal);
            // The message holds everything printed after from, so the screen that did appear can
            // be read off.
            Assert.True(i >= 0, "never printed after " + from + ": " + text + "\n" + output.Substring(from));
            return i;
        }

        /// <summary>
        /// "6 500" parses to 6500. Any character other than digits and spaces makes int.Parse
        /// throw.
        /// </summary>
        public static int Number(string s) { return int.Parse(s.Replace(" ", "")); }
    }

    /// <summary>Challenge: B on the level box, then A twice, eight questions aimed with the DPad,
    /// triggers and thumbstick, the summary, then A.</summary>
    public class ChallengeRun
    {
        /// <summary>
        /// The DPad and trigger presses come between the level box and the first question and aim
        /// the view. The eight Answer blocks follow, and the last A leaves the summary.
        /// </summary>
        public readonly string Output = Play.Plain(new GameRun().Play(GameRun.ToMainMenu
            + "A\n\nwait 120\nB\n\nwait 120\nA\n\nwait 120\nA\n\nwait 90\n"
            + Play.Repeat("DPadRight\n", 10) + Play.Repeat("RightTrigger=1\n", 10) + Play.Repeat("LeftTrigger=1\n", 5)
            + Play.Repeat(Play.Answer, 8) + "wait 150\nA\n\nwait 150\n"));
    }

    /// <summary>Jobs 5-8: challenge level start, questions, answers, end of session.</summary>
    public class ChallengeTests : IClassFixture<ChallengeRun>
    {
        readonly string output;
        public ChallengeTests(ChallengeRun run) { output = run.Output; }

        [Fact]
        public void LevelStartBoxShowsLevelOne_BCancels_AStarts()
        {
            // The level box, then the menu after B, then the box again, then the first question.
            // Each search starts at the previous match.
            int box = Play.Seen(output, "\nLevel 1\nLocations | Time of Day | Borders\nCapitals | Day | Allowed\nPoints needed for the next level\n6 500\n");
            int menu = Play.Seen(output, "\nChallenge  [255,0,0]\n", box);
            int again = Play.Seen(output, "\nLevel 1\n", menu);
            Assert.True(Play.Seen(output, "\n1/8\n") > again);
        }

        [Fact]
        public void EachQuestionShowsAnotherPlaceWithCountryContinentPopulationAndTheHud()
        {
            // The first question's HUD: list name, counter 1/8, score 0 and the level target, then
            // the place name and its three facts.
            Assert.Matches(new Regex("\nCapitals\nLocation \n1/8\nScore\n0\nNeeded\n6 500\n.+\nCountry\n : \n.+\nContinent\n : \n.+\nPopulation\n : \n.+\n"), output);
            string[] places = Enumerable.Range(1, 8)
                .Select(n => Regex.Match(output, "\nLocation \n" + n + "/8\n(?:.*\n)*?(.+)\nCountry\n").Groups[1].Value).ToArray();
            Assert.DoesNotContain("", places);
            // Eight different names means no place was asked twice in the session.
            Assert.Equal(8, places.Distinct().Count());
        }

        [Fact]
        public void AnswerShowsTheDistanceInMilesAndThePointsTheScoreThenAdds()
        {
            int second = Play.Seen(output, "\n2/8\n");
            int lastOfFirst = output.LastIndexOf("\n1/8\n", second, StringComparison.Ordinal);
            // Group 1 is the distance with its optional colour. Groups 2 and 3 are the two "pts"
            // lines, whose sum must match the score shown at question 2.
            Match answer = new Regex(@"\n\d[\d ]*(  \[\d+,\d+,\d+\])?\nMiles\n(?:.*\n)*?(\d[\d ]*) pts\n(\d[\d ]*) pts(  \[.*)?\n").Match(output, lastOfFirst);
            Assert.True(answer.Success && answer.Index < second, output.Substring(lastOfFirst, second - lastOfFirst));
            int points = Play.Number(answer.Groups[2].Value) + Play.Number(answer.Groups[3].Value);
            Assert.Contains("[sound] audio/click", output.Substring(Play.Seen(output, "\n1/8\n"), second));
            Match hud = new Regex(@"\nScore\n(\d[\d ]*)\nNeeded\n(\d[\d ]*)\n").Match(output, second);
            Assert.Equal(points, Play.Number(hud.Groups[1].Value));
            // Needed falls from 6500 by the points earned: 800 points leave 5700.
            Assert.Equal(6500 - points, Play.Number(hud.Groups[2].Value));
        }

        [Fact]
        public void SummaryShowsBestWorstAverageAndTotals_ThenGameOverOrTheNextLevel()
        {
            int summary = Play.Seen(output, "Results: Level 1\n");
            // Groups 1 to 3 are the best, worst and average distance, 4 the accuracy points out of
            // 12 000, 5 the speed points out of 2 400, and 6 the total. 12 000 is 8 × 1500 and 2
            // 400 is 8 × 300, the per-question maxima.
            Match m = new Regex(@"\n  Best\n  Worst\n  Average\n  Points\n  Best\n  Worst\n  Average\n  Points\nLevel 1\nTotal\n"
                + @"(\d[\d ]*)  \[.*\n(\d[\d ]*)  \[.*\n(\d[\d ]*)  \[.*\n(\d[\d ]*) / 12 000\nSpeed \(seconds\)\n(?:.*\n){3}(\d[\d ]*) / 2 400\n(\d[\d ]*)\n").Match(output, summary);
            Assert.True(m.Success, output.Substring(summary));
            int[] v = Enumerable.Range(1, 6).Select(i => Play.Number(m.Groups[i].Value)).ToArray();
            Assert.True(v[0] <= v[2] && v[2] <= v[1], "best <= average <= worst");
            Assert.Equal(v[3] + v[4], v[5]);
            // Below 6500 the level is lost: Game Over, then back to the menu. Otherwise level 2
            // starts, on Big Cities at night with a target of 6900.
            if (v[5] < 6500)
            {
                Assert.Contains("Game Over  [255,0,0]\nYou needed  [255,0,0]\n6 500   [255,0,0]\n", output.Substring(summary));
                Play.Seen(output, "\nChallenge  [255,0,0]\n", summary);
            }
            else
                Play.Seen(output, "\nLevel 2\nLocations | Time of Day | Borders\nBig Cities | Night | Allowed\nPoints needed for the next level\n6 900\n", summary);
        }
    }

    /// <summary>Custom game on the last list (all ten scrolled through), B then A on the skin,
    /// Night, eight questions, X on the summary, then Start: CONFIRM_NEW_GAME, B, then Challenge, A.</summary>
    public class CustomRun
    {
        public readonly string Output = Play.Plain(new GameRun().Play(GameRun.ToMainMenu
            + "DPadDown\n\nwait 30\nA\n\nwait 60\n" + Play.Repeat("DPadDown\n\nwait 10\n", 9)
            + "A\n\nwait 60\nB\n\nwait 60\nA\n\nwait 60\nDPadDown\n\nwait 10\nA\n\nwait 200\n"
            + Play.Repeat(Play.Answer, 8) + "wait 150\nX\n\nwait 150\n"
            + "Start\n\nwait 60\nA\n\nwait 60\nB\n\nwait 60\nDPadUp\n\nwait 30\nA\n\nwait 60\nA\n\nwait 60\n"));
    }

    /// <summary>Jobs 9-11: custom game, retry, confirm a new game.</summary>
    public class CustomGameTests : IClassFixture<CustomRun>
    {
        readonly string output;
        public CustomGameTests(CustomRun run) { output = run.Output; }

        [Fact]
        public void CustomGameListsTheTenListsThenDayOrNightAndPlaysOnTheChosenList()
        {
            int list = Play.Seen(output, "\nChoose a List\n");
            int skin = Play.Seen(output, "\nChoose the Photos\n", list);
            foreach (string name in new[] { "Capitals", "Big Cities", "World Heritage", "USA", "Europe", "North America", "South America", "Asia", "Africa" })
                Assert.Contains("\n" + name + "\n", output.Substring(list, skin - list));
            Play.Seen(output, "\nOceania  [255,0,0]\n", list);
            int back = Play.Seen(output, "\nChoose a List\n", skin);
            int night = Play.Seen(output, "\nNight  [255,0,0]\n", Play.Seen(output, "\nChoose the Photos\n", back));
            // Both counters must come after the Night choice, so all eight questions are played on
            // Oceania.
            Play.Seen(output, "\nOceania\nLocation \n8/8\n", Play.Seen(output, "\nOceania\nLocation \n1/8\n", night));
            Play.Seen(output, "Results: Oceania\n", night);
        }

        [Fact]
        public void XOnTheSummaryStartsEightNewQuestionsOnTheSameList()
        {
            int summary = Play.Seen(output, "Results: Oceania\n");
            // Looks at most 3000 characters past the summary heading, or to the end of the output
            // if that is shorter.
            Assert.Contains("\nRetry\n", output.Substring(summary, Math.Min(3000, output.Length - summary)));
            Play.Seen(output, "\nOceania\nLocation \n1/8\nScore\n0\n", summary);
        }

        [Fact]
        public void StartDuringASessionThenANewGameAsksToConfirm_BGoesBack_AStartsAgain()
        {
            int retry = Play.Seen(output, "\n1/8\n", Play.Seen(output, "Results: Oceania\n"));
            const string confirm = "\nStart a new game? The current game will be lost.\n";
            int first = Play.Seen(output, confirm, Play.Seen(output, "\nPause\n", retry));
            int paused = Play.Seen(output, "\nPause\nChallenge\nCustom Game  [255,0,0]\n", first);
            // B on the confirmation returned to the pause menu without opening the list choice.
            Assert.DoesNotContain("Choose a List", output.Substring(first, paused - first));
            int second = Play.Seen(output, confirm, Play.Seen(output, "\nChallenge  [255,0,0]\n", paused));
            // The second confirmation, taken with A, starts the challenge at level 1.
            Play.Seen(output, "\nLevel 1\nLocations | Time of Day | Borders\n", second);
        }
    }
}
