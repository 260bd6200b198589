/*
 * Exercises the game's Settings object on its own, with no running game: the speed ratio steps
 * with its limits, the unit and border switches, and saving to and loading from a temporary HOME
 * through Utils.LoadSave. Both tests call Initialize before any other member. The second test
 * shows that a load with no device or no file gives factory values, and so does a file that can't
 * be parsed.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Settings = geo.GeoGame.UserData.Settings;

namespace geo.Tests
{
    /// <summary>The settings behind jobs 15 and 17, on the game's own Settings class.</summary>
    public class SettingsRulesTests
    {
        [Fact]
        public void SwitchesKeepTheirRangesAndMarkTheSettingsForSaving()
        {
            Settings s = new Settings();
            // Null storage is enough here, because the switches alone never touch the disk.
            s.Initialize(null, null, Localization.LangID.English);
            Assert.Equal(1.0f, s.speedRatio(), 3);
            // The ratio is speedRatioInt times 0.2: the factory 5 gives 1.0, and four steps down
            // reach 1, which is 0.2.
            for (int i = 5; i > 1; i--)
                Assert.True(s.speedRatioModify(false));
            // The flag is cleared first, so the next two lines show that a refused step leaves it
            // false.
            s.RequireSaving = false;
            Assert.False(s.speedRatioModify(false));
            Assert.False(s.RequireSaving);
            Assert.Equal(0.2f, s.speedRatio(), 3);
            // Eight steps up from 1 reach 9, which is 1.8; the ninth step is refused.
            for (int i = 1; i < 9; i++)
                Assert.True(s.speedRatioModify(true));
            Assert.False(s.speedRatioModify(true));
            Assert.Equal(1.8f, s.speedRatio(), 3);

            s.RequireSaving = false;
            // Units start as Miles; one switch gives Km and marks the settings for saving.
            s.switchUnits();
            Assert.Equal(Settings.Units.Km, s.units);
            Assert.True(s.RequireSaving);
            s.switchUnits();
            Assert.Equal(Settings.Units.Miles, s.units);
            s.switchBordersActive();
            Assert.False(s.optionBordersActive);
            // Nine colours, wrapping both ways.
            s.switchBordersColor(false);
            // One step back from the factory colour wraps to WhiteSmoke, and nine steps forward
            // come back to it.
            Assert.Equal(Color.WhiteSmoke, s.currentBordersColor());
            for (int i = 0; i < 9; i++)
                s.switchBordersColor(true);
            Assert.Equal(Color.WhiteSmoke, s.currentBordersColor());
        }

        [Fact]
        public void SavedSettingsLoadBackAndAnUnreadableFileGivesTheFactorySettings()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("geo-home").FullName);
            Utils.LoadSave storage = new Utils.LoadSave(GeoGame.GameName);
            Settings s = new Settings();
            s.Initialize(storage, null, Localization.LangID.English);
            s.switchUnits();
            s.LoadFromDisk();   // no device chosen yet
            Assert.Equal(Settings.Units.Miles, s.units);

            // With a device chosen, each setting moves one step: speed 5 to 6, Miles to Km,
            // borders off, and the factory colour to Blue.
            storage.ChooseDevice(PlayerIndex.One);
            s.speedRatioModify(true);
            s.switchUnits();
            s.switchBordersActive();
            s.switchBordersColor(true);
            s.SaveToDrive();
            Assert.False(s.RequireSaving);
            // A second object on the same storage reads only what the file holds.
            Settings loaded = new Settings();
            loaded.Initialize(storage, null, Localization.LangID.English);
            loaded.LoadFromDisk();
            Assert.Equal(6, loaded.speedRatioInt);
            Assert.Equal(Settings.Units.Km, loaded.units);
            Assert.False(loaded.optionBordersActive);
            Assert.Equal(Color.Blue, loaded.currentBordersColor());

            string file = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "SavedGames", GeoGame.GameName, "Settings.xml");
            // The file is cut off after one tag, so it can't be parsed; the load then gives
            // factory values rather than throwing.
            File.WriteAllText(file, "<SaveData><Sensitivity>");
            loaded.LoadFromDisk();
            Assert.Equal(5, loaded.speedRatioInt);
            Assert.Equal(Settings.Units.Miles, loaded.units);
            Assert.True(loaded.optionBordersActive);
            Assert.Equal(Settings.DefaultColor, loaded.currentBordersColor());
            File.Delete(file);
            // With the file deleted, the first object's saved Km is replaced by factory Miles.
            s.LoadFromDisk();
            Assert.Equal(Settings.Units.Miles, s.units);
        }
    }
}
