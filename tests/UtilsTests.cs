/*
 * Pins down the geo.Utils helpers that the screens rely on. These are ratio steps, angle wrapping,
 * text wrapping by pixel width and scrolling by height through a StringDrawer, number and distance
 * formatting, and culture-independent float parsing. They also include LoadSave file storage,
 * which needs a chosen device, and a ManagedThread that runs tasks in order. Wrapping expectations
 * depend on the font metrics noted in Drawer.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace geo.Tests
{
    /// <summary>The rules of geo.Utils that the jobs rest on.</summary>
    public class UtilsTests
    {
        /// <summary>
        /// Builds a StringDrawer on the test font, loaded by a ContentManager with no service
        /// provider.
        /// </summary>
        static Utils.StringDrawer Drawer()
        {
            // 16 pixels a character, 32 a line.
            Utils.StringDrawer drawer = new Utils.StringDrawer();
            drawer.Reset(new ContentManager(null).Load<SpriteFont>("font"), null);
            return drawer;
        }

        [Fact]
        public void RatiosStepToExactlyOneAndZeroAndStay()
        {
            // With steps of 1/30, each value is checked before every step, so neither one reaches
            // its end early. After exactly 30 steps, up is exactly 1 and down is exactly 0.
            float up = 0, down = 1;
            for (int i = 0; i < 30; i++)
            {
                Assert.True(up < 1.0f && down > 0);
                up = Utils.incrementRatio(up, 30);
                down = Utils.decrementRatio(down, 30);
            }
            Assert.Equal(1.0f, up);
            Assert.Equal(0.0f, down);
            // One more step past 1 is clamped back to 1.
            Assert.Equal(1.0f, Utils.clampRatio(Utils.incrementRatio(up, 30)));
            // 3π/2 minus a full turn gives −π/2.
            Assert.Equal(-MathHelper.PiOver2, Utils.WrapAngleRad(3 * MathHelper.PiOver2), 4);
        }

        [Fact]
        public void TextWrapsToAWidthAndScrollsInAHeight()
        {
            Utils.StringDrawer drawer = Drawer();
            // 80 pixels hold 5 characters: words go to the next line, a long word is cut.
            Assert.Equal("ab cd\nef\nabcde\nfg", "ab cd ef abcdefg".WrapStringWidth(drawer, 80));
            // Text already within the width comes back unchanged.
            Assert.Equal("fits", "fits".WrapStringWidth(drawer, 80));

            string text = "1\n2\n3\n4\n5";
            // 100 pixels hold 3 lines of 32.
            Assert.Equal("2\n3\n4", Utils.WrapStringHeight(text, drawer, 100, 1));
            Assert.True(Utils.WrapStringHeight_IsItNecessary(text, drawer, 100, 1));
            Assert.False(Utils.WrapStringHeight_IsItNecessary(text, drawer, 100, 2));
        }

        [Fact]
        public void NumbersAreFormattedAsTheScreensShowThem()
        {
            // Digits are grouped in threes from the right with spaces; the minus sign stays in
            // front, and values under 1000 have no space.
            Assert.Equal("1 234 567", Utils.formatIntegerWithSpaces(1234567));
            Assert.Equal("-1 234", Utils.formatIntegerWithSpaces(-1234));
            Assert.Equal("999", Utils.formatIntegerWithSpaces(999));
            // Distances are given in miles: 100 is shown as 160 in Km and stays 100 in Miles.
            Assert.Equal("160", Utils.formatDistance(GeoGame.UserData.Settings.Units.Km, 100));
            Assert.Equal("100", Utils.formatDistance(GeoGame.UserData.Settings.Units.Miles, 100));
            Assert.Equal(new[] { "123", "C" }, Utils.splitString("123 C", ' ', 2));
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // fr-FR uses a comma as its decimal separator, so this checks that "-48.5" still
            // parses; the culture is restored before the assertion.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            float parsed = Utils.ParseFloat("-48.5");
            System.Globalization.CultureInfo.CurrentCulture = culture;
            Assert.Equal(-48.5f, parsed);
        }

        [Fact]
        public void HighScoresSaveAndLoadBackThroughLoadSaveOnceADeviceIsChosen()
        {
            GameRun home = new GameRun();
            System.Environment.SetEnvironmentVariable("HOME", home.Home);
            Utils.LoadSave loadSave = new Utils.LoadSave(GeoGame.GameName);
            GeoGame.UserData.HighScores.SaveData scores = new GeoGame.UserData.HighScores.SaveData();
            scores.lists = new GeoGame.UserData.HighScores.SaveDataOneList[2];
            // A save before ChooseDevice throws DeviceNotAvailableException.
            Assert.Throws<Utils.LoadSave.DeviceNotAvailableException>(() => loadSave.Save(scores, "HighScores.xml"));

            loadSave.ChooseDevice(PlayerIndex.One);
            Assert.Equal(Utils.LoadSave.State.DeviceChosen, loadSave.state);
            loadSave.Save(scores, "HighScores.xml");
            Assert.True(File.Exists(Path.Combine(home.SaveFolder, "HighScores.xml")));
            // Loading back keeps the array length of 2; a missing file throws
            // FileNotFoundException rather than giving defaults.
            Assert.Equal(2, loadSave.Load<GeoGame.UserData.HighScores.SaveData>("HighScores.xml").lists.Length);
            Assert.Throws<FileNotFoundException>(() => loadSave.Load<GeoGame.UserData.HighScores.SaveData>("none.xml"));
        }

        [Fact]
        public void AManagedThreadRunsItsTasksInOrderAndCanBeKilledFromItsCallback()
        {
            Utils.Threading.ManagedThread thread = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.Normal);
            System.Collections.Concurrent.BlockingCollection<int> finished = new System.Collections.Concurrent.BlockingCollection<int>();
            // Task 1 sleeps 50 ms yet is still taken first, so tasks finish in the order they were
            // added; each callback gets its task's id.
            thread.AddTask(new Utils.Threading.ThreadTask(() => System.Threading.Thread.Sleep(50), id => finished.Add(id), 1));
            // The second callback kills the thread from inside itself. The 5-second TryTake limits
            // make the test fail instead of hanging if a callback never runs.
            thread.AddTask(new Utils.Threading.ThreadTask(() => { }, id => { finished.Add(id); thread.Kill(); }, 2));
            Assert.True(finished.TryTake(out int first, 5000));
            Assert.True(finished.TryTake(out int second, 5000));
            Assert.Equal(new[] { 1, 2 }, new[] { first, second });
        }
    }
}
