/*
 * Loads every shipped string table and place list the way the game does, then checks that each key
 * of the English program strings resolves to a non-empty text in every language, and that every
 * list is long enough and named. It also checks that a few known entries carry the expected
 * values. Places and names are looked up by the hash of their English name, so the checks compare
 * against values such as "Paris".GetHashCode().
 */
using System;
using System.IO;
using System.Linq;
using geo.Location;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace geo.Tests
{
    /// <summary>The shipped strings and place lists, loaded as GeoGame.InitializePost loads them.</summary>
    public class DataTests
    {
        [Fact]
        public void EveryLanguageAndListLoadsAndEveryNameResolves()
        {
            Localization locales = new Localization();
            locales.LoadContent("/" + GeoGame.loadingContentRootDirName + "/Data/strings/");
            LocationData data = new LocationData(null, "/" + GeoGame.loadingContentRootDirName + "/Data/location/");
            data.LoadContent(locales);

            // The key of each CSV line is the text between its first pair of double quotes, which
            // Split('"')[1] picks out. A line without a quote would make this throw.
            string[] keys = File.ReadAllLines(Path.Combine(StorageContainer.TitleLocation, "Content/Data/strings/programStrings-EN.csv"))
                .Select(line => line.Split('"')[1]).ToArray();
            Assert.Contains("PRESS_ANY_KEY", keys);
            Assert.Contains("OCEANIA_LIST_NAME", keys);
            foreach (Localization.LangID lang in Enum.GetValues(typeof(Localization.LangID)))
            {
                locales.setLang(lang);
                foreach (string key in keys)
                    Assert.False(string.IsNullOrEmpty(locales.get(key, lang)), key + " " + lang);
                foreach (LocationData.ListID list in Enum.GetValues(typeof(LocationData.ListID)))
                {
                    // More than eight places, so the eight different questions of a session always
                    // fit in any list.
                    Assert.True(data.debugGetListWithID(list).Count > 8, list.ToString());
                    Assert.NotEmpty(locales.get(data.ListName_strID(list)));
                    foreach (LocationData.Location place in data.debugGetListWithID(list))
                    {
                        // The result is dropped. The call only has to run without throwing for
                        // every place in every language.
                        place.ToString(locales);
                        if (list == LocationData.ListID.UNESCO)
                            Assert.NotEmpty(locales.getWorldHeritage(place.unescoRank));
                    }
                }
            }

            locales.setLang(Localization.LangID.French);
            Assert.Equal("Londres", locales.getLocationName("London".GetHashCode()));
            LocationData.Location paris = data.debugGetListWithID(LocationData.ListID.CAPITALS)
                .Single(place => place.name == "Paris".GetHashCode());
            // Paris lies at 48°51' N, 2°21' E, so these fields hold the whole degrees without the
            // minutes.
            Assert.Equal(48, paris.latitudeDeg);
            Assert.Equal(2, paris.longitudeDeg);
            Assert.Contains(data.debugGetListWithID(LocationData.ListID.EUROPA), place => place == paris);
            Assert.Contains(data.debugGetListWithID(LocationData.ListID.USA), place => place.name == "Chicago".GetHashCode());
        }
    }
}
