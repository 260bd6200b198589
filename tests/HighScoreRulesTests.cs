/*
 * Checks the high-score tables on the game's own classes. In the first test, one HSList is filled
 * past its five places to check ranking, ties and eviction, then another list's fixed-size saved
 * array is loaded into it. In the second test, a HighScores built over loaded location data sends
 * each score to its list's table or to the shared challenge table. It ranks nothing while Guide
 * simulates trial mode. That test changes the static Guide.SimulateTrialMode, and its finally
 * block always sets it back to true so that later tests run in trial mode again.
 */
using System.Linq;
using geo.Location;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using HighScores = geo.GeoGame.UserData.HighScores;

namespace geo.Tests
{
    /// <summary>The ranking rules the high-score jobs rest on, on the game's own classes.</summary>
    public class HighScoreRulesTests
    {
        /// <summary>
        /// Player names in table order, so a whole table can be compared in one assertion.
        /// </summary>
        static string[] Names(HighScores.HSList list)
        {
            return list.scores.Select(s => s.playerName).ToArray();
        }

        [Fact]
        public void AListRanksAfterEqualScoresKeepsFivePlacesAndSavesEmptySlotsAsMinusOne()
        {
            HighScores.HSList list = new HighScores.HSList(HighScores.HSList.ID.Capitals, "CAPITALS_LIST_NAME");
            // An empty table ranks any score first, even zero.
            Assert.Equal(1, list.getRank(0));
            list.addNew(500, 10, 1000, "b");
            list.addNew(900, 10, 1000, "a");
            // A score equal to one already held ranks below it: 900 ranks 2, behind "a" with 900,
            // not 1.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { list.getRank(901), list.getRank(900), list.getRank(500) });
            list.addNew(500, 10, 1000, "c");
            list.addNew(100, 10, 1000, "e");
            list.addNew(300, 10, 1000, "d");
            // "c" scored 500 like "b" but came later, so it sits after "b". Equal scores keep the
            // order they arrived in.
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, Names(list));
            // Full: a score under the fifth ranks 6, outside the table; a better one pushes the fifth out.
            Assert.Equal(HighScores.HSList.nbScore + 1, list.getRank(100));
            list.addNew(700, 10, 1000, "x");
            Assert.Equal(new[] { "a", "x", "b", "c", "d" }, Names(list));

            HighScores.HSList two = new HighScores.HSList(HighScores.HSList.ID.Asia, "ASIA_LIST_NAME");
            two.addNew(42, 12.5, 3000, "z");
            HighScores.HSList.Score[] saved = two.scoresAsFullArray();
            // The saved array always has nbScore entries, and the unused slots carry score -1.
            Assert.Equal(new[] { 42, -1, -1, -1, -1 }, saved.Select(s => s.score).ToArray());
            // Loading replaces the five entries already in list. Only "z" is left, with its
            // average accuracy kept.
            list.Load(saved);
            Assert.Equal(new[] { "z" }, Names(list));
            Assert.Equal(12.5, list.scores[0].averageAccuracyMiles);
        }

        [Fact]
        public void EachListHasItsTableBesideTheChallengeTableAndTheTrialRanksNone()
        {
            LocationData locations = new LocationData(null, "/" + GeoGame.loadingContentRootDirName + "/Data/location/");
            locations.LoadContent(null);
            HighScores scores = new HighScores(locations, null, new Utils.LoadSave(GeoGame.GameName), null);
            try
            {
                Guide.SimulateTrialMode = false;
                scores.addNew(false, LocationData.ListID.EUROPA, 3000, 100, 2000, "europe");
                scores.addNew(true, LocationData.ListID.EUROPA, 9000, 100, 2000, "challenge");
                Assert.Equal("europe", scores.Get(HighScores.HSList.ID.Europe).Single().playerName);
                Assert.Equal("challenge", scores.Get(HighScores.HSList.ID.Challenge).Single().playerName);
                Assert.Equal(1, scores.getRank(false, LocationData.ListID.EUROPA, 5000));
                // The challenge table takes no list ID, so -1 is passed. 5000 ranks second, behind
                // the 9000 challenge score.
                Assert.Equal(2, scores.getRank(true, (LocationData.ListID)(-1), 5000));
                Assert.Equal(1, scores.getRank(false, LocationData.ListID.USA, 1));
                Assert.Equal(HighScores.HSList.ID.WorldHeritage, HighScores.findHSList(false, LocationData.ListID.UNESCO));
                Assert.Equal(11, HighScores.nbLists);

                Guide.SimulateTrialMode = true;
                // In trial mode every rank is nbScore + 1, outside the table, even for a score
                // that would lead an empty list.
                Assert.Equal(HighScores.HSList.nbScore + 1, scores.getRank(false, LocationData.ListID.USA, 1));
                Assert.Equal(HighScores.HSList.nbScore + 1, scores.getRank(true, (LocationData.ListID)(-1), 100000));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
