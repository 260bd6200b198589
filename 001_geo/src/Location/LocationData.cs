/*
 * Loads geographic locations from CSV files into ten lists indexed by ListID and answers questions
 * about whichever list is current. LoadContent must run before any query. It first creates the six
 * continent lists empty, then reads the capitals, big cities, USA and UNESCO files. Each row's
 * names become string hash ids, and a row is kept only if its latitude fits
 * GeoGame.Rotation.MaxRotationZDegres. Capitals and big cities are also copied, without
 * duplicates, into the matching continent list, and each copy grows that list's ClampInfo bounds;
 * the USA list grows its own bounds, and finalizeClampInfo then caps or widens some continent
 * bounds. Positions use signed degrees in which positive latitude is south and positive longitude
 * is west, and the static helpers convert them to and from degree-minute form.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System.Diagnostics;

using geo.UI;

namespace geo.Location
{
    public class LocationData
    {
        GeoGame game;
        /// <summary>
        /// Folder under StorageContainer.TitleLocation from which LoadContent reads the
        /// locationData CSV files.
        /// </summary>
        string dirName;

        /// <summary>
        /// Each value's number is its index into lists and also the int that switchList accepts;
        /// LoadContent counts the lists by stepping up from CAPITALS until a value is undefined, so
        /// the values must stay contiguous from zero.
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
            OCEANIA,
        }
        /// <summary>
        /// Selects the list that every current-list query reads; LoadContent leaves it at
        /// BIG_CITIES.
        /// </summary>
        ListID currentList;

        /// <summary>
        /// One entry per ListID, filled by LoadContent and null until then, so every accessor below
        /// needs LoadContent to have run first.
        /// </summary>
        LocationList[] lists;
        /// <summary>
        /// Number of ListID values (ten as the enum stands), computed in LoadContent; it is 0
        /// before that.
        /// </summary>
        int nbLists;

        public LocationData(GeoGame game, string dirName)
        {
            this.game = game;
            this.dirName = dirName;
        }

        public int getListNumber()
        {
            return nbLists;
        }

        public ListID currentListID()
        {
            return currentList;
        }

        /// <summary>
        /// Returns the localized name captured when the list was built; Localization is not queried
        /// again.
        /// </summary>
        public string ListName(ListID id)
        {
            return lists[(int)id].name;
        }


        /// <summary>
        /// Builds the empty descriptor for one list: localized name, CSV file suffix, icon,
        /// expected column count, camera start position and clamp settings. Continent lists have no
        /// file, because their entries come from capitals and big cities during loading. For an
        /// unclamped list, ClampInfo ignores isInsideLongitudeRange and ratioHauteurCamera. Any id
        /// without a case throws.
        /// </summary>
        private static LocationList initialiseLocationList(ListID id, Localization locales)
        {
            string name="", filename="", iconName="";
            bool loadFromFile = false, isClamped = true, isInsideLongitudeRange = false;
            LocationAnglesDeg startPos;
            float ratioHauteurCamera = 1.0f;
            // Exact number of comma-separated fields each CSV line must have; 8 adds a column at
            // index 7 (USA province, or UNESCO rank and type).
            int loadFileItemsPerLine = 0;

            switch (id)
            {
                case ListID.BIG_CITIES:
                    name = locales.get("BIG_CITIES_LIST_NAME");
                    filename = "DataUN";
                    loadFromFile = true;
                    iconName = "WORLD_BIG_CITIES";
                    isClamped = false;
                    startPos = new LocationAnglesDeg(0, 0);
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.CAPITALS:
                    name = locales.get("CAPITALS_LIST_NAME");
                    filename = "Capitals";
                    loadFromFile = true;
                    iconName = "CAPITALS";
                    isClamped = false;
                    startPos = new LocationAnglesDeg(0, 0);
                    loadFileItemsPerLine = 7;     
                    break;
                case ListID.USA:
                    name = locales.get("USA_LIST_NAME");
                    filename = "USA";
                    loadFromFile = true;
                    iconName = "USA";
                    
                    isClamped = true;
                    isInsideLongitudeRange = true;

                    // In this class's sign convention, (-40, 100) is 40 degrees north, 100 degrees
                    // west.
                    startPos = new LocationAnglesDeg(-40f, 100f);
                    // Stored in ClampInfo and returned by getClampHauteurCameraRatio while this
                    // list is current.
                    ratioHauteurCamera = 0.25f;
                    loadFileItemsPerLine = 8;
                    break;

                case ListID.AFRICA:
                    name = locales.get("AFRICA_LIST_NAME");
                    isClamped = true;
                    filename = "";
                    loadFromFile = false;
                    iconName = "AFRICA";
                    isInsideLongitudeRange = true;
                    startPos = new LocationAnglesDeg(-15f, -15f);
                    ratioHauteurCamera = 0.5f;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.ASIA:
                    name = locales.get("ASIA_LIST_NAME");
                    isClamped = true;
                    filename = "";
                    loadFromFile = false;
                    iconName = "ASIA";
                    isInsideLongitudeRange = false;
                    startPos = new LocationAnglesDeg(-30f, -90f);
                    ratioHauteurCamera = 0.6f;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.EUROPA:
                    name = locales.get("EUROPA_LIST_NAME");
                    filename = "";
                    loadFromFile = false;
                    iconName = "EUROPE";
                    isClamped = true;
                    isInsideLongitudeRange = true;
                    startPos = new LocationAnglesDeg(-45f, -10f);
                    ratioHauteurCamera = 0.15f;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.NORTH_AMERICA:
                    name = locales.get("NORTH_AMERICA_LIST_NAME");
                    filename = "";
                    loadFromFile = false;
                    iconName = "NORTH_AMERICA";
                    isClamped = true;
                    isInsideLongitudeRange = false;
                    startPos = new LocationAnglesDeg(-40f, 80f);
                    ratioHauteurCamera = 0.35f;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.SOUTH_AMERICA:
                    name = locales.get("SOUTH_AMERICA_LIST_NAME");
                    filename = "";
                    loadFromFile = false;
                    iconName = "SOUTH_AMERICA";
                    isClamped = true;
                    isInsideLongitudeRange = true;
                    startPos = new LocationAnglesDeg(5f, 60f);
                    ratioHauteurCamera = 0.35f;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.OCEANIA:
                    name = locales.get("OCEANIA_LIST_NAME");
                    filename = "";
                    loadFromFile = false;
                    iconName = "OCEANIA";
                    isClamped = true;
                    isInsideLongitudeRange = false;
                    startPos = new LocationAnglesDeg(20f, -135f);
                    ratioHauteurCamera = 0.35f;
                    loadFileItemsPerLine = 7;
                    break;
                case ListID.UNESCO:
                    name = locales.get("WORLD_HERITAGE_LIST_NAME");
                    filename = "Unesco";
                    loadFromFile = true;
                    iconName = "WORLD_HERITAGE";
                    // Because the list is unclamped, ClampInfo returns before storing the
                    // longitude mode set on the next line, and isInsideClamp accepts every
                    // position.
                    isClamped = false;
                    isInsideLongitudeRange = true;
                    startPos = new LocationAnglesDeg(0, 0);
                    loadFileItemsPerLine = 8;
                    break;
                default:
                    // Every current ListID has a case; throwing here also keeps startPos
                    // definitely assigned for the constructor call below.
                    throw new Exception("initialiseLocationList(" + id + ") : NOT IMPLEMENTED");;
            }
            return new LocationList(name, filename, loadFromFile, iconName, isClamped , isInsideLongitudeRange, loadFileItemsPerLine, startPos, ratioHauteurCamera);
        }

        /// <summary>
        /// Only indexes greater than nbLists are rejected; the int is cast straight to ListID, so
        /// callers must use the enum numbering.
        /// </summary>
        public void switchList(int index)
        {
            if (index > nbLists)
            {
                throw new Exception("switchList("+index+")");
            }
            currentList = (ListID)index;
        }

        /// <summary>
        /// Appends the number of loaded entries, e.g. a name followed by " (count 42)".
        /// </summary>
        public string ListNameAndCount(ListID id)
        {
            return ListName(id)+" (count "+lists[(int)id].list.Count+")";
        }

        /// <summary>
        /// Per-list state: locations in load order, display data, the CSV settings LoadContent
        /// uses, and the clamp bounds that grow as locations are added.
        /// </summary>
        class LocationList
        {
            public List<Location> list;
            public string name;
            public string filename;
            public bool loadFromFile;
            public string iconName;
            public ClampInfo clampInfo;
            public int loadFileItemsPerLine;
            public LocationAnglesDeg startPos;

            public LocationList(string name,string filename, bool loadFromFile, string iconName, bool isClamped , bool isInsideLongitudeRange, int loadFileItemsPerLine, LocationAnglesDeg startPos, float ratioHauteurCamera)
            {
                // Every list starts empty; only LoadContent fills it.
                this.loadFileItemsPerLine = loadFileItemsPerLine;
                this.name = name;
                this.filename = filename;
                this.loadFromFile = loadFromFile;
                this.iconName = iconName;
                list = new List<Location>();
                clampInfo = new ClampInfo(isClamped, isInsideLongitudeRange, ratioHauteurCamera);
                this.startPos = startPos;
            }
        }

        public LocationAnglesDeg getCurrentListStartPos()
        {
            // Signed degrees where the camera starts for the current list; (0, 0) for the
            // unclamped world lists.
            return lists[(int)currentList].startPos;
        }

        public bool isCurrentListClamped()
        {
            return lists[(int)currentList].clampInfo.isClamped;
        }

        /// <summary>
        /// Returns 0 for an unclamped list, because ClampInfo does not store the ratio then.
        /// </summary>
        public float getClampHauteurCameraRatio()
        {
            return lists[(int)currentList].clampInfo.ratioHauteurCamera;
        }

        /// <summary>
        /// Bounding area, in signed degrees, around the locations of a clamped list. In inside mode
        /// the allowed longitudes lie between longMin and longMax. In outside mode they lie beyond
        /// them, so the area wraps across the 180 meridian and the excluded band sits between
        /// longMin and longMax.
        /// </summary>
        public class ClampInfo
        {
            /// <summary>
            /// Margin in degrees that isInsideClamp applies on all four sides; it is static, so
            /// every list shares it, and currentClampString prints it.
            /// </summary>
            public static float Tolerance = 5;
            public bool isClamped;
            public float latMin, latMax, longMin, longMax;
            public float ratioHauteurCamera;
            public bool isInsideLongitudeRange;

            public ClampInfo(bool isClamped, bool isInsideLongitudeRange, float ratioHauteurCamera)
            {
                this.isClamped = isClamped;
                // For an unclamped list every other field keeps its default (false or 0),
                // ratioHauteurCamera included.
                if (!isClamped)
                {
                    return;
                }
                this.isInsideLongitudeRange = isInsideLongitudeRange;
                this.ratioHauteurCamera = ratioHauteurCamera;
                
                // The bounds start inverted (min 90, max -90), so the first updateClampInfo call
                // sets both to that location's latitude.
                latMin = 90;
                latMax = -90;
                if (isInsideLongitudeRange)
                {
                    // Inverted start as for latitude: the first location sets both longitude
                    // bounds.
                    longMin =180;
                    longMax =-180;
                }
                else
                {
                    // Outside mode starts with the whole range as the excluded band, and
                    // updateClampInfo narrows it toward zero from each side.
                    longMin =-180;
                    longMax =180;
                }
            }
        }

#region class loading
        /// <summary>
        /// Every comma splits a field, including commas inside quotes; quotes are only trimmed from
        /// the ends of the fields afterwards.
        /// </summary>
        static char separator = ',';

        /// <summary>
        /// Number of distinct flag names seen across all loaded files.
        /// </summary>
        public int getFlagListLength()
        {
            return flagList.Count();
        }

        /// <summary>
        /// Lists filled only from capital and big-city rows; they must exist before any file is
        /// read.
        /// </summary>
        static ListID[] continentListIDs = { ListID.AFRICA, ListID.ASIA, ListID.EUROPA, ListID.NORTH_AMERICA, ListID.SOUTH_AMERICA, ListID.OCEANIA };
        
        /// <summary>
        /// Read in this order, so capitals come before big cities. A city in both files therefore
        /// keeps the capital's Location in its continent list, because later equal descriptions are
        /// skipped.
        /// </summary>
        static ListID[] loadFromFileListIDs = { ListID.CAPITALS, ListID.BIG_CITIES, ListID.USA , ListID.UNESCO};

                
        /// <summary>
        /// Runs after all files are loaded and overrides some of the bounds that loading grew,
        /// using fixed limits in this class's convention (negative latitude north, positive
        /// longitude west). Setting latMin to -90 for Asia, North America and Europe stretches
        /// those areas up to the north pole. The other steps cap or widen a single bound each.
        /// </summary>
        private void finalizeClampInfo()
        {
            // Asia uses outside mode, where longMax stays 180 unless a positive longitude lowers
            // it. Capping it at 165 makes every longitude above 160 (165 minus Tolerance) count as
            // inside.
            if (lists[(int)ListID.ASIA].clampInfo.longMax > 165f)
            {
                lists[(int)ListID.ASIA].clampInfo.longMax = 165f;
            }
            lists[(int)ListID.ASIA].clampInfo.latMin = -90f;

            // Oceania is also in outside mode, so the same 165 cap adds longitudes above 160 to
            // its wrapped area.
            if (lists[(int)ListID.OCEANIA].clampInfo.longMax > 165f) 
            {
                lists[(int)ListID.OCEANIA].clampInfo.longMax = 165f;
            }

            // Raises latMax to at least 50, so the area reaches at least 50 degrees south.
            if (lists[(int)ListID.OCEANIA].clampInfo.latMax < 50f) 
            {
                lists[(int)ListID.OCEANIA].clampInfo.latMax = 50f;
            }

            // In outside mode, longitudes below longMin plus Tolerance are inside; raising longMin
            // to -112 makes everything below -107 count.
            if (lists[(int)ListID.OCEANIA].clampInfo.longMin < -112f) 
            {
                lists[(int)ListID.OCEANIA].clampInfo.longMin = -112f;
            }


            // North America is in outside mode: longMin of -170 admits longitudes below -165, and
            // a longMax of 52 (next step) admits those above 47.
            if (lists[(int)ListID.NORTH_AMERICA].clampInfo.longMin < -170f)
            {
                lists[(int)ListID.NORTH_AMERICA].clampInfo.longMin = -170f;
            }

            if (lists[(int)ListID.NORTH_AMERICA].clampInfo.longMax > 52f)
            {
                lists[(int)ListID.NORTH_AMERICA].clampInfo.longMax = 52f;
            }
            lists[(int)ListID.NORTH_AMERICA].clampInfo.latMin = -90f;

            if (lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMax < 57f)
            {
                lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMax = 57f;
            }

            // Makes the South America area reach at least 12.5 degrees north, and the latMax clamp
            // just above makes it reach at least 57 degrees south.
            if (lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMin > -12.5f)
            {
                lists[(int)ListID.SOUTH_AMERICA].clampInfo.latMin = -12.5f;
            }

            lists[(int)ListID.EUROPA].clampInfo.latMin = -90f;
        }

        /// <summary>
        /// Returns the index of flagname in flagList, appending the name first if it is absent, so
        /// equal names always share one index; e.g. adding "a", "b", "a" returns 0, 1, 0. Linear
        /// search.
        /// </summary>
        private int flagListAddItemAndReturnIndex(string flagname)
        {
            if (flagList == null)
            {
                throw new Exception("flagListAddItemAndReturnIndex(" + flagname + ") flagList == null");
            }
            int i = flagList.IndexOf(flagname);
            if (i == -1)
            {   
                    flagList.Add(flagname);
                    return (flagList.Count() - 1);
            }
            
            return i;
        }

        /// <summary>
        /// Created fresh by LoadContent; the order in which each name first appears fixes its
        /// index.
        /// </summary>
        private List<string> flagList = null;

        /// <summary>
        /// Fills every list from scratch. Each file line must have exactly the list's column count.
        /// The columns are: city, country, continent, latitude, longitude, population, flag, and
        /// for USA and UNESCO one more. Any malformed line, unreadable number or unknown continent
        /// throws and ends the load.
        /// </summary>
        public void LoadContent(Localization locales)
        {
            flagList = new List<string>();

            // Steps past the last defined ListID; with ten contiguous values from 0, the loop ends
            // at 10.
            ListID idLast = ListID.CAPITALS;
            while (Enum.IsDefined(typeof(ListID), idLast))
            {
                idLast++;
            }
            nbLists = (int)idLast;
              
            lists = new LocationList[nbLists];
            // Continent lists must exist before the file loop, because capital and big-city rows
            // are added to them as they are read.
            foreach (ListID id in continentListIDs)
            {
                lists[(int)id] = initialiseLocationList(id, locales);
            }

            string filename;
            StreamReader reader;
            string line;
            int lineNb;
            String[] items;
            int countryStrID, cityStrID, continentStrID, provinceStrID;
            float latitudeAngleDegWithSign, longitudeAngleDegWithSign;
            int population, flagIndex;
            string flagName;
            int usaProvinceStrID;
            int unescoRank;
            Location.UnescoType unescoType;
            string continent;

            foreach (ListID id in loadFromFileListIDs)
            {
                lists[(int)id] = initialiseLocationList(id, locales);
                
                // For CAPITALS this gives TitleLocation + dirName + "\locationDataCapitals.csv".
                filename = StorageContainer.TitleLocation + dirName + "\\locationData" + lists[(int)id].filename + ".csv";
                try
                {
                    reader = new StreamReader(filename);
                }
                catch (Exception e)
                {
                    // Rethrows with the full path, so a missing file is named in the error.
                    throw new Exception("LocationData LOAD error open file " + filename + " / " + e.Message);
                }
                lineNb = 1;
                while ((line = reader.ReadLine()) != null)
                {
                    items = line.Split(separator);
                    // A line with any other field count aborts the whole load, reporting the
                    // 1-based line number.
                    if (items.Length == lists[(int)id].loadFileItemsPerLine)
                    {
                        // Names are kept as string hash codes, not text. Equal text gives equal
                        // ids within a run, and Location and LocationDescription compare these
                        // ids.
                        countryStrID = items[1].Trim('"').GetHashCode();
                        cityStrID = items[0].Trim('"').GetHashCode();
                        continent = items[2].Trim('"');
                        continentStrID = continent.GetHashCode();

                        // An empty city, country or continent stops an attached debugger, but the
                        // row is still loaded.
                        if (items[2].Trim('"') == "" || items[0].Trim('"') == "" || items[1].Trim('"') == "")
                        {
                            Debugger.Break();
                        }

                        // Both coordinates are negated before use; the rest of the class reads
                        // positive latitude as south and positive longitude as west (see
                        // convertAnglesDegToLatLong).
                        latitudeAngleDegWithSign = -1 * Utils.ParseFloat(items[3]);
                        longitudeAngleDegWithSign = -1 * Utils.ParseFloat(items[4]);

                        population = Convert.ToInt32(items[5]);
                        flagName = items[6].Trim('"');
                        if (id == ListID.USA)
                        {
                            // Only USA rows carry a province, in column 7. Elsewhere it is -1,
                            // which Compare and ToString(Localization) read as "no province".
                            usaProvinceStrID = items[7].Trim('"').GetHashCode();
                        }
                        else
                        {
                            usaProvinceStrID = -1;
                        }
                        if (id == ListID.UNESCO)
                        {
                            // Column 7 of a UNESCO row is split in two at a space: the first part
                            // is parsed as the rank and the second as the type letter (C, N or M).
                            // Either parse failing throws.
                            string[] unescoStrings = Utils.splitString(items[7].Trim('"'), " ", 2);

                            unescoRank = int.Parse(unescoStrings[0]);
                            unescoType = Location.UnescoTypeParse(unescoStrings[1]);
                        }
                        else
                        {
                            unescoRank = -1;
                            unescoType = Location.UnescoType.None;
                        }

                        // Flag indexes are shared across all four files, so the same flag in
                        // capitals and big cities gets one index.
                        flagIndex = flagListAddItemAndReturnIndex(flagName);

                        // This constructor stores the position as whole degrees and minutes, so
                        // fractions of a minute are lost.
                        Location newLoc = new Location(cityStrID, countryStrID, continentStrID, usaProvinceStrID, flagName, population, flagIndex, unescoRank, unescoType, latitudeAngleDegWithSign, longitudeAngleDegWithSign);

                        bool isInRange = false;
                        try
                        {
                            // latitudeDeg holds the truncated absolute degrees, so a latitude of
                            // 60.9 is tested as 60.
                            isInRange =  Math.Abs(newLoc.latitudeDeg) <= GeoGame.Rotation.MaxRotationZDegres;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("test inSupportedRange failed, latitude = " + newLoc.latitudeDeg + ", max = " + GeoGame.Rotation.MaxRotationZDegres + " parent error = " + e.Message);
                        }
                        if (isInRange)
                        {
                            bool isDoublon = false;
                            // Only UNESCO rows are checked against nearby sites already kept; the
                            // other lists accept repeated positions.
                            if (id == ListID.UNESCO)
                            {
                                isDoublon = isUnescoDoublon(newLoc);
                            }

                            if (!isDoublon)
                            {
                                lists[(int)id].list.Add(newLoc);
                                // Capital and big-city rows also feed the continent lists, whose
                                // clamps grow there instead.
                                if (id == ListID.BIG_CITIES || id == ListID.CAPITALS)
                                {
                                    addToListsByContinent(continent, newLoc,(int)id);
                                }
                                else if (id == ListID.USA)
                                {
                                    // The USA clamp grows from the unrounded file angles, not from
                                    // the whole-minute values stored in newLoc.
                                    updateClampInfo(latitudeAngleDegWithSign, longitudeAngleDegWithSign, (int)id);
                                }
                            }
                        }
                        else
                        {
                            // A row whose latitude is out of range is logged and skipped, and
                            // loading continues.
                            Console.WriteLine("LocationData LOAD  : DROP (not in max rotZ) " + newLoc.toString());
                        }
                    }
                    else
                    {
                        throw new Exception("LocationData LOAD error : incorrect Line #" + lineNb + " , nbItems = " + items.Length + ", line = " + line);
                    }
                    lineNb++;
                }

                reader.Close();
                               
            }
            // Must come after all files are read, because it overrides bounds grown above.
            finalizeClampInfo();
            currentList = ListID.BIG_CITIES;
        }

        /// <summary>
        /// Compared with estimateDistanceValueMiles, so the limit is 20 miles.
        /// </summary>
        const int UNESCO_DIST_M_LIMIT = 20;

        /// <summary>
        /// Scans every UNESCO site kept so far and stops at the first one closer than the limit.
        /// Positions are compared at whole-minute precision. Loading N sites costs up to N*(N-1)/2
        /// distance calls.
        /// </summary>
        private bool isUnescoDoublon(Location l)
        {
            bool doublon = false;
            LocationAnglesDeg newLocAngles = LocationData.convertLatLongToAnglesDeg(l);
            int listcount = lists[(int)ListID.UNESCO].list.Count;
            int i=0;
            double dist = 0;
            while (!doublon && i < listcount)
            {
                //on compare les position pour eviter les doublons
                dist = estimateDistanceValueMiles(newLocAngles, convertLatLongToAnglesDeg(lists[(int)ListID.UNESCO].list[i]));
                doublon =  dist < UNESCO_DIST_M_LIMIT;                
                i++;
            }
            return doublon;
        }
        #endregion

        /// <summary>
        /// Returns the index of the first big city whose country id matches, so the result depends
        /// on the big cities' load order. The PALESTINE id maps to Count, one slot past the last
        /// entry. Any other country with no big city throws.
        /// </summary>
        private int findTextureCountryIndex(int countryStrID)
        {
            if (countryStrID == "PALESTINE".GetHashCode())
            {
                return lists[(int)ListID.BIG_CITIES].list.Count(); 
            }

            int index = 0;
            bool found = false;
            Location[] ls = lists[(int)ListID.BIG_CITIES].list.ToArray(); 

            while ((!found) && index < ls.Count()) 
            {
                found = ls[index].country == countryStrID;
                if (!found)
                {
                    index++;
                }
            }
            if (!found)
            {
                throw new Exception("findTextureCountryIndex(" + countryStrID+") not found");
            }
            return index;
        }

        
        /// <summary>
        /// Converts radians to degrees and defers to the degree overload.
        /// </summary>
        public bool isInsideClamp(float latitudeRadians, float longitudeRadians)
        {
            return isInsideClamp(new LocationData.LocationAnglesDeg(MathHelper.ToDegrees(latitudeRadians), MathHelper.ToDegrees(longitudeRadians)));
        }

        /// <summary>
        /// Latitude limits are inclusive once Tolerance is applied, while longitude limits are
        /// strict. Example, inside mode with longMin -10 and longMax 30: 34.9 passes and 35 fails.
        /// Outside mode with longMin -30 and longMax 180: a longitude passes if it is above 175 or
        /// below -25.
        /// </summary>
        public bool isInsideClamp(LocationAnglesDeg l)
        {
            float lat = l.angleLat;
            float lon = l.angleLong;

            // Unclamped lists accept every position.
            if (!lists[(int)currentList].clampInfo.isClamped)
            {
                return true;
            }

            ClampInfo clampInfo = lists[(int)currentList].clampInfo;

            if (lat > clampInfo.latMax + ClampInfo.Tolerance ||
                lat < clampInfo.latMin - ClampInfo.Tolerance)
            {
                return false;
            }

            if (clampInfo.isInsideLongitudeRange)
            {
                return lon < clampInfo.longMax + ClampInfo.Tolerance &&  lon > clampInfo.longMin - ClampInfo.Tolerance;

            }
            //else out side mode
            return lon > clampInfo.longMax - ClampInfo.Tolerance || lon < clampInfo.longMin + ClampInfo.Tolerance; ;
        }

        public ClampInfo CurrentClamp
        {
            // Returns the live object, so changes to its fields affect isInsideClamp right away.
            get { return lists[(int)currentList].clampInfo; }
        }

        /// <summary>
        /// Debug text such as "clamp lati [ -12.50 / 57.00 ] longi [ ... ] offset 5".
        /// </summary>
        public string currentClampString()
        {
            if (!lists[(int)currentList].clampInfo.isClamped)
            {
                return "no clamp";
            }
            ClampInfo ci = lists[(int)currentList].clampInfo;
            return "clamp lati [ " + ci.latMin.ToString("00.00") + " / " + ci.latMax.ToString("00.00") + " ] longi [ " + ci.longMin.ToString("00.00") + " / " + ci.longMax.ToString("00.00") + " ] offset " + ClampInfo.Tolerance;
        }

        /// <summary>
        /// Maps the continent text from the CSV to a continent list and adds the location unless an
        /// equal description is already there. Only new entries grow that list's clamp. Unknown
        /// text aborts LoadContent.
        /// </summary>
        private void addToListsByContinent(string continentString ,Location l, int currentListIDBeingLoaded)
        {
            int id;
            switch (continentString)
            {
                case "AFRICA": id = (int)ListID.AFRICA; break;
                case "ASIA": id = (int)ListID.ASIA; break;
                case "EUROPA": id = (int)ListID.EUROPA; break;
                case "NORTH_AMERICA": id = (int)ListID.NORTH_AMERICA; break;
                case "SOUTH_AMERICA": id = (int)ListID.SOUTH_AMERICA; break;
                case "OCEANIA": id = (int)ListID.OCEANIA; break;
                default: throw new Exception("addToListsByContinent(" + l.toString() + ") error unknown continent : " + continentString);
            }

            // Duplicates are judged by ids alone, not position, so a capital that is also a big
            // city is added once.
            if (!isAlreadyInList(id, l,currentListIDBeingLoaded))
            {   			
                lists[id].list.Add(l);
                // Rebuilt from the stored degrees and minutes, so these are whole-minute values.
                float latDegrees = l.getLatitudeAnglesDeg();
                float longDegrees = l.getLongitudeAnglesDeg();
                updateClampInfo(latDegrees, longDegrees, id);
            }
        }

        /// <summary>
        /// Inside mode widens the bounds to include the point. In outside mode a negative longitude
        /// raises longMin toward zero and a positive one lowers longMax; e.g. points at -30 and
        /// -150 leave longMin at -30 and longMax at 180.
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
                }                
            }
            else
            {
                // A longitude of exactly 0 takes the positive branch and can set longMax to 0.
                if (longi < 0)
                {
                    if (lists[listCode].clampInfo.longMin < longi)
                    {
                        lists[listCode].clampInfo.longMin = longi;
                    }
                }
                else
                {
                    if (lists[listCode].clampInfo.longMax > longi)
                    {
                        lists[listCode].clampInfo.longMax = longi;
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan comparing LocationDescriptions; throws for an id past the last list.
        /// </summary>
        private bool isAlreadyInList(int id, Location l, int currentListIDBeingLoaded)
        {
            if (id > (nbLists-1))
            {
                throw new Exception("isAlreadyInList("+id+")");
            }

            int listCount = lists[id].list.Count;
             
            bool found = false;
            int cnt = 0;
            LocationDescription lDescr = l.toDescription();
            while ((!found) && cnt < listCount)
            {
                Location current = lists[id].list[cnt];
                found = LocationDescription.Compare(lDescr, current.toDescription());
                cnt++;
            }
            return found;
        }

        /// <summary>
        /// Maps exactly "N", "S", "E" or "W"; any other text is logged and read as N.
        /// </summary>
        static private Cardinalite cardinaliteFromString(string s)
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

        Random random = new Random();

        /// <summary>
        /// Next's upper bound is exclusive, so the index runs from 0 to Count-1. An empty current
        /// list yields 0, and getLocationByIndex then throws.
        /// </summary>
        public Location getLocationRandom()
        {
            int index = random.Next(0, lists[(int)currentList].list.Count);
            return getLocationByIndex(index);
        }

        public Location getLocationByIndex(int i)
        {
            // ToArray copies the whole list on every call; an index outside 0..Count-1 throws.
            return lists[(int)currentList].list.ToArray()[i];
        }

        public int CurrentListLength()
        {
            return lists[(int)currentList].list.Count();
        }

        public string CurrentListName(Localization locales)
        {
            return ListName(currentList);
        }

        public string ListIconName(ListID id)
        {
            return lists[(int)id].iconName;
        }

        /// <summary>
        /// Returns one more than the number of loaded capitals.
        /// </summary>
        public int getListCapitalsLength()
        {
            return lists[(int)ListID.CAPITALS].list.Count()+1;
        }

#region class Location
        /// <summary>
        /// Degree-minute form: direction letters plus non-negative whole degrees and minutes. The
        /// sign lives only in the Cardinalite fields.
        /// </summary>
        public class LocationLatLong
        {
            public Cardinalite latitudeSens, longitudeSens;
            public int latitudeDeg, latitudeMin, longitudeDeg,longitudeMin;
            
            public LocationLatLong()
            {
            }

            public LocationLatLong(Cardinalite latSens, int latDeg, int latMin, Cardinalite longSens, int longDeg, int longMin)
            {
                latitudeSens = latSens;
                longitudeSens = longSens;
                latitudeDeg = latDeg;
                latitudeMin = latMin;
                longitudeDeg = longDeg;
                longitudeMin = longMin;
            }

            public string toString()
            {
                // Two-digit padded text, e.g. "N 48deg 51' / E 02deg 21'".
                return latitudeSens + " "+latitudeDeg.ToString("00") + "deg " + latitudeMin.ToString("00") + "' / " + longitudeSens + " " + longitudeDeg.ToString("00") + "deg " + longitudeMin.ToString("00") + "'";
            }

            public float getLatitudeAnglesDeg()
            {
                // Each getter converts both axes and keeps only one.
                return convertLatLongToAnglesDeg(this).angleLat;
            }

            public float getLongitudeAnglesDeg()
            {
                return convertLatLongToAnglesDeg(this).angleLong;
            }
        }

        /// <summary>
        /// A loaded entry: hash ids for city, country, continent and province (-1 when absent),
        /// flag name and index, population, UNESCO rank and type (-1 and None outside UNESCO), and
        /// the inherited degree-minute position.
        /// </summary>
        public class Location : LocationLatLong
        {
            public int name;
            public int province;
            public int country;
            public int continent;
            public string flagName;
            public int flagIndex;
            public int pop;
            public int unescoRank;
            public UnescoType unescoType;

            public enum UnescoType
            {
                Cultural,
                Natural,
                Mixed,
                None,
            }

            /// <summary>
            /// Accepts only the single letters C, N or M and throws for anything else.
            /// </summary>
            public static UnescoType UnescoTypeParse(string s)
            {
                if (s == "C")
                {
                    return UnescoType.Cultural;
                }
                if (s == "N")
                {
                    return UnescoType.Natural;
                }
                if (s == "M")
                {
                    return UnescoType.Mixed;
                }
                throw new Exception("UnescoTypeParse error for "+s);
            }


            /// <summary>
            /// Takes the position already in degree-minute form and passes it to the base class
            /// unchanged.
            /// </summary>
            public Location(int name, int country, int continent, int province, string countryStringID_asString, string flagname, int pop, int flagIndex, int unescoRank, UnescoType unescoType, Cardinalite latSens, int latDeg, int latMin, Cardinalite longSens, int longDeg, int longMin) :
                base(latSens, latDeg, latMin, longSens, longDeg, longMin)
            {
                this.unescoType = unescoType;
                this.unescoRank = unescoRank;
                this.province = province;
                this.flagIndex = flagIndex;
                this.pop = pop;
                flagName = flagname;
                this.name = name;
                this.country = country;
                this.continent = continent;
            }

            /// <summary>
            /// Takes signed degrees and stores them through convertAnglesDegToLatLong, copying its
            /// direction, degree and minute fields.
            /// </summary>
            public Location(int name, int country, int continent, int province, string flagname, int pop, int flagIndex, int unescoRank, UnescoType unescoType, float latitudeAngleDegWithSign, float longitudeAngleDegWithSign)
            {
                this.unescoType = unescoType;
                this.unescoRank = unescoRank;
                this.province = province;
                this.flagIndex = flagIndex;
                this.pop = pop;
                flagName = flagname;
                this.name = name;
                this.country = country;
                this.continent = continent;

                LocationLatLong locAngleDegToLatLong = LocationData.convertAnglesDegToLatLong(new LocationAnglesDeg(latitudeAngleDegWithSign, longitudeAngleDegWithSign));

                this.latitudeSens = locAngleDegToLatLong.latitudeSens;
                this.latitudeDeg = locAngleDegToLatLong.latitudeDeg;
                this.latitudeMin = locAngleDegToLatLong.latitudeMin;

                this.longitudeSens = locAngleDegToLatLong.longitudeSens;
                this.longitudeDeg = locAngleDegToLatLong.longitudeDeg;
                this.longitudeMin = locAngleDegToLatLong.longitudeMin;
            }

            public Location()
            {
            }

            public override string ToString()
            {
                // Returns only the position text, with no names.
                return toString();
            }

            /// <summary>
            /// Localized name, country and continent, then the province and the population only
            /// when each is not -1, then the position.
            /// </summary>
            public string ToString(Localization locales)
            {
                string text = locales.get(name) + " / " + locales.get(country) + " / " +  locales.get(continent)  + " / ";;
                if (province != -1)
                {
                    text += locales.get(province)  + " / ";
                }
                if (pop != -1)
                {
                    text += "Pop " + pop + " / ";
                }
                text += toString();
                return text;
            }
            public LocationDescription toDescription()
            {
                // Drops position, flag and population, so equality rests on the name ids alone.
                return new LocationDescription(name,country,continent,province);
            }
        }

        /// <summary>
        /// Signed degrees: positive latitude is south and positive longitude is west, as
        /// convertAnglesDegToLatLong reads them.
        /// </summary>
        public class LocationAnglesDeg
        {
            public float angleLat, angleLong;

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
                return "" + convertAnglesDegToLatLong(this).toString();
            }

            public string toStringAngles()
            {
                return "lat " + angleLat.ToString("0.00") + " long " + angleLong.ToString("0.00");
            }
        }

        /// <summary>
        /// Identity of a location by its hash ids, used for the duplicate check when filling
        /// continent lists.
        /// </summary>
        public class LocationDescription
        {
            private int nameID, countryID, continentID, provinceID;

            public LocationDescription(int n, int cou, int con, int p)
            {
                nameID = n;
                countryID = cou;
                continentID = con;
                provinceID = p;
            }

            /// <summary>
            /// Name, country and continent must match, and province must be -1 in both or set and
            /// equal in both. A city with province 5 never equals the same city with -1, whichever
            /// side is which.
            /// </summary>
            public static bool Compare(LocationDescription l1, LocationDescription l2)
            {
                bool compare = ( l1.nameID == l2.nameID &&
                    l1.countryID == l2.countryID &&
                    l1.continentID == l2.continentID
                    ); 
                if (l1.provinceID != -1)
                {
                    if (l2.provinceID == -1)
                    {
                        return false;
                    }
                    return compare && (l1.provinceID == l2.provinceID);

                }
                else
                {
                    if (l2.provinceID == -1)
                    {
                        return compare;
                    }
                    return false;
                }
            }

            public string toString(Localization locales)
            {
                string text = locales.get(nameID) + " / " + locales.get(countryID) + " / " + locales.get(continentID);
                if (provinceID != -1)
                {
                    text += " / " + locales.get(provinceID);
                }
                return text;
            }
        }

        public enum Cardinalite
        {
            N,
            S,
            E,
            W
        };
#endregion

#region class conversions
        /// <summary>
        /// Combines both axis conversions into signed degrees.
        /// </summary>
        public static LocationAnglesDeg convertLatLongToAnglesDeg(LocationLatLong loc)
        {
            return new LocationAnglesDeg(convertLatitudeToAnglesDeg(loc), convertLongitudeToAnglesDeg(loc));
        }

        /// <summary>
        /// S gives a positive result and any other letter a negative one; e.g. S 33deg 30' gives
        /// 33.5 and N 33deg 30' gives -33.5.
        /// </summary>
        public static float convertLatitudeToAnglesDeg(LocationLatLong loc)
        {
            float sens = 0, u;
            if (loc.latitudeSens == Cardinalite.S)
            {
                sens = 1f;
            }
            else
            {
                sens = -1f;
            }

            u = loc.latitudeDeg + ((float)loc.latitudeMin) / 60f;

            return sens * u;
        }

        public static float convertLongitudeToAnglesDeg(LocationLatLong loc)
        {
            float sens = 0, u;
            // W gives a positive result and any other letter a negative one; e.g. E 2deg 21' gives
            // -2.35.
            if (loc.longitudeSens == Cardinalite.W)
            {
                sens = 1f;
            }
            else
            {
                sens = -1f;
            }

            u = loc.longitudeDeg + ((float)loc.longitudeMin) / 60f;

            return sens * u;
        }

        /// <summary>
        /// Exactly zero maps to N or E. Degrees and minutes are truncated: 48.86 gives 48 degrees
        /// and (0.86 × 60 = 51.6) 51 minutes, so converting back yields 48.85.
        /// </summary>
        public static LocationLatLong convertAnglesDegToLatLong(LocationAnglesDeg locAngles)
        {
            LocationLatLong locLatLong = new LocationLatLong();
            if (locAngles.angleLat > 0)
            {
                locLatLong.latitudeSens = Cardinalite.S;
            }
            else
            {
                locLatLong.latitudeSens = Cardinalite.N;
            }
            if (locAngles.angleLong > 0)
            {
                locLatLong.longitudeSens = Cardinalite.W;
            }
            else
            {
                locLatLong.longitudeSens = Cardinalite.E;
            }
            float u;
            u = Math.Abs(locAngles.angleLat);
            locLatLong.latitudeDeg = (int)u;
            locLatLong.latitudeMin = (int)((u - locLatLong.latitudeDeg)*60f);

            u = Math.Abs(locAngles.angleLong);
            locLatLong.longitudeDeg = (int)u;
            locLatLong.longitudeMin = (int)((u - locLatLong.longitudeDeg) * 60f);
            return locLatLong;
        }
        
        //3963 is the radius of the earth in miles
        public static double estimateDistanceValueMiles( LocationAnglesDeg a1, LocationAnglesDeg a2)
        {
            // Great-circle distance by the spherical law of cosines, taking signed degrees and
            // converting them to radians first.
            double lat1, lon1, lat2, lon2;
            lat1 = MathHelper.ToRadians(a1.angleLat);
            lon1 = MathHelper.ToRadians(a1.angleLong);
            lat2 = MathHelper.ToRadians(a2.angleLat);
            lon2 = MathHelper.ToRadians(a2.angleLong);

            // Math.Min caps rounding just above 1, which would make Acos return NaN for two equal
            // points; such points give 0.
            return 3963 * Math.Acos(Math.Min(1.0d,
				Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1)
				));
        }

        public static string calculateDistanceString(double distanceMiles)
        {
            // Rounds to whole miles: 12.6 gives "distance: 13 Miles".
            return "distance: " + distanceMiles.ToString("0") + " Miles";
        }

        //is the object with pos l1 is on the right of l2
        public static bool isL1OnTheRightOfL2(LocationLatLong l1, LocationLatLong l2)
        {
            return false;
        }
#endregion
        public List<Location> debugGetList()
        {
                // Returns the list object itself, so changes made through it alter the loaded
                // data.
                return lists[(int)currentList].list;
        }

        public List<Location> debugGetListWithID(ListID id)
        {
            return lists[(int)id].list;
        }

        public int getLocationsCount()
        {
            return lists[(int)currentList].list.Count();
        }

        /// <summary>
        /// Searches forward from the entry after previousIsland, wrapping at the end, for a
        /// localized name containing "island" in any case. previousIsland itself is not tested
        /// again, and if no entry matches the method throws.
        /// </summary>
        public int debugGetNextIsland(int previousIsland, Localization locales)
        {
            int i = (previousIsland + 1) % getLocationsCount();

            bool found = false;
            while (!found && (i != previousIsland))
            {
                found = locales.get(lists[(int)currentList].list[i].name).ToLower().Contains("island");
                if (!found)
                {
                    i = (i + 1) % getLocationsCount();
                }
            }
            if (!found)
            {
                throw new Exception("LocationData.debugGetNextIsland : not found");
            }
            return i;
        }

        /// <summary>
        /// Builds the text naming the location to find. USA shows province and country, UNESCO puts
        /// the rank before name, country and continent, and every other list shows name, country
        /// and continent.
        /// </summary>
        public string computeLocationToFindDescription(Localization locales, LocationData.Location locationToFind)
        {
            string s;
            if (currentListID() == LocationData.ListID.USA)
            {
                s = locales.get(locationToFind.name) + " / " + locales.get(locationToFind.province) + " / " + locales.get(locationToFind.country); ;
            }
            else if (currentListID() == LocationData.ListID.UNESCO)
            {
                s = locationToFind.unescoRank + " " + locales.get(locationToFind.name) + " / " + locales.get(locationToFind.country) + " / " + locales.get(locationToFind.continent);
            }
            else
            {
                s = locales.get(locationToFind.name) + " / " + locales.get(locationToFind.country) + " / " + locales.get(locationToFind.continent);
            }

            return s;
        }

        /// <summary>
        /// Continent lists ask for a country, world lists for a country and continent, and USA for
        /// a province; any other value throws.
        /// </summary>
        public QuestionScreen.Type QuestionType
        {
            get
            {
                switch (currentList)
                {
                    case ListID.EUROPA:
                    case ListID.NORTH_AMERICA:
                    case ListID.SOUTH_AMERICA:
                    case ListID.ASIA:
                    case ListID.AFRICA:
                    case ListID.OCEANIA:
                        return QuestionScreen.Type.NameCountry;

                    case ListID.CAPITALS:
                    case ListID.BIG_CITIES:
                    case ListID.UNESCO:
                        return QuestionScreen.Type.NameCountryContinent;

                    case ListID.USA:
                        return QuestionScreen.Type.NameProvince;

                    default:
                        throw new Exception("not supported " + currentList);
                }
            }
        }
    }
}
