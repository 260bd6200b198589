/*
 * Loads localized strings from CSV files into one dictionary per supported language, keyed by the
 * hash code of each key text, and returns them for the current language. The constructor sets the
 * default and current language and allocates the per-language array. LoadContent must then fill
 * the dictionaries before any get call, because a language whose dictionary was never created
 * makes get throw. setLang switches which dictionary get and getMessageCredits read. The credits
 * text is not read from the files but assembled in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace geo
{

    public class Localization
    {
        /// <summary>
        /// A language's position in this array is its index in dicos and the value stored in
        /// currentLang. Its name is also the folder read for that language under the content
        /// directory.
        /// </summary>
        static string[] supportedLanguages = { "English" };

        int currentLang;
        /// <summary>
        /// Static, but reassigned by every constructor call; it is only used to seed currentLang.
        /// </summary>
        static int defaultLang;
        static int nbLang = supportedLanguages.Length;
        
        /// <summary>
        /// Holds one dictionary per entry of supportedLanguages, each created empty by LoadContent.
        /// Keys are string.GetHashCode of the CSV key, so callers of get(int) must pass that same
        /// hash.
        /// </summary>
        Dictionary<int, string>[] dicos; // [lang][key] -> data

        // this is the list of files we want to load, in the contents directory
        static string[] fileList = { "locationStrings", "programStrings" };
        static char separator = '"';
        /// <summary>
        /// A valid line splits on the double quote into exactly five pieces: "KEY","Some text"
        /// gives empty, KEY, comma, Some text, empty, so index 1 holds the key and index 3 the
        /// text. A text that contains a quote yields more pieces and is rejected.
        /// </summary>
        static int nbItems = 5;
        static int IndexKEY = 1;
        static int IndexDATA = 3;

        /// <summary>
        /// Uses an exact, case-sensitive match. An unknown name throws rather than falling back to
        /// the default language.
        /// </summary>
        static int getIndexOfLang(String lang)
        {
            for (int i = 0; i < supportedLanguages.Length; i++)
            {
                if (supportedLanguages[i] == lang)
                    return i;
            }
            throw new Exception("getIndexOfLang(" + lang + ") ERROR");
        }

        /// <summary>
        /// If the name is unsupported, the lookup throws before the assignment, so currentLang
        /// keeps its previous value.
        /// </summary>
        public void setLang(string lang)
        {
            currentLang = getIndexOfLang(lang);
        }

        System.Text.Encoding myCsvFilesEncoding = System.Text.Encoding.ASCII;

        /// <summary>
        /// Must run before LoadContent, which indexes into the dicos array allocated here.
        /// </summary>
        public Localization()
        {
            defaultLang = getIndexOfLang("English");
            currentLang = defaultLang;
            dicos = new Dictionary<int, string>[nbLang];
        }

        /// <summary>
        /// dirName is joined directly between StorageContainer.TitleLocation and the language name,
        /// so it must carry its own separators; each file is read as title location, dirName,
        /// language, backslash, file name, ".csv". Both files of a language feed a single
        /// dictionary, so a key must be unique across locationStrings and programStrings.
        /// </summary>
        public void LoadContent(string dirName)
        {
            // Fill the dico : read the CSV, build hashes, store
            for (int langIndex = 0; langIndex < nbLang; langIndex++)
            {
                string lang = supportedLanguages[langIndex];
                // Recreated on each call, so calling LoadContent again discards the strings loaded
                // before.
                dicos[langIndex] = new Dictionary<int, string>();

                try
                {
                    foreach (string fil in fileList)
                    {
                        using (StreamReader reader = new StreamReader(StorageContainer.TitleLocation + dirName + lang + "\\" + fil + ".csv"))
                        {
                            string line;
                            string[] items;
                            while ((line = reader.ReadLine()) != null)
                            {
                                items = line.Split(separator);
                                // Any line that does not split into exactly five pieces stops the
                                // whole load, including a blank line, which splits into a single
                                // piece.
                                if (items.Length == nbItems)
                                {
                                    string key = items[IndexKEY].Trim(separator);
                                    int keyH = key.GetHashCode();
                                    // A key seen again with the same text is ignored. Another
                                    // text under the same hash (the same key or a collision)
                                    // throws.
                                    if (dicos[langIndex].ContainsKey(keyH) == false)
                                        dicos[langIndex].Add(keyH, items[IndexDATA].Trim(separator));
                                    else
                                    {
                                        if (dicos[langIndex][keyH] != items[IndexDATA].Trim(separator))
                                            throw new Exception("error building dico : hashCode " + keyH + " matches 2 strings : "
                                                                + dicos[langIndex][keyH] + " and " + items[IndexDATA].Trim(separator));
                                    }
                                }
                                else
                                    throw new Exception("Localization.LoadContent(" + lang + "): error Incorrect Line with " + items.Length + " items : " + line);
                            }//while not eof
                        }//reader
                    }//for each file
                }// try
                catch (Exception e)
                {
                    // Any read or parse failure is reported here, including a missing file or one
                    // of the errors thrown above; only the inner message is kept, and the original
                    // exception type and stack trace are lost.
                    throw new Exception("Localization Strings LOAD error : " + e.Message);
                }
            }
        }


        /// <summary>
        /// Looks up a key that is already hashed in the current language's dictionary. A missing
        /// key, or a language that was never loaded, throws, and the error is rethrown with a
        /// prefix added to its message.
        /// </summary>
        public string get(int strID)
        {
            try
            {
                return dicos[currentLang][strID];
            }
            catch (Exception e)
            {
                throw new Exception("Localization Strings GET error : " + e.Message);
            }
        }
        /// <summary>
        /// Hashes the key text the same way LoadContent did, then appends the key text to any error
        /// message so the missing string can be identified.
        /// </summary>
        public string get(string strID)
        {
            try
            {
                return get(strID.GetHashCode());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " " + strID);
            }
        }


        /// <summary>
        /// Builds the credits text for the two known message IDs, joining lines with Utils.newLine.
        /// Only English is handled; any other language, or any other ID, throws.
        /// </summary>
        public string getMessageCredits(string messageID)
        {
            string result;
            if (messageID == "MESSAGE_CREDITS_PART1")
            {
                if (supportedLanguages[currentLang] == "English")
                {
                    result =    "Design and Execution" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                Utils.newLine +
                                Utils.newLine +
                                Utils.newLine +
                                Utils.newLine +

                                "author@mail.example" + Utils.newLine +
                                "---------------";
                }
                else
                    throw new Exception("messageID " + messageID + " not supported for lang " + supportedLanguages[currentLang]);
            }
            else if (messageID == "MESSAGE_CREDITS_PART2")
            {
                if (supportedLanguages[currentLang] == "English")
                {
                    result =    "Testing & Feedback" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                "Melradex would like to thank all the testers who contributed so much to this game :" + Utils.newLine +
                                "  Alex, Bart, Chris, Dana, Eli, Fran, Gil, Hana, Ivo, Jon, Kim, Lou, Moe, Ned, Oli, Pat" + Utils.newLine +
                                Utils.newLine +
                                "Logo" + Utils.newLine +
                                "---------------" + Utils.newLine + 
                                "Many thanks to Pixelwright for creating the Melradex logo" + Utils.newLine +
                                Utils.newLine +
                                "Images of Planet Earth" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                "All images of the Planet Earth are property of NASA. The images were found at the Visible Earth website" + Utils.newLine +
                                "       http://visibleearth.nasa.gov/" + Utils.newLine +
                                Utils.newLine +
                                "Borders of Nations" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                "The borders of the nations were computed with the map from Wikipedia user MapMaker" + Utils.newLine +
                                "http://commons.wikimedia.org/wiki/File:World_map_with_nations.svg" + Utils.newLine +
                                Utils.newLine +
                                "Technical Advice" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                "MelraDex would like to thank the following developers for the technical advice provided on their websites :" + Utils.newLine +
                                Utils.newLine +
                                "Sam Harper" + Utils.newLine +
                                "   http://samharper.example" + Utils.newLine +
                                "Morgan" + Utils.newLine + 
                                "   http://roundline.codeplex.com" + Utils.newLine +
                                "ZiggyWare" + Utils.newLine +
                                "   http://ziggyware.com" + Utils.newLine +
                                "Kai Summers" + Utils.newLine +
                                "   http://kaisummers.example" + Utils.newLine +
                                Utils.newLine +
                                "Icons" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                "The icons were found at" + Utils.newLine +
                                "http://openclipart.org/media/people/clipartist" + Utils.newLine +
                                "http://iconartist.deviantart.com/" + Utils.newLine +
                                "http://iconka.com/" + Utils.newLine +
                                Utils.newLine +
                                "Fonts" + Utils.newLine +
                                "---------------" + Utils.newLine +
                                "The fonts were found at" + Utils.newLine +
                                "http://dafont.com/fr/bd-cartoon-shout.font" + Utils.newLine +
                                "http://moorstation.org/typoasis/designers/fontdesigner/";
                }
                else
                    throw new Exception("messageID " + messageID + " not supported for lang " + supportedLanguages[currentLang]);           
            }
            else
                throw new Exception("messageID " + messageID + " not found");

            return result;
        }
    }
}
