using System.Linq;
using Xunit;
using static geo.Tests.GameRun;
using static geo.Tests.Steps;

namespace geo.Tests
{
    /// <summary>Job 20, quit, in trial mode and in the full version.</summary>
    public class QuitTests
    {
        const string Question = "Do you really want to quit?";

        [Fact]
        public void BackAsksBCancelsAndInTrialAShowsTheQuitTrialScreenThatOffersTheMarketplace()
        {
            string output = new GameRun().Play(GameRun.ToMainMenu + Press("Back", 60) + Press("B", 60)
                + Press("Back", 60) + Press("A", 120) + Press("A", 120) + Press("A", 60)).Output;

            Assert.DoesNotContain(Question, Frame(output, "Challenge  [255,0,0]", Question));
            // A on the question: the quit-trial picture, a frame without text; A there: the
            // marketplace, and the program ends: the last A finds nothing to act on.
            string[] offer = output.Split("[guide] marketplace");
            Assert.Equal(2, offer.Length);
            Assert.Contains(Question, offer[0]);
            Assert.Matches(@"--- frame \d+\s*$", offer[0]);
            Assert.Equal("", offer[1].Trim());
        }

        [Fact]
        public void FullVersionHasNoBuyEntryAndQuitsAtOnce()
        {
            string output = new GameRun().Play(GameRun.ToMainMenu + Press("Back", 60) + Press("A", 60) + Press("DPadDown", 60), fullVersion: true).Output;

            Assert.Contains("Quit", output);
            Assert.DoesNotContain("Buy the Full Game", output);
            // Nothing after the question: no menu again, and no quit-trial picture (a frame without text).
            string after = output.Substring(output.IndexOf(Question));
            Assert.DoesNotContain("Challenge", after);
            Assert.Contains("[0,0,0]", after.Split("--- frame ").Last());
        }
    }
}
