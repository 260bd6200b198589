/*
 * Builds the game's location lists and answers questions about the active one: which places it
 * holds, a random pick, its question type and the latitude/longitude box the camera may be held
 * to. LoadContent sets up every list from a fixed configuration and reads the CSV-backed lists. It
 * also copies each capital or big city into its continent list, widening that continent's clamp
 * box; finalizeClampInfo then applies fixed adjustments to some boxes. Angles use a sign
 * convention where south latitude and west longitude are positive, and Location stores them as
 * hemisphere letters with whole degrees and minutes. Names, countries, continents and provinces
 * are held as string hash codes that Localization turns back into text, and every query goes
 * through currentList, so LoadContent must run first.
 */
using geo.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace geo.Location
{
    public class LocationData
    {
        /// <summary>
        /// Holds one list's places plus the fixed settings from initialiseLocationList; the lists
        /// array keeps one instance per ListID, indexed by the enum's integer value.
        /// </summary>
        private class LocationList
        {
            public List<Location> list;
            public string name_strID;
            public string filename;
            public bool loadFromFile;
            public string iconName;
            /// <summary>
            /// Latitude/longitude box used by isInsideClamp while this list is current; the
            /// continent and USA boxes grow as places are loaded.
            /// </summary>
            public ClampInfo clampInfo;
            /// <summary>
            /// Data specifics from the file
            /// </summary>
            public int loadFileItemsPerLine;
            /// <summary>
            /// Camera start angles in degrees, read back through getCurrentListStartPos; stored as
            /// given, with no link to the clamp box.
            /// </summary>
            public LocationData.LocationAnglesDeg startPos;
            public LocationList(string name_strID, string filename, bool loadFromFile, string iconName, bool isClamped, bool isInsideLongitudeRange, int loadFileItemsPerLine, LocationData.LocationAnglesDeg startPos, float ratioHauteurCamera)
            {
                this.loadFileItemsPerLine = loadFileItemsPerLine;
                this.name_strID = name_strID;
                this.filename = filename;
                this.loadFromFile = loadFromFile;
                this.iconName = iconName;
                list = new List<Location>();
                // ratioHauteurCamera only reaches ClampInfo, and for an unclamped list the
                // ClampInfo constructor drops it, so the stored ratio stays 0.
                clampInfo = new ClampInfo(isClamped, isInsideLongitudeRange, ratioHauteurCamera);
                this.startPos = startPos;
            }
        }
        /// <summary>
        /// Box of allowed angles for a clamped list. Its bounds start as sentinels, are widened by
        /// updateClampInfo for each loaded place, then adjusted in finalizeClampInfo; an unclamped
        /// list keeps only isClamped = false and isInsideClamp accepts every angle for it.
        /// </summary>
        public class ClampInfo
        {
            public bool isClamped;
            public float latMin;
            public float latMax;
            public float longMin;
            public float longMax;
            public float ratioHauteurCamera;
            public bool isInsideLongitudeRange;
            /// <summary>
            /// Degrees added around every box in isInsideClamp, shared by all lists because it is
            /// static; e.g. with latMax 40 latitudes up to 45 are still inside.
            /// </summary>
            public static float Tolerance = 5.0f;
            public ClampInfo(bool isClamped, bool isInsideLongitudeRange, float ratioHauteurCamera)
            {
                this.isClamped = isClamped;
                // Returns before any bound is set, so an unclamped box keeps every float at 0 and
                // isInsideLongitudeRange false.
                if (isClamped == false)
                {
                    return;
                }
                this.isInsideLongitudeRange = isInsideLongitudeRange;
                this.ratioHauteurCamera = ratioHauteurCamera;
                // Inverted start (min above max) so the first updateClampInfo call sets both
                // latitude bounds to that place's latitude.
                latMin = 90.0f;
                latMax = -90.0f;
                // When true the box is the plain span longMin..longMax, starting inverted so the
                // first place sets both ends. When false the box wraps across ±180: it starts at
                // the full range, and each place shrinks the excluded gap between longMin (the
                // negative longitude closest to zero) and longMax (the smallest non-negative one).
                if (isInsideLongitudeRange)
                {
                    longMin = 180.0f;
                    longMax = -180.0f;
                }
                else
                {
                    longMin = -180f;
                    longMax = 180f;
                }
            }
        }
        private GeoGame game;
        private string dirName;
        private static char separator = ',';
        private static ListID[] continentListIDs = new ListID[]{
            ListID.AFRICA,
            ListID.ASIA,
            ListID.EUROPA,
            ListID.NORTH_AMERICA,
            ListID.SOUTH_AMERICA,
            ListID.OCEANIA
        };
        private static ListID[] loadFromFileListIDs = new ListID[]{
            ListID.CAPITALS,
            ListID.BIG_CITIES,
            ListID.USA,
            ListID.UNESCO
        };
        /// <summary>
        /// Holds CAPITALS (enum value 0) until LoadContent sets BIG_CITIES or switchList changes
        /// it; every current-list query indexes lists with it.
        /// </summary>
        private ListID currentList;
        /// <summary>
        /// Indexed by (int)ListID; null until LoadContent creates it.
        /// </summary>
        private LocationList[] lists;
        private int nbLists;
        /// <summary>
        /// Flag names in first-seen order; a place's flagIndex is its position here, shared across
        /// all lists, so a repeated flag name gets the same index.
        /// </summary>
        private List<string> flagList;
        private Random random;
        /// <summary>
        /// Number of ListID values counted by LoadContent; 0 before it runs.
        /// </summary>
        public int getListNumber()
        {
            return nbLists;
        }
        public ListID currentListID()
        {
            return currentList;
        }
        public string ListName_strID(ListID id)
        {
            return lists[(int)id].name_strID;
        }
        /// <summary>
        /// Returns the fixed settings for one list: string ID for the localized name, CSV file
        /// suffix, icon, clamp mode, camera start angles, camera ratio and expected column count.
        /// Continent lists have no file and are later filled from the capitals and big-cities
        /// files; any ID without a case throws.
        /// </summary>
        private static LocationList initialiseLocationList(ListID id)
        {
            string name_strID = "";
            string filename_wo_ext = "";
            string icon = "";
            bool loadFromFile = false;
            bool isInsideLongitudeRange = true;
            bool isClamped = false;
            LocationData.LocationAnglesDeg defaultStartPos;
            float ratioHauteurCamera = 1.0f;
            int loadFileItemsPerLine = 0;
            switch (id)
            {
                case ListID.BIG_CITIES:
                    name_strID = "BIG_CITIES_LIST_NAME";
                    filename_wo_ext = "DataUN";
                    loadFromFile = true;
                    icon = "WORLD_BIG_CITIES";
                    isClamped = false;
                    defaultStartPos = new LocationData.LocationAnglesDeg(00, 00);
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.CAPITALS:
                    name_strID = "CAPITALS_LIST_NAME";
                    filename_wo_ext = "Capitals";
                    loadFromFile = true;
                    icon = "CAPITALS";
                    isClamped = false;
                    defaultStartPos = new LocationData.LocationAnglesDeg(00, 00);
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.USA:
                    name_strID = "USA_LIST_NAME";
                    filename_wo_ext = "USA";
                    loadFromFile = true;
                    icon = "USA";
                    isClamped = true;
                    isInsideLongitudeRange = true;
                    defaultStartPos = new LocationData.LocationAnglesDeg(-40, 100.0f);
                    ratioHauteurCamera = 0.25F;
                    loadFileItemsPerLine = 8;
                    break;
                case ListID.AFRICA:
                    name_strID = "AFRICA_LIST_NAME";
                    filename_wo_ext = "";
                    loadFromFile = false;
                    icon = "AFRICA";
                    isClamped = true;
                    isInsideLongitudeRange = true;
                    defaultStartPos = new LocationData.LocationAnglesDeg(-15, -15);
                    ratioHauteurCamera = 0.5F;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.ASIA:
                    name_strID = "ASIA_LIST_NAME";
                    filename_wo_ext = "";
                    loadFromFile = false;
                    icon = "ASIA";
                    isClamped = true;
                    // Asia, North America and Oceania set isInsideLongitudeRange false, so their
                    // boxes are built and tested as a band that wraps across ±180 rather than as a
                    // plain span.
                    isInsideLongitudeRange = false;
                    defaultStartPos = new LocationData.LocationAnglesDeg(-30, -90);
                    ratioHauteurCamera = 0.6F;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.EUROPA:
                    name_strID = "EUROPA_LIST_NAME";
                    filename_wo_ext = "";
                    loadFromFile = false;
                    icon = "EUROPE";
                    isClamped = true;
                    isInsideLongitudeRange = true;
                    defaultStartPos = new LocationData.LocationAnglesDeg(-45f, -10);
                    ratioHauteurCamera = 0.15F;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.NORTH_AMERICA:
                    name_strID = "NORTH_AMERICA_LIST_NAME";
                    filename_wo_ext = "";
                    loadFromFile = false;
                    icon = "NORTH_AMERICA";
                    isClamped = true;
                    isInsideLongitudeRange = false;
                    defaultStartPos = new LocationData.LocationAnglesDeg(-40, 80);
                    ratioHauteurCamera = 0.35F;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.SOUTH_AMERICA:
                    name_strID = "SOUTH_AMERICA_LIST_NAME";
                    filename_wo_ext = "";
                    loadFromFile = false;
                    icon = "SOUTH_AMERICA";
                    isClamped = true;
                    isInsideLongitudeRange = true;
                    defaultStartPos = new LocationData.LocationAnglesDeg(5f, 60);
                    ratioHauteurCamera = 0.35F;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.OCEANIA:
                    name_strID = "OCEANIA_LIST_NAME";
                    filename_wo_ext = "";
                    loadFromFile = false;
                    icon = "OCEANIA";
                    isClamped = true;
                    isInsideLongitudeRange = false;
                    defaultStartPos = new LocationData.LocationAnglesDeg(20f, -135);
                    ratioHauteurCamera = 0.35F;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.UNESCO:
                    name_strID = "WORLD_HERITAGE_LIST_NAME";
                    filename_wo_ext = "Unesco";
                    loadFromFile = true;
                    icon = "WORLD_HERITAGE";
                    isClamped = false;
                    isInsideLongitudeRange = true;
                    defaultStartPos = new LocationData.LocationAnglesDeg(00, 00);
                    ratioHauteurCamera = 1.0f;
                    loadFileItemsPerLine = 8;
                    break;
                default:
                    throw new Exception("initialiseLocationList(" + id + ") : NOT IMPLEMENTED");
            }
            return new LocationList(name_strID, filename_wo_ext, loadFromFile, icon, isClamped, isInsideLongitudeRange, loadFileItemsPerLine, defaultStartPos, ratioHauteurCamera);
        }
        public void switchList(int index)
        {
            // Throws for indices above nbLists; otherwise the index is cast straight to ListID, so
            // it must name a list whose entry LoadContent created.
            if (index > nbLists)
            {
                throw new Exception("switchList(" + index + ")");
            }
            currentList = (ListID)index;
        }
        public string debugListNameAndCount(ListID id, Localization locales)
        {
            return locales.get(ListName_strID(id)) + " (count " + lists[(int)id].list.Count + ")";
        }
        public LocationData.LocationAnglesDeg getCurrentListStartPos()
        {
            return lists[(int)currentList].startPos;
        }
        public bool isCurrentListClamped()
        {
            return lists[(int)currentList].clampInfo.isClamped;
        }
        /// <summary>
        /// Ratio of the current list's clamp; 0 for unclamped lists because ClampInfo skips storing
        /// it.
        /// </summary>
        public float getClampHauteurCameraRatio()
        {
            return lists[(int)currentList].clampInfo.ratioHauteurCamera;
        }
        /// <summary>
        /// Only stores its arguments; lists, flags and nbLists stay empty until LoadContent.
        /// </summary>
        public LocationData(GeoGame game, string dirName)
        {
            this.game = game;
            random = new Random();
            this.dirName = dirName;
        }
        /// <summary>
        /// Applies fixed overrides after every place is loaded, replacing data-driven bounds or
        /// untouched sentinels. A latitude bound of -90 reaches the north pole, since negative
        /// latitude is north. For the wrap-around boxes, lowering longMax or raising longMin widens
        /// the included band; the South America latitude bounds are likewise only pushed outward.
        /// </summary>
        private void finalizeClampInfo()
        {
            if (lists[(int)ListID.ASIA].clampInfo.longMax > 165)
            {
                lists[(int)ListID.ASIA].clampInfo.longMax = 165;
            }
            lists[(int)ListID.ASIA].clampInfo.latMin = -90;
            //
            if (lists[(int)ListID.OCEANIA].clampInfo.longMax > 165f)
            {
                // Oceania: longMax at most 165, latMax at least 50 (south) and longMin at least
                // -112; each change can only widen its wrap-around band.
                lists[(int)ListID.OCEANIA].clampInfo.longMax = 165f;
            }
            if (lists[(int)ListID.OCEANIA].clampInfo.latMax < 50)
            {
                lists[(int)ListID.OCEANIA].clampInfo.latMax = 50;
            }
            if (lists[(int)ListID.OCEANIA].clampInfo.longMin < -112)
            {
                lists[(int)ListID.OCEANIA].clampInfo.longMin = -112f;
            }
            //
            if (lists[(int)ListID.NORTH_AMERICA].clampInfo.longMin < -170)
            {
                // North America keeps longMin at least -170 and longMax at most 52, both widening
                // its wrap-around band, and reaches the north pole through latMin.
                lists[(int)ListID.NORTH_AMERICA].clampInfo.longMin = -170;
            }
            if (lists[(int)ListID.NORTH_AMERICA].clampInfo.longMax > 52)
            {
                lists[(int)ListID.NORTH_AMERICA].clampInfo.longMax = 52;
            }
            lists[(int)ListID.NORTH_AMERICA].clampInfo.latMin = -90;
            //
            if (lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMax < 57)
            {
                // South America's latitude span is widened to reach at least 57 south (latMax 57)
                // and 12.5 north (latMin -12.5).
                lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMax = 57;
            }
            if (lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMin > -12.5)
            {
                lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMin = -12.5f;
            }
            // Europe's box reaches the north pole.
            lists[(int)ListID.EUROPA].clampInfo.latMin = -90;
        }
        /// <summary>
        /// Returns the position of flagname in flagList, appending it first if absent; e.g. with
        /// flagList holding only "A", "B" is added and gets 1, and a later "A" gets 0. Throws if
        /// LoadContent has not created the list.
        /// </summary>
        private int flagListAddItemAndReturnIndex(string flagname)
        {
            if (flagList == null)
            {
                throw new Exception("flagListAddItemAndReturnIndex(" + flagname + ") flagList == null");
            }
            int index = flagList.IndexOf(flagname);
            if (index == -1)
            {
                flagList.Add(flagname);
                return flagList.Count() - 1;
            }
            else
            {
                return index;
            }
        }
        public int getFlagListLength()
        {
            return flagList.Count();
        }
        /// <summary>
        /// Builds every list in a fixed order: size the array from the ListID enum, create the
        /// empty continent lists first because addToListsByContinent writes into them, read the CSV
        /// lists in the order CAPITALS, BIG_CITIES, USA, UNESCO, finalize the clamp boxes, then
        /// select BIG_CITIES. Because capitals load before big cities, a place in both files
        /// reaches its continent list once, from the capitals file. A missing file or a bad column
        /// count, number, UNESCO field or continent name throws and stops loading.
        /// </summary>
        public void LoadContent(Localization locales)
        {
            flagList = new List<string>();
            // get nb lists
            ListID id = ListID.CAPITALS;
            // Counts enum members by stepping from CAPITALS (0) until a value is not defined; this
            // yields 10 only because the values run 0..9 without gaps.
            while (Enum.IsDefined(typeof(ListID), id) == true)
            {
                id++;
            }
            nbLists = (int)id;
            lists = new LocationList[nbLists];
            //
            foreach (LocationData.ListID thisListID in continentListIDs)
            {
                lists[(int)thisListID] = initialiseLocationList(thisListID);
            }
            //
            foreach (LocationData.ListID thisListID in loadFromFileListIDs)
            {
                lists[(int)thisListID] = initialiseLocationList(thisListID);
                // E.g. the capitals list reads "<title
                // location><dirName>/locationDataCapitals.csv".
                string filePath = StorageContainer.TitleLocation + dirName + "/locationData" + lists[(int)thisListID].filename + ".csv";
                // open file
                System.IO.StreamReader filestream;
                try
                {
                    filestream = new System.IO.StreamReader(filePath);
                }
                catch (Exception ex)
                {
                    throw new Exception("LocationData LOAD error open file " + filePath + " / " + ex.Message);
                }
                string line;
                int lineIndex = 1;
                // lineIndex counts from 1 and is used only in error messages.
                while ((line = filestream.ReadLine()) != null)
                {
                    string[] items = line.Split(separator);
                    // Every line, with none skipped, must have exactly the list's column count (7,
                    // or 8 for USA and UNESCO); the split happens on every comma and quotes are
                    // trimmed only afterwards.
                    if (items.Length != lists[(int)thisListID].loadFileItemsPerLine)
                    {
                        throw new Exception("LocationData LOAD error : incorrect Line #" + lineIndex + " , nbItems = " + items.Length + ", line = " + line);
                    }
                    string nameAsString = items[0].Trim(new char[] { '"' });
                    // Text fields become IDs through string.GetHashCode, so the same text in a run
                    // gives the same ID; Localization.getLocationName maps IDs back to text.
                    int nameAsStrID = nameAsString.GetHashCode();
                    string countryAsString = items[1].Trim(new char[] { '"' });
                    int countryAsStrID = countryAsString.GetHashCode();
                    string continentAsString = items[2].Trim(new char[] { '"' });
                    int continentStrID = continentAsString.GetHashCode();
                    // An empty name, country or continent breaks into the debugger, but the line
                    // is still loaded.
                    if (items[2].Trim(new char[] { '"' }) == "" || items[0].Trim(new char[] { '"' }) == "" || items[1].Trim(new char[] { '"' }) == "")
                    {
                        Debugger.Break();
                    }
                    // File values are negated into the game convention, so a file latitude of 48.5
                    // becomes -48.5, which convertAnglesDegToLatLong turns into N 48deg 30'.
                    float latitudeAngleDeg = -1f * Utils.ParseFloat(items[3]);
                    float longitudeAngleDeg = -1f * Utils.ParseFloat(items[4]);
                    int pop = Convert.ToInt32(items[5]);
                    string flagname = items[6].Trim(new char[] { '"' });
                    // cas special usa poutoutle monde est avec des provinces
                    int provinceAsStrID;
                    if (thisListID == ListID.USA)
                    {
                        // Only USA files carry a province column; other lists use -1, which
                        // ToString and LocationDescription.Compare treat as no province.
                        provinceAsStrID = items[7].Trim(new char[] { '"' }).GetHashCode();
                    }
                    else
                    {
                        provinceAsStrID = -1;
                    }
                    // cas unesco
                    int unescoRank;
                    Location.UnescoType unescoType;
                    if (thisListID == ListID.UNESCO)
                    {
                        // The eighth UNESCO column holds a rank and a type letter separated by a
                        // space; the rank must parse as an integer and the letter must be C, N or
                        // M, or parsing throws.
                        string[] unescoStrings = Utils.splitString(items[7].Trim(new char[] { '"' }), ' ', 2);
                        unescoRank = Int32.Parse(unescoStrings[0]);
                        unescoType = Location.UnescoTypeParse(unescoStrings[1]);
                    }
                    else
                    {
                        unescoRank = -1;
                        unescoType = Location.UnescoType.None;
                    }
                    int flagIndex = flagListAddItemAndReturnIndex(flagname);
                    // This constructor stores the angles as hemisphere, whole degrees and whole
                    // minutes, so seconds are truncated before the range test.
                    Location l = new Location(nameAsStrID, countryAsStrID, continentStrID, provinceAsStrID, flagname, pop, flagIndex, unescoRank, unescoType, latitudeAngleDeg, longitudeAngleDeg);
                    // Test if inside range
                    bool inSupportedRange = false;
                    try
                    {
                        // Compares the whole-degree latitude with
                        // GeoGame.Rotation.MaxRotationZDegres; places beyond it are logged and
                        // kept out of every list, the continent lists included.
                        inSupportedRange = (Math.Abs(l.latitudeDeg) <= GeoGame.Rotation.MaxRotationZDegres);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("test inSupportedRange failed, latitude = " + l.latitudeDeg + ", max = " + GeoGame.Rotation.MaxRotationZDegres + " parent error = " + e.Message);
                    }
                    if (inSupportedRange)
                    {
                        bool continuer = false;
                        if (thisListID == ListID.UNESCO)
                        {
                            // A UNESCO site within 40 miles of one already kept is skipped, so of
                            // two close sites the first in the file wins.
                            continuer = isUnescoDoublon(l);
                        }
                        if (continuer == false)
                        {
                            lists[(int)thisListID].list.Add(l);
                            if (thisListID == ListID.BIG_CITIES || thisListID == ListID.CAPITALS)
                            {
                                // in case of all list addinge the elemet in the right continant and update the lat/long range
                                addToListsByContinent(continentAsString, l, (int)thisListID);
                            }
                            else if (thisListID == ListID.USA)
                            {
                                // USA widens its own box with the raw file angles, while continent
                                // boxes get the minute-truncated values.
                                updateClampInfo(latitudeAngleDeg, longitudeAngleDeg, (int)thisListID);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("LocationData LOAD  : DROP (not in max rotZ) " + l.toString());
                    }
                    lineIndex++;
                }
                filestream.Close();
                // fin lecture
            }
            // Must follow all loading because it overrides bounds that the loaded places produced.
            finalizeClampInfo();
            // startup list = big cities
            this.currentList = ListID.BIG_CITIES;
        }
        /// <summary>
        /// Scans the kept UNESCO sites in order and stops at the first within 40 miles of l; each
        /// new site is checked against all earlier ones, so loading cost grows quadratically with
        /// the file.
        /// </summary>
        private bool isUnescoDoublon(Location l)
        {
            bool doublon = false;
            LocationData.LocationAnglesDeg newLocAngles = convertLatLongToAnglesDeg(l);
            int i = 0;
            double distance = 0.0;
            while (doublon == false && i < lists[(int)ListID.UNESCO].list.Count)
            {
                distance = estimateDistanceValueMiles(newLocAngles, convertLatLongToAnglesDeg(lists[(int)ListID.UNESCO].list[i]));
                doublon = (distance < 40.0);
                i++;
            }
            return doublon;
        }
        /// <summary>
        /// Returns the position of the first capital whose country ID matches, throwing if none
        /// does. The hash of "PALESTINE" maps to one past the last capital, the extra slot counted
        /// by getListCapitalsLength.
        /// </summary>
        private int findTextureCountryIndex(int countryStrID)
        {
            if (countryStrID == "PALESTINE".GetHashCode())
            {
                return lists[(int)ListID.CAPITALS].list.Count();
            }
            int index = 0;
            bool found = false;
            Location[] array = lists[(int)ListID.CAPITALS].list.ToArray();
            while (found == false && index < array.Length)
            {
                found = (array[index].country == countryStrID);
                if (found == false)
                {
                    index++;
                }
            }
            if (found == false)
            {
                throw new Exception("findTextureCountryIndex(" + countryStrID + ") not found");
            }
            return index;
        }
        /// <summary>
        /// Converts radian angles to degrees, then applies the degree test below.
        /// </summary>
        public bool isInsideClamp(float latitudeRadians, float longitudeRadians)
        {
            return isInsideClamp(new LocationData.LocationAnglesDeg(MathHelper.ToDegrees(latitudeRadians), MathHelper.ToDegrees(longitudeRadians)));
        }
        /// <summary>
        /// Tests an angle pair against the current list's box widened by Tolerance on every side;
        /// unclamped lists accept any pair.
        /// </summary>
        public bool isInsideClamp(LocationData.LocationAnglesDeg l)
        {
            float latitude = l.angleLat;
            float longitude = l.angleLong;
            if (lists[(int)currentList].clampInfo.isClamped == false)
            {
                return true;
            }
            ClampInfo clampInfo = lists[(int)currentList].clampInfo;
            if (latitude > (clampInfo.latMax + ClampInfo.Tolerance) || latitude < (clampInfo.latMin - ClampInfo.Tolerance))
            {
                return false;
            }
            if (clampInfo.isInsideLongitudeRange)
            {
                // Plain span: e.g. longMin -10 and longMax 30 accept longitudes strictly between
                // -15 and 35.
                return longitude < clampInfo.longMax + ClampInfo.Tolerance && longitude > clampInfo.longMin - ClampInfo.Tolerance;
            }
            // Wrap-around band: inside when past either edge of the excluded gap, with the gap
            // narrowed by Tolerance; e.g. longMin -20 and longMax 60 accept longitudes below -15
            // or above 55.
            return longitude > clampInfo.longMax - ClampInfo.Tolerance || longitude < clampInfo.longMin + ClampInfo.Tolerance;
        }
        public ClampInfo CurrentClamp
        {
            get
            {
                return lists[(int)currentList].clampInfo;
            }
        }
        /// <summary>
        /// Text summary of the current box, each bound formatted as "00.00", plus the shared
        /// tolerance.
        /// </summary>
        public string currentClampString()
        {
            if (lists[(int)currentList].clampInfo.isClamped == false)
            {
                return "no clamp";
            }
            ClampInfo clampInfo = lists[(int)currentList].clampInfo;
            return "clamp lati [ " + clampInfo.latMin.ToString("00.00") + " / " + clampInfo.latMax.ToString("00.00")
            + " ] longi [ " + clampInfo.longMin.ToString("00.00") + " / " + clampInfo.longMax.ToString("00.00")
            + " ] offset " + ClampInfo.Tolerance;
        }
        /// <summary>
        /// Maps the continent column text to its list, throwing on any other text, then adds the
        /// place there and widens that box unless an equal place (same name, country, continent and
        /// province IDs) is already present.
        /// </summary>
        private void addToListsByContinent(string continentString, Location l, int currentListIDBeingLoaded)
        {
            ListID continentID;
            switch (continentString)
            {
                case "AFRICA":
                    {
                        continentID = ListID.AFRICA;
                        break;
                    }
                case "ASIA":
                    {
                        continentID = ListID.ASIA;
                        break;
                    }
                case "EUROPA":
                    {
                        continentID = ListID.EUROPA;
                        break;
                    }
                case "NORTH_AMERICA":
                    {
                        continentID = ListID.NORTH_AMERICA;
                        break;
                    }
                case "SOUTH_AMERICA":
                    {
                        continentID = ListID.SOUTH_AMERICA;
                        break;
                    }
                case "OCEANIA":
                    {
                        continentID = ListID.OCEANIA;
                        break;
                    }
                default:
                    {
                        throw new Exception("addToListsByContinent(" + l.toString() + ") error unknown continent : " + continentString);
                    }
            }
            if (isAlreadyInList((int)continentID, l, currentListIDBeingLoaded) == false)
            {
                lists[(int)continentID].list.Add(l);
                // update les clamp
                float lati = l.getLatitudeAnglesDeg();
                float longi = l.getLongitudeAnglesDeg();
                // These angles are read back from the stored hemisphere, degrees and minutes, so
                // they carry the minute truncation done in the Location constructor.
                updateClampInfo(lati, longi, (int)continentID);
            }
        }
        /// <summary>
        /// Widens the list's box to include one place. Latitude always extends min and max; for a
        /// plain span longitude does too, while for a wrap-around box a negative longitude raises
        /// longMin and a non-negative one lowers longMax. Trace: a wrap-around box starts at
        /// -180/180; places at -100, 60 and -20 leave longMin -20 and longMax 60.
        /// </summary>
        private void updateClampInfo(float lati, float longi, int listCode)
        {
            if (lists[listCode].clampInfo.latMax < lati)
            {
                lists[listCode].clampInfo.latMax = lati;
            }
            if (lists[listCode].clampInfo.latMin > lati)
            {
                lists[listCode].clampInfo.latMin = lati;
            }
            if (lists[listCode].clampInfo.isInsideLongitudeRange)
            {
                if (lists[listCode].clampInfo.longMax < longi)
                {
                    lists[listCode].clampInfo.longMax = longi;
                }
                if (lists[listCode].clampInfo.longMin > longi)
                {
                    lists[listCode].clampInfo.longMin = longi;
                    return;
                }
            }
            else
            {
                if (longi < 0f)
                {
                    if (lists[listCode].clampInfo.longMin < longi)
                    {
                        lists[listCode].clampInfo.longMin = longi;
                        return;
                    }
                }
                else if (lists[listCode].clampInfo.longMax > longi)
                {
                    lists[listCode].clampInfo.longMax = longi;
                    return;
                }
            }
        }
        /// <summary>
        /// Linear search of list id for a place equal under LocationDescription.Compare; throws for
        /// an id past the last list.
        /// </summary>
        private bool isAlreadyInList(int id, Location l, int currentListIDBeingLoaded)
        {
            if (id > nbLists - 1)
            {
                throw new Exception("isAlreadyInList(" + id + ")");
            }
            bool found = false;
            int index = 0;
            int count = lists[id].list.Count;
            while (found == false && index < count)
            {
                Location test = lists[id].list[index];
                found = (LocationDescription.Compare(l.toDescription(), test.toDescription()));
                index++;
            }
            return found;
        }
        /// <summary>
        /// Maps "N", "S", "E" and "W" to Cardinalite; any other text is logged and treated as N.
        /// </summary>
        private static Cardinalite cardinaliteFromString(string s)
        {
            if (s.CompareTo("N") == 0)
            {
                return Cardinalite.N;
            }
            if (s.CompareTo("S") == 0)
            {
                return Cardinalite.S;
            }
            if (s.CompareTo("E") == 0)
            {
                return Cardinalite.E;
            }
            if (s.CompareTo("W") == 0)
            {
                return Cardinalite.W;
            }
            Console.WriteLine("Loading error : cardinalite " + s);
            return Cardinalite.N;
        }
        public Location getLocationRandom()
        {
            // Random.Next excludes its upper bound, so every index of the current list can be
            // drawn; on an empty list the lookup throws.
            return getLocationByIndex(this.random.Next(0, lists[(int)currentList].list.Count));
        }
        public Location getLocationByIndex(int i)
        {
            // Copies the list to an array on each call; i must lie in 0..Count-1.
            return lists[(int)currentList].list.ToArray()[i];
        }
        public int CurrentListLength()
        {
            return lists[(int)currentList].list.Count();
        }
        public string CurrentListName(Localization locales)
        {
            return locales.get(ListName_strID(currentList));
        }
        public string ListIconName(ListID id)
        {
            return lists[(int)id].iconName;
        }
        public int getListCapitalsLength()
        {
            // One more than the capital count, covering the extra index findTextureCountryIndex
            // gives to "PALESTINE".
            return lists[(int)ListID.CAPITALS].list.Count() + 1;
        }
        public static LocationData.LocationAnglesDeg convertLatLongToAnglesDeg(LocationLatLong loc)
        {
            return new LocationAnglesDeg(convertLatitudeToAnglesDeg(loc), convertLongitudeToAnglesDeg(loc));
        }
        /// <summary>
        /// Southern latitudes are positive and northern ones negative; minutes add as fractions of
        /// a degree, e.g. N 48deg 30' gives -48.5.
        /// </summary>
        public static float convertLatitudeToAnglesDeg(LocationLatLong loc)
        {
            float sign = 0f;
            if (loc.latitudeSens == Cardinalite.S)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
            }
            float angle = loc.latitudeDeg + (loc.latitudeMin / 60f);
            return sign * angle;
        }
        /// <summary>
        /// Western longitudes are positive and eastern ones negative; e.g. E 2deg 21' gives -2.35.
        /// </summary>
        public static float convertLongitudeToAnglesDeg(LocationLatLong loc)
        {
            float sign = 0f;
            if (loc.longitudeSens == Cardinalite.W)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
            }
            float angle = loc.longitudeDeg + (loc.longitudeMin / 60f);
            return sign * angle;
        }
        /// <summary>
        /// Inverse of the two conversions above: the sign picks the hemisphere (exactly 0 becomes N
        /// or E) and the magnitude splits into whole degrees and whole minutes.
        /// </summary>
        public static LocationData.LocationLatLong convertAnglesDegToLatLong(LocationData.LocationAnglesDeg locAngles)
        {
            LocationData.LocationLatLong locLatLong = new LocationData.LocationLatLong();
            if (locAngles.angleLat > 0f)
            {
                locLatLong.latitudeSens = Cardinalite.S;
            }
            else
            {
                locLatLong.latitudeSens = Cardinalite.N;
            }
            if (locAngles.angleLong > 0f)
            {
                locLatLong.longitudeSens = Cardinalite.W;
            }
            else
            {
                locLatLong.longitudeSens = Cardinalite.E;
            }
            float val = Math.Abs(locAngles.angleLat);
            locLatLong.latitudeDeg = (int)val;
            // Minutes are truncated, e.g. 48.99 becomes 48deg 59' (0.99 x 60 = 59.4), which
            // converts back to about 48.983.
            locLatLong.latitudeMin = (int)((val - (float)locLatLong.latitudeDeg) * 60.0f);
            val = Math.Abs(locAngles.angleLong);
            locLatLong.longitudeDeg = (int)val;
            locLatLong.longitudeMin = (int)((val - (float)locLatLong.longitudeDeg) * 60.0f);
            return locLatLong;
        }
        /// <summary>
        /// Great-circle distance by the spherical law of cosines with an earth radius of 3963
        /// miles. Flipping both sign conventions gives the same result, because only the product of
        /// latitude sines, latitude cosines and the cosine of the longitude difference appear.
        /// </summary>
        public static double estimateDistanceValueMiles(LocationData.LocationAnglesDeg a1, LocationData.LocationAnglesDeg a2)
        {
            double lat1 = MathHelper.ToRadians(a1.angleLat);
            double long1 = MathHelper.ToRadians(a1.angleLong);
            double lat2 = MathHelper.ToRadians(a2.angleLat);
            double long2 = MathHelper.ToRadians(a2.angleLong);
            // The cosine sum is capped at 1 so rounding on identical points cannot push Math.Acos
            // out of range; e.g. two points one degree of latitude apart on one meridian give
            // acos(cos 1deg) x 3963, about 69 miles.
            return 3963 * Math.Acos(Math.Min(1.0d, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(long2 - long1)));
        }
        public static string calculateDistanceString(double distanceMiles)
        {
            return "distance: " + distanceMiles.ToString("0") + " Miles";
        }
        public static bool isL1OnTheRightOfL2(LocationData.LocationLatLong l1, LocationData.LocationLatLong l2)
        {
            return false;
        }
        public List<LocationData.Location> debugGetList()
        {
            return lists[(int)currentList].list;
        }
        public List<LocationData.Location> debugGetListWithID(ListID id)
        {
            return lists[(int)id].list;
        }
        public int getLocationsCount()
        {
            return lists[(int)currentList].list.Count;
        }
        /// <summary>
        /// Steps cyclically from the index after previousIsland until a localized name contains
        /// "island" in any case, and returns that index. previousIsland itself is never tested, and
        /// the search throws once it wraps back without a match; on an empty list the modulo
        /// throws.
        /// </summary>
        public int debugGetNextIsland(int previousIsland, Localization locales)
        {
            int index = (previousIsland + 1) % getLocationsCount();
            bool found = false;
            while (!found && index != previousIsland)
            {
                found = locales.getLocationName(lists[(int)currentList].list[index].name).ToLower().Contains("island");
                if (!found)
                {
                    index = (index + 1) % getLocationsCount();
                }
            }
            if (!found)
            {
                throw new Exception("LocationData.debugGetNextIsland : not found");
            }
            return index;
        }
        /// <summary>
        /// Signed angle pair in degrees in the game convention: positive latitude is south,
        /// positive longitude is west.
        /// </summary>
        public class LocationAnglesDeg
        {
            public float angleLat;
            public float angleLong;
            public LocationAnglesDeg()
            {
            }
            public LocationAnglesDeg(float lati, float longi)
            {
                this.angleLat = lati;
                this.angleLong = longi;
            }
            public string toString()
            {
                return convertAnglesDegToLatLong(this).toString();
            }
            public string toStringAngles()
            {
                return "lat " + angleLat.ToString("0.00") + " long " + angleLong.ToString("0.00");
            }
        }
        public enum Cardinalite
        {
            N,
            S,
            E,
            W
        }
        /// <summary>
        /// Position as hemisphere letters with whole degrees and whole minutes; base of Location.
        /// </summary>
        public class LocationLatLong
        {
            public Cardinalite latitudeSens;
            public Cardinalite longitudeSens;
            public int latitudeDeg;
            public int latitudeMin;
            public int longitudeDeg;
            public int longitudeMin;
            public LocationLatLong()
            {
            }
            public LocationLatLong(Cardinalite latSens, int latDeg, int latMin, Cardinalite longSens, int longDeg, int longMin)
            {
                this.latitudeSens = latSens;
                this.longitudeSens = longSens;
                this.latitudeDeg = latDeg;
                this.latitudeMin = latMin;
                this.longitudeDeg = longDeg;
                this.longitudeMin = longMin;
            }
            public string toString()
            {
                // Formats like "N 48deg 30' / E 02deg 21'", padding degrees and minutes to two
                // digits.
                return latitudeSens + " " + latitudeDeg.ToString("00") + "deg " + latitudeMin.ToString("00") + "' / " + longitudeSens + " " + longitudeDeg.ToString("00") + "deg " + longitudeMin.ToString("00") + "'";
            }
            public float getLatitudeAnglesDeg()
            {
                return convertLatLongToAnglesDeg(this).angleLat;
            }
            public float getLongitudeAnglesDeg()
            {
                return convertLatLongToAnglesDeg(this).angleLong;
            }
        }
        /// <summary>
        /// Order matters: LoadContent counts members upward from CAPITALS, and each value is an
        /// index into lists.
        /// </summary>
        public enum ListID
        {
            CAPITALS,
            BIG_CITIES,
            UNESCO,
            USA,
            EUROPA,
            NORTH_AMERICA,
            SOUTH_AMERICA,
            ASIA,
            AFRICA,
            OCEANIA
        }
        /// <summary>
        /// One place: hashed name, country, continent and province IDs (province -1 when absent),
        /// flag data, population, and UNESCO rank and type (-1 and None outside UNESCO), with its
        /// position inherited from LocationLatLong.
        /// </summary>
        public class Location : LocationData.LocationLatLong
        {
            public enum UnescoType
            {
                Cultural,
                Natural,
                Mixed,
                None
            }
            public int name;
            public int province;
            public int country;
            public int continent;
            public string flagName;
            public int flagIndex;
            public int pop;
            public int unescoRank;
            public Location.UnescoType unescoType;
            public static Location.UnescoType UnescoTypeParse(string s)
            {
                if (s == "C")
                {
                    return Location.UnescoType.Cultural;
                }
                if (s == "N")
                {
                    return Location.UnescoType.Natural;
                }
                if (s == "M")
                {
                    return Location.UnescoType.Mixed;
                }
                throw new Exception("UnescoTypeParse error for " + s);
            }
            public Location(int name, int country, int continent, int province, string countryStringID_asString, string flagname, int pop, int flagIndex, int unescoRank, Location.UnescoType unescoType, LocationData.Cardinalite latSens, int latDeg, int latMin, LocationData.Cardinalite longSens, int longDeg, int longMin) : base(latSens, latDeg, latMin, longSens, longDeg, longMin)
            {
                this.unescoType = unescoType;
                this.unescoRank = unescoRank;
                this.province = province;
                this.flagIndex = flagIndex;
                this.pop = pop;
                this.flagName = flagname;
                this.name = name;
                this.country = country;
                this.continent = continent;
            }
            /// <summary>
            /// Used by LoadContent: converts the signed angles through convertAnglesDegToLatLong
            /// and copies each part into the inherited fields.
            /// </summary>
            public Location(int name, int country, int continent, int province, string flagname, int pop, int flagIndex, int unescoRank, Location.UnescoType unescoType, float latitudeAngleDegWithSign, float longitudeAngleDegWithSign)
            {
                this.unescoType = unescoType;
                this.unescoRank = unescoRank;
                this.province = province;
                this.flagIndex = flagIndex;
                this.pop = pop;
                this.flagName = flagname;
                this.name = name;
                this.country = country;
                this.continent = continent;
                LocationData.LocationLatLong convertTo = LocationData.convertAnglesDegToLatLong(new LocationAnglesDeg(latitudeAngleDegWithSign, longitudeAngleDegWithSign));
                latitudeSens = convertTo.latitudeSens;
                latitudeDeg = convertTo.latitudeDeg;
                latitudeMin = convertTo.latitudeMin;
                longitudeSens = convertTo.longitudeSens;
                longitudeDeg = convertTo.longitudeDeg;
                longitudeMin = convertTo.longitudeMin;
            }
            public Location()
            {
            }
            public override string ToString()
            {
                return toString();
            }
            /// <summary>
            /// Localized description; the province and population parts appear only when they are
            /// not -1, followed by the coordinates.
            /// </summary>
            public string ToString(Localization locales)
            {
                string text = locales.getLocationName(this.name) + " / " + locales.getLocationName(this.country) + " / " + locales.getLocationName(this.continent) + " / ";
                if (this.province != -1)
                {
                    text = text + locales.getLocationName(this.province) + " / ";
                }
                if (this.pop != -1)
                {
                    text = text + "Pop " + this.pop + " / ";
                }
                return text + toString();
            }
            public LocationDescription toDescription()
            {
                return new LocationDescription(name, country, continent, province);
            }

        }
        /// <summary>
        /// Identity key of a place made of its four hashed IDs; used to spot the same place
        /// reaching a continent list twice.
        /// </summary>
        public class LocationDescription
        {
            private int nameID;
            private int countryID;
            private int continentID;
            private int provinceID;
            public LocationDescription(int n, int cou, int con, int p)
            {
                this.nameID = n;
                this.countryID = cou;
                this.continentID = con;
                this.provinceID = p;
            }
            /// <summary>
            /// Equal when name, country and continent IDs match and the provinces are either both
            /// -1 or equal; a -1 province against a set one is never equal.
            /// </summary>
            public static bool Compare(LocationData.LocationDescription l1, LocationData.LocationDescription l2)
            {
                bool found = l1.nameID == l2.nameID && l1.countryID == l2.countryID && l1.continentID == l2.continentID;
                if (l1.provinceID != -1)
                {
                    if (l2.provinceID == -1)
                    {
                        return false;
                    }
                    else
                    {
                        return found && l1.provinceID == l2.provinceID;
                    }
                }
                else
                {
                    if (l2.provinceID == -1)
                    {
                        return found;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            public string toString(Localization locales)
            {
                string str = locales.getLocationName(this.nameID) + " / " + locales.getLocationName(this.countryID) + " / " + locales.getLocationName(this.continentID);
                if (this.provinceID != -1)
                {
                    str = str + " / " + locales.getLocationName(this.provinceID);
                }
                return str;
            }
        }
        public geo.UI.QuestionScreen.Type QuestionTypeCurrent
        {
            get
            {
                return QuestionTypeID(currentList);
            }
        }
        /// <summary>
        /// Question style per list: continents ask for the country; capitals, big cities and UNESCO
        /// sites ask for country and continent; USA asks for the province. Any other ID throws.
        /// </summary>
        public static UI.QuestionScreen.Type QuestionTypeID(LocationData.ListID id)
        {

            switch (id)
            {
                case LocationData.ListID.EUROPA:
                case LocationData.ListID.NORTH_AMERICA:
                case LocationData.ListID.SOUTH_AMERICA:
                case LocationData.ListID.ASIA:
                case LocationData.ListID.AFRICA:
                case LocationData.ListID.OCEANIA:
                    return UI.QuestionScreen.Type.NameCountry;
                case LocationData.ListID.CAPITALS:
                case LocationData.ListID.BIG_CITIES:
                case LocationData.ListID.UNESCO:
                    return UI.QuestionScreen.Type.NameCountryContinent;
                case LocationData.ListID.USA:
                    return UI.QuestionScreen.Type.NameProvince;
                default:
                    throw new Exception("not supported " + id);
            }
        }

    }
}
