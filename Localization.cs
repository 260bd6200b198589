/*
 * Loads localized text from CSV files into integer-keyed dictionaries, one per language and
 * category, and serves lookups from them, along with built-in credits text. The constructor must
 * run first because it sizes the three dictionary arrays, and LoadContent must run before any
 * lookup because it creates and fills each dictionary through LoadThisFile. Lookups index the
 * arrays by the numeric value of a LangID and use the current language when none is given, so enum
 * values, array slots and supportedLanguages positions must stay aligned. Program and location
 * strings are keyed by the hash code of their text key, while world heritage strings are keyed by
 * a parsed integer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework.Storage;

namespace geo
{
	/// <summary>
	/// Holds the selected language and, for each language, three dictionaries filled from files;
	/// the credits text is built in code instead of loaded.
	/// </summary>
	public class Localization
	{
		/// <summary>
		/// Drawn under each heading in the second credits message to underline it.
		/// </summary>
		private const string lineSep = "---------------";
		/// <summary>
		/// Each value is used as an array index in every dictionary lookup, so the numbers must run
		/// 0 to 4 and match the order of supportedLanguages.
		/// </summary>
		public enum LangID { English = 0, French = 1, Spanish = 2, German = 3, Japanese = 4 };

		/// <summary>
		/// Its length sets how many dictionaries are allocated and loaded, and getIndexOfLang
		/// returns positions in this array, so its order must follow LangID.
		/// </summary>
		public static string[] supportedLanguages = { "English", "French", "Spanish", "German", "Japanese" };
		/// <summary>
		/// Static fields initialize in text order, so this works only because supportedLanguages is
		/// declared above it; moved higher, it would read a null array and the type initializer
		/// would throw.
		/// </summary>
		private static int nbLang = Localization.supportedLanguages.Length;
		public static LangID defaultLang = LangID.English;

		/// <summary>
		/// Base names of the three file kinds; LoadContent appends "-" plus the language code and
		/// ".csv".
		/// </summary>
		private static string programStrings = "programStrings";
		private static string locationStrings = "locationStrings";
		private static string locationStringsUnesco = "locationStrings-worldheritage";

		// private variables
		private LangID currentLang;
		/// <summary>
		/// One dictionary per language, indexed by (int)LangID; the arrays are allocated in the
		/// constructor but the dictionaries only exist after LoadContent.
		/// </summary>
		private Dictionary<int, string>[] dicosProgram;
		private Dictionary<int, string>[] dicosWorldHeritage;
		private Dictionary<int, string>[] dicosLocation;
		/// <summary>
		/// The double quote is the only delimiter the parser splits on; commas between fields are
		/// not treated as separators.
		/// </summary>
		private static char separator = '"';
		/// <summary>
		/// A well-formed line "KEY","Text" split on '"' gives 5 pieces: "", KEY, ",", Text, "". The
		/// key is piece 1 and the text is piece 3.
		/// </summary>
		private static int nbItems = 5;
		private static int IndexKEY = 1;
		private static int IndexDATA = 3;

		public LangID CurrentLang
		{
			get { return this.currentLang; }
		}

		/// <summary>
		/// Returns the suffix used in localization file names. The default branch is only reached
		/// by an integer cast to LangID outside 0 to 4.
		/// </summary>
		public static string languageCode(Localization.LangID lang)
		{
			switch (lang)
			{
				case Localization.LangID.English:
					return "EN";
				case Localization.LangID.French:
					return "FR";
				case Localization.LangID.Spanish:
					return "ES";
				case Localization.LangID.German:
					return "DE";
				case Localization.LangID.Japanese:
					return "JA";
				default:
					throw (new Exception("language code not supported for " + lang));
			}
		}

		/// <summary>
		/// Matches exactly and case-sensitively against supportedLanguages. For example, "Spanish"
		/// gives 2, which equals (int)LangID.Spanish.
		/// </summary>
		public static int getIndexOfLang(string lang)
		{
			for (int i = 0; i < Localization.supportedLanguages.Length; i++)
			{
				if (Localization.supportedLanguages[i] == lang)
					return i;
			}
			// An unlisted name such as "english" throws instead of returning a sentinel index.
			throw (new Exception("getIndexOfLang(" + lang + ") ERROR"));
		}

		/// <summary>
		/// The value is not checked; a LangID cast from an out-of-range integer makes later lookups
		/// fail when they index the dictionary arrays.
		/// </summary>
		public void setLang(LangID lang)
		{
			this.currentLang = lang;
		}

		/// <summary>
		/// Only allocates the arrays; every slot stays null until LoadContent runs, so calling get
		/// before then throws.
		/// </summary>
		public Localization()
		{
			this.currentLang = defaultLang;
			this.dicosProgram = new Dictionary<int, string>[nbLang];
			this.dicosWorldHeritage = new Dictionary<int, string>[nbLang];
			this.dicosLocation = new Dictionary<int, string>[nbLang];
		}

		/// <summary>
		/// Loads all five languages in LangID order and creates fresh dictionaries each time, so a
		/// second call replaces earlier content instead of merging with it. For dirName "Loc" and
		/// French, the first path is StorageContainer.TitleLocation + "Loc/programStrings-FR.csv".
		/// </summary>
		public void LoadContent(string dirName)
		{
			for (int cpt = 0; cpt < nbLang; cpt++)
			{
				// Casting the loop counter to LangID depends on the enum values being exactly 0 to
				// nbLang-1.
				LangID lang = (Localization.LangID)cpt;
				// The dictionaries are created before the try block, so if a file fails, the
				// dictionaries of that language stay empty or partly filled and later languages
				// are never created.
				this.dicosProgram[cpt] = new Dictionary<int, string>();
				this.dicosWorldHeritage[cpt] = new Dictionary<int, string>();
				this.dicosLocation[cpt] = new Dictionary<int, string>();
				// The three files are read in a fixed order: program strings, location names, then
				// world heritage names. Only the last is parsed with integer keys.
				try
				{
					// load program strings
					LoadThisFile(StorageContainer.TitleLocation + dirName + "/" + programStrings + "-" + languageCode(lang) + ".csv", this.dicosProgram[cpt], false);

					// load locations names
					LoadThisFile(StorageContainer.TitleLocation + dirName + "/" + locationStrings + "-" + languageCode(lang) + ".csv", this.dicosLocation[cpt], false);

					// load world heritage locations names
					LoadThisFile(StorageContainer.TitleLocation + dirName + "/" + locationStringsUnesco + "-" + languageCode(lang) + ".csv", this.dicosWorldHeritage[cpt], true);
				}
				catch (Exception e)
				{
					// Any failure is rewrapped with its message only, so the original exception
					// type and stack trace are not kept, and loading stops at the first bad file
					// or line.
					throw new Exception("Localization Strings LOAD error : " + e.Message);
				}
			}
		}

		/// <summary>
		/// Reads the file line by line and stores one entry per line. It throws on any line that
		/// does not split into exactly five pieces, on a key that does not parse when
		/// isWorldHeritage is set, and on two different texts that end up under the same key.
		/// </summary>
		private void LoadThisFile(string filename, Dictionary<int, string> dico, bool isWorldHeritage)
		{
			// loads and parses a localization file, and fills dictionnary
			string oneLine;
			// The using statement covers the whole while loop, so the reader is closed even when a
			// malformed line throws partway through.
			using (StreamReader flux = new StreamReader(filename))
			while ((oneLine = flux.ReadLine()) != null)
			{
				// CSV-escaped quotes are dropped entirely instead of being reduced to one quote,
				// so they cannot add pieces to the split. For example, "K","Say ""hi""" becomes
				// "K","Say hi".
				string lineWithoutDoubledQuotes = oneLine.Replace("\"\"", "");

				string[] dataSeparated = lineWithoutDoubledQuotes.Split(Localization.separator);
				// An empty line splits into 1 piece and a text containing a single stray quote
				// gives 7, so both reach the throw below; a blank line in a file aborts loading.
				if (dataSeparated.Length == Localization.nbItems)
				{
					string key = dataSeparated[IndexKEY].Trim(Localization.separator);
					string data = dataSeparated[IndexDATA].Trim(Localization.separator);

					// If the data field is empty at this point, indexing its last character on the
					// next line throws and stops the load.
					data = Utils.RemoveTrailingWhiteChars(data);
					// Breaks into an attached debugger when a space still ends the text after the
					// trailing-character cleanup; without a debugger, execution simply continues.
					if (data[data.Length - 1] == ' ')
					{
						Debugger.Break();
					}

					// Dashes, curly quotes, tabs and a set of accented or special letters are
					// replaced with plain ASCII substitutes before storing. Each call handles one
					// character, so a new character needs a new line here.
					data = Utils.ReplaceChar(data, '–', "-");
					data = Utils.ReplaceChar(data, '’', "'");
					data = Utils.ReplaceChar(data, '“', "'");
					data = Utils.ReplaceChar(data, '”', "'");
					data = Utils.ReplaceChar(data, '\t', " ");
					data = Utils.ReplaceChar(data, 'ă', "a");
					data = Utils.ReplaceChar(data, 'ả', "a");
					data = Utils.ReplaceChar(data, 'ā', "a");
					data = Utils.ReplaceChar(data, 'ə', "a");
					data = Utils.ReplaceChar(data, 'Č', "C");
					data = Utils.ReplaceChar(data, 'č', "c");
					data = Utils.ReplaceChar(data, 'ć', "c");
					data = Utils.ReplaceChar(data, 'ė', "e");
					data = Utils.ReplaceChar(data, 'ğ', "g");
					data = Utils.ReplaceChar(data, 'İ', "I");
					data = Utils.ReplaceChar(data, 'ı', "i");
					data = Utils.ReplaceChar(data, 'Ł', "L");
					data = Utils.ReplaceChar(data, 'ł', "l");
					data = Utils.ReplaceChar(data, 'ń', "n");
					data = Utils.ReplaceChar(data, 'Œ', "OE");
					data = Utils.ReplaceChar(data, 'œ', "oe");
					data = Utils.ReplaceChar(data, 'Ō', "O");
					data = Utils.ReplaceChar(data, 'ő', "o");
					data = Utils.ReplaceChar(data, 'ō', "o");
					data = Utils.ReplaceChar(data, 'Š', "S");
					data = Utils.ReplaceChar(data, 'Ś', "S");
					data = Utils.ReplaceChar(data, 'š', "s");
					data = Utils.ReplaceChar(data, 'ş', "s");
					data = Utils.ReplaceChar(data, 'ś', "s");
					data = Utils.ReplaceChar(data, '‡', "t");
					data = Utils.ReplaceChar(data, 'ţ', "t");
					data = Utils.ReplaceChar(data, 'ŭ', "u");
					data = Utils.ReplaceChar(data, 'ý', "y");
					data = Utils.ReplaceChar(data, 'ź', "z");
					data = Utils.ReplaceChar(data, 'ż', "z");
					data = Utils.ReplaceChar(data, 'ž', "z");
					// Contains here is the LINQ extension over the string's characters; it breaks
					// into the debugger if this character is still present after the replacements
					// above.
					if (data.Contains('ż')) Debugger.Break();

					// Program and location keys are text, so they are stored under their string
					// hash code, which get(string) recomputes the same way at lookup time. World
					// heritage keys must be decimal integers, and int.Parse throws on anything
					// else.
					int hashCode = 0;
					if (isWorldHeritage == false)
					{
						hashCode = key.GetHashCode();
					}
					else
					{
						hashCode = int.Parse(key);
					}

					// A repeated key with identical text is ignored. A different text under the
					// same number, whether from a repeated key or two keys that hash alike, throws
					// so that neither text silently wins.
					if (dico.ContainsKey(hashCode) == false) dico.Add(hashCode, data);
					else
					{
						if (dico[hashCode] != data)
						{
							throw new Exception("error building dico : hashCode " + hashCode + " matches 2 strings : " + dico[hashCode] + " and " + data);
						}
					}
				}
				else
				{
					// The message includes the piece count and the raw line; for example, a line
					// with a quote inside the text reports 7 items.
					throw new Exception("Localization.LoadContent(" + filename + "): error Incorrect Line with " + dataSeparated.Length + " items : " + oneLine);
				}
			}
		}

		/// <summary>
		/// Looks up program strings by precomputed key. A missing key, an unloaded language or an
		/// out-of-range LangID all come back as one generic Exception that carries only the inner
		/// message.
		/// </summary>
		public string get(int strID, LangID lang)
		{
			try
			{
				return this.dicosProgram[(int)lang][strID];
			}
			catch (Exception e)
			{
				throw new Exception("Localization Strings GET error : " + e.Message);
			}
		}

		/// <summary>
		/// Unlike get, this does not wrap failures, so a missing entry raises KeyNotFoundException
		/// directly. Location entries were stored under key.GetHashCode(), so callers must pass the
		/// hash of the text key.
		/// </summary>
		public string getLocationName(int strID, LangID lang)
		{
			return this.dicosLocation[(int)lang][strID];
		}

		/// <summary>
		/// Uses currentLang, which is English until setLang is called.
		/// </summary>
		public string getLocationName(int strID)
		{
			return this.getLocationName(strID, this.currentLang);
		}

		/// <summary>
		/// Hashes the text key the same way LoadThisFile did when storing it. On failure, the key
		/// is appended to the message, for example "Localization Strings GET error : ...
		/// MENU_PLAY".
		/// </summary>
		public string get(string strID, LangID lang)
		{
			try
			{
				return this.get(strID.GetHashCode(), lang);
			}
			catch (Exception e)
			{
				throw new Exception(e.Message + " " + strID);
			}
		}

		/// <summary>
		/// Uses currentLang through the CurrentLang property.
		/// </summary>
		public string get(int strID)
		{
			return this.get(strID, this.CurrentLang);
		}

		public string get(string strID)
		{
			return this.get(strID, this.CurrentLang);
		}

		/// <summary>
		/// Always uses currentLang; world heritage IDs are the integers parsed from the file, not
		/// hash codes, and a missing ID throws KeyNotFoundException unwrapped.
		/// </summary>
		public string getWorldHeritage(int worldHeritageID)
		{
			return this.dicosWorldHeritage[(int)this.currentLang][worldHeritageID];
		}

		/// <summary>
		/// Builds the first credits page from a heading chosen by currentLang, followed by blank
		/// lines and two contact lines.
		/// </summary>
		private string MessageCreditsPart1()
		{
			string chefEx = "";
			// The default branch only runs for a currentLang outside the five defined values.
			switch (this.currentLang)
			{
				case LangID.English:
					chefEx = "Design & Execution";
					break;
				case LangID.French:
					chefEx = "Design & Exécution";
					break;
				case LangID.German:
					chefEx = "Design & Realisierung";
					break;
				case LangID.Japanese:
					chefEx = "デザインと開発";
					break;
				case LangID.Spanish:
					chefEx = "Diseño & Ejecución";
					break;

				default:
					throw (new Exception("MessageCreditsPart1 not supported for lang " + this.currentLang.ToString()));
			}
			// Japanese gets three newlines before the contact lines and every other language gets
			// five, so the contact lines start two lines higher in Japanese.
			return chefEx + Utils.newLine + Utils.newLine + Utils.newLine
				+ (this.currentLang != LangID.Japanese ? Utils.newLine + Utils.newLine : "")
				+ "www.melradex.example" + Utils.newLine
				+ "games@melradex.example";
		}

		/// <summary>
		/// Returns the full second credits page for currentLang as one concatenated string: each
		/// section is a heading, a lineSep underline, text lines, then a blank line.
		/// </summary>
		private string MessageCreditsPart2()
		{
			// The case order differs from LangID order, but each value has its own branch, so the
			// order does not matter.
			switch (this.currentLang)
			{
				case LangID.English:

					// English text; the other language branches keep the same section order and
					// the same link lines.
					return "Testing & Feedback" + Utils.newLine
						 + lineSep + Utils.newLine
						+ "Melradex would like to thank all the testers who contributed so much to this game :" + Utils.newLine
						+ "  Alex, Blake, Casey, Dana, Eli, Frankie, Gale, Harper, Indy, Jules, Kim, Lee, Morgan, Noel, Oakley, Parker, Quinn, Reese, Sage, Toby" + Utils.newLine
						+ Utils.newLine

						+ "Logo" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Many thanks to Reese for creating the Melradex logo" + Utils.newLine
						+ Utils.newLine

						+ "Translation" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Japanese : Alex & Rin" + Utils.newLine
						+ "Spanish : Blake & Vera" + Utils.newLine
						+ "German : Wren & Xan" + Utils.newLine
						+ Utils.newLine

						+ "Images of Planet Earth" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "All images of the Planet Earth are property of NASA. The images were found at the Visible Earth website" + Utils.newLine
						+ "       http://visibleearth.nasa.gov/" + Utils.newLine
						+ Utils.newLine

						+ "Borders of Nations" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "The borders of the nations were computed with the map from Wikipedia user MapUser" + Utils.newLine
						+ "http://commons.wikimedia.org/wiki/File:World_map_with_nations.svg" + Utils.newLine
						+ Utils.newLine

						+ "Technical Advice" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MelraDex would like to thank the following developers for the technical advice provided on their websites :" + Utils.newLine
						+ Utils.newLine
						+ "Jordan Ellis" + Utils.newLine
						+ "http://jordan-ellis.example" + Utils.newLine
						+ Utils.newLine

						+ "Rowan" + Utils.newLine
						+ "http://roundline.codeplex.com" + Utils.newLine
						+ Utils.newLine

						+ "ZiggyWare" + Utils.newLine
						+ "http://ziggyware.com" + Utils.newLine
						+ Utils.newLine

						+ "Drew Palmer" + Utils.newLine
						+ " http://drew-palmer.example" + Utils.newLine
						+ Utils.newLine

						+ "Ember" + Utils.newLine
						+ " http://www.ember-blog.example" + Utils.newLine
						+ Utils.newLine

						+ Utils.newLine
						+ "Icons" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "The icons were found at" + Utils.newLine
						+ "http://clipart-artist.example/" + Utils.newLine
						+ "http://icon-artist.example/" + Utils.newLine
						+ "http://iconka.com/" + Utils.newLine
						+ Utils.newLine

						+ "Fonts" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "The fonts were found at" + Utils.newLine
						+ "http://www.dafont.com/fr/komika-title.font" + Utils.newLine
						+ "http://font-designer.example/" + Utils.newLine
						+ Utils.newLine

						+ "SFX" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Tada - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/1003-Ta-Da.html" + Utils.newLine
						+ Utils.newLine

						+ "Click - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/783-Click.html";

				// French branch with the same section layout as the English one.
				case LangID.French:
					return "Test & Feedback" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Melradex tient à remercier tous les testeurs qui ont apporté beaucoup à ce jeu :" + Utils.newLine
						+ "  Alex, Blake, Casey, Dana, Eli, Frankie, Gale, Harper, Indy, Jules, Kim, Lee, Morgan, Noel, Oakley, Parker, Quinn, Reese, Sage, Toby" + Utils.newLine
						+ Utils.newLine
						+ "Logo" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Un grand merci à Reese pour le logo Melradex" + Utils.newLine
						+ Utils.newLine

						+ "Traduction" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Japonais : Alex & Rin" + Utils.newLine
						+ "Espagnol : Blake & Vera" + Utils.newLine
						+ "Allemand : Wren & Xan" + Utils.newLine
						+ Utils.newLine

						+ "Images de la Planète Terre" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Les images de la Planète Terre appartiennent à la NASA. Les images ont été trouvées sur le site web Visible Earth" + Utils.newLine
						+ "       http://visibleearth.nasa.gov/" + Utils.newLine
						+ Utils.newLine

						+ "Frontières" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Les frontières ont été calculées à partir de la carte de l'utilisateur Wikipedia MapUser" + Utils.newLine
						+ "http://commons.wikimedia.org/wiki/File:World_map_with_nations.svg" + Utils.newLine
						+ Utils.newLine

						+ "Infos techniques" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MelraDex tient également à remercier les développeurs suivants, pour les conseils techniques fournis sur leurs sites webs :" + Utils.newLine
						+ Utils.newLine
						+ "Jordan Ellis" + Utils.newLine
						+ "http://jordan-ellis.example" + Utils.newLine
						+ Utils.newLine

						+ "Rowan" + Utils.newLine
						+ "http://roundline.codeplex.com" + Utils.newLine
						+ Utils.newLine

						+ "ZiggyWare" + Utils.newLine
						+ "http://ziggyware.com" + Utils.newLine
						+ Utils.newLine

						+ "Drew Palmer" + Utils.newLine
						+ " http://drew-palmer.example" + Utils.newLine
						+ Utils.newLine

						+ "Ember" + Utils.newLine
						+ " http://www.ember-blog.example" + Utils.newLine
						+ Utils.newLine

						+ Utils.newLine
						+ "Icônes" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Origine des icônes" + Utils.newLine
						+ "http://clipart-artist.example/" + Utils.newLine
						+ "http://icon-artist.example/" + Utils.newLine
						+ "http://iconka.com/" + Utils.newLine
						+ Utils.newLine

						+ "Polices" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Origine des polices" + Utils.newLine
						+ "http://www.dafont.com/fr/komika-title.font" + Utils.newLine
						+ "http://font-designer.example/" + Utils.newLine
						+ Utils.newLine

						+ "SFX" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Tada - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/1003-Ta-Da.html" + Utils.newLine
						+ Utils.newLine

						+ "Click - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/783-Click.html";
				// German branch; unlike the others, it has no blank line between some sections.
				case LangID.German:
					return "Test & Feedback" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Melradex dankt allen, die etwas zu diesem Spiel beigetragen haben :" + Utils.newLine
						+ "  Alex, Blake, Casey, Dana, Eli, Frankie, Gale, Harper, Indy, Jules, Kim, Lee, Morgan, Noel, Oakley, Parker, Quinn, Reese, Sage, Toby" + Utils.newLine
						+ Utils.newLine
						+ "Logo" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Dank an Reese für das Melradex logo" + Utils.newLine
						+ Utils.newLine

						+ "Übersetzung" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Japanisch : Alex & Rin" + Utils.newLine
						+ "Spanisch : Blake & Vera" + Utils.newLine
						+ "Deutsch : Wren & Xan" + Utils.newLine
						+ Utils.newLine

						+ "Bilder des Planeten Erde" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Alle Bilder der Erde sind Eigentum der NASA. Die Bilder sind auf folgender Webseite zu finden" + Utils.newLine
						+ "       http://visibleearth.nasa.gov/" + Utils.newLine
						+ Utils.newLine
						+ "Grenzen der Nationen" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Die Grenzen wurden mit der Karte von MapUser (Wikipedia) errechnet" + Utils.newLine
						+ "http://commons.wikimedia.org/wiki/File:World_map_with_nations.svg" + Utils.newLine
						+ Utils.newLine
						+ "Technische Hinweise " + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MelraDex dankt den folgenden Entwicklern für die technischen Hinweise. Diese sind auf folgenden Websites zu finden :" + Utils.newLine
						+ Utils.newLine
						+ "Jordan Ellis" + Utils.newLine
						+ "http://jordan-ellis.example" + Utils.newLine
						+ Utils.newLine

						+ "Rowan" + Utils.newLine
						+ "http://roundline.codeplex.com" + Utils.newLine
						+ Utils.newLine

						+ "ZiggyWare" + Utils.newLine
						+ "http://ziggyware.com" + Utils.newLine
						+ Utils.newLine

						+ "Drew Palmer" + Utils.newLine
						+ " http://drew-palmer.example" + Utils.newLine
						+ Utils.newLine

						+ "Ember" + Utils.newLine
						+ " http://www.ember-blog.example" + Utils.newLine
						+ Utils.newLine

						+ Utils.newLine
						+ "Icons" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Die icons sind zu finden unter" + Utils.newLine
						+ "http://clipart-artist.example/" + Utils.newLine
						+ "http://icon-artist.example/" + Utils.newLine
						+ "http://iconka.com/" + Utils.newLine
						+ Utils.newLine
						+ "Schriftart" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Die Schriftarten sind zu finden unter" + Utils.newLine
						+ "http://www.dafont.com/fr/komika-title.font" + Utils.newLine
						+ "http://font-designer.example/" + Utils.newLine
						+ Utils.newLine

						+ "SFX" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Tada - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/1003-Ta-Da.html" + Utils.newLine
						+ Utils.newLine

						+ "Click - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/783-Click.html";
				// Japanese branch; the icon and font sections list links without an introductory
				// sentence.
				case LangID.Japanese:
					return "テスティングとフィードバック" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MELRADEXは次の皆様のご協力に感謝致します：" + Utils.newLine
						+ "  Alex, Blake, Casey, Dana, Eli, Frankie, Gale, Harper, Indy, Jules, Kim, Lee, Morgan, Noel, Oakley, Parker, Quinn, Reese, Sage, Toby" + Utils.newLine
						+ Utils.newLine

						+ "ロゴ" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MELRADEXはReeseのご協力に感謝致します" + Utils.newLine
						+ Utils.newLine

						+ "翻訳" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "日本語 : Alex & Rin" + Utils.newLine
						+ "スペイン語 : Blake & Vera" + Utils.newLine
						+ "ドイツ語 : Wren & Xan" + Utils.newLine
						+ Utils.newLine

						+ "地球の写真" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "地球のすべての画像はNASAの財産です。 画像は下のURLで取得しました。" + Utils.newLine
						+ "       http://visibleearth.nasa.gov/" + Utils.newLine
						+ Utils.newLine

						+ "国境" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "国境はウィキペディアの地図で計算しました。" + Utils.newLine
						+ "http://commons.wikimedia.org/wiki/File:World_map_with_nations.svg" + Utils.newLine
						+ Utils.newLine

						+ "技術的なアドバイス" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MELRADEXは次の皆様に感謝致します。彼らのサイトにあった情報は大変助かりました。" + Utils.newLine
						+ Utils.newLine

						+ "Jordan Ellis" + Utils.newLine
						+ "http://jordan-ellis.example" + Utils.newLine
						+ Utils.newLine

						+ "Rowan" + Utils.newLine
						+ "http://roundline.codeplex.com" + Utils.newLine
						+ Utils.newLine

						+ "ZiggyWare" + Utils.newLine
						+ "http://ziggyware.com" + Utils.newLine
						+ Utils.newLine

						+ "Drew Palmer" + Utils.newLine
						+ " http://drew-palmer.example" + Utils.newLine
						+ Utils.newLine

						+ "Ember" + Utils.newLine
						+ " http://www.ember-blog.example" + Utils.newLine
						+ Utils.newLine

						+ Utils.newLine
						+ "アイコン" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "http://clipart-artist.example/" + Utils.newLine
						+ "http://icon-artist.example/" + Utils.newLine
						+ "http://iconka.com/" + Utils.newLine
						+ Utils.newLine

						+ "フォント" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "http://www.dafont.com/fr/komika-title.font" + Utils.newLine
						+ "http://font-designer.example/" + Utils.newLine
						+ Utils.newLine

						+ "SFX" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Tada - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/1003-Ta-Da.html" + Utils.newLine
						+ Utils.newLine

						+ "Click - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/783-Click.html";

				// Spanish branch with the same section layout as the English one.
				case LangID.Spanish:
					return "Pruebas & Observaciones" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Melradex quiere agradecer a todos los probadores que contribuyeron tanto en la elaboración del juego :" + Utils.newLine
						+ "  Alex, Blake, Casey, Dana, Eli, Frankie, Gale, Harper, Indy, Jules, Kim, Lee, Morgan, Noel, Oakley, Parker, Quinn, Reese, Sage, Toby" + Utils.newLine
						+ Utils.newLine
						+ "Logo" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Muchas Gracias a Reese por la creación del logo Melradex" + Utils.newLine
						+ Utils.newLine

						+ "Traducción" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Japonés : Alex & Rin" + Utils.newLine
						+ "Español : Blake & Vera" + Utils.newLine
						+ "Aléman : Wren & Xan" + Utils.newLine
						+ Utils.newLine

						+ "Imagenes del Planeta Tierra" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Todas las imagenes del Planeta Tierra pertenecen a la NASA. Las imagenes proceden del sitio web Visible Earth." + Utils.newLine
						+ "       http://visibleearth.nasa.gov/" + Utils.newLine
						+ Utils.newLine

						+ "Fronteras" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Las Fronteras de los paises se refieren a la mapa de MapUser / Wikipedia" + Utils.newLine
						+ "http://commons.wikimedia.org/wiki/File:World_map_with_nations.svg" + Utils.newLine
						+ Utils.newLine

						+ "Aviso Técnico" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "MelraDex quiere agradecer a todos los siguientes desarolladores por sus avisos técnicos disponibles en sus sitios web :" + Utils.newLine
						+ Utils.newLine
						+ "Jordan Ellis" + Utils.newLine
						+ "http://jordan-ellis.example" + Utils.newLine
						+ Utils.newLine

						+ "Rowan" + Utils.newLine
						+ "http://roundline.codeplex.com" + Utils.newLine
						+ Utils.newLine

						+ "ZiggyWare" + Utils.newLine
						+ "http://ziggyware.com" + Utils.newLine
						+ Utils.newLine

						+ "Drew Palmer" + Utils.newLine
						+ " http://drew-palmer.example" + Utils.newLine
						+ Utils.newLine

						+ "Ember" + Utils.newLine
						+ " http://www.ember-blog.example" + Utils.newLine
						+ Utils.newLine

						+ Utils.newLine
						+ "Iconos" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Los iconos proceden de" + Utils.newLine
						+ "http://clipart-artist.example/" + Utils.newLine
						+ "http://icon-artist.example/" + Utils.newLine
						+ "http://iconka.com/" + Utils.newLine
						+ Utils.newLine
						+ "Fuentes" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Las fuentes proceden de" + Utils.newLine
						+ "http://www.dafont.com/fr/komika-title.font" + Utils.newLine
						+ "http://font-designer.example/" + Utils.newLine
						+ Utils.newLine

						+ "SFX" + Utils.newLine
						+ lineSep + Utils.newLine
						+ "Tada - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/1003-Ta-Da.html" + Utils.newLine
						+ Utils.newLine

						+ "Click - Sam Hale" + Utils.newLine
						+ "creative commons Attribution 3.0" + Utils.newLine
						+ "http://soundbible.com/783-Click.html";

				default:
					// Only reached for a currentLang outside the five defined values.
					throw (new Exception("MessageCreditsPart2 not supported for lang " +this.currentLang.ToString()));
			}
		}

		/// <summary>
		/// Dispatches on exact, case-sensitive message IDs. Only the two credits IDs are known and
		/// any other ID throws. The credits text never goes through the loaded dictionaries.
		/// </summary>
		public string getMessageCredits(String messageID)
		{
			if (messageID == "MESSAGE_CREDITS_PART1")
			{
				return this.MessageCreditsPart1();
			}
			else if (messageID == "MESSAGE_CREDITS_PART2")
			{
				// Part 2 gets one extra trailing newline, which part 1 does not.
				return this.MessageCreditsPart2() + Utils.newLine;
			}
			else
				throw (new Exception("messageID " + messageID + " not found"));
		}
	}
}
