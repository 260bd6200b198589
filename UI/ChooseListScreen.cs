/*
 * Builds a scrolling menu with one entry per location list, each shown as an image plus a
 * localized name, and records the chosen list before giving focus to the ChooseSkin screen. The
 * constructor fills allEntries with every defined ListID from CAPITALS upward, then copies the
 * first nbItemsByScreen of them into the base MenuEntries, which holds only the visible window.
 * HandleInput moves the selection inside that window, and at the top or bottom row it slides the
 * window by one entry through visiblePartStart. Update recomputes the canScrollUp and
 * canScrollDown flags each frame, and Value exposes the last choice.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using geo.Location;

namespace geo.UI
{
    /**
    Screen to choose a list of locations : capitals, cities...
    */
    class ChooseListScreen : MenuScreen
    {
        /// <summary>
        /// Scale given to every EntryImage; it is static, so all instances of this screen share it.
        /// </summary>
        static float imageRatio= 0.1f;

        /// <summary>
        /// Holds every list entry in ListID order, while MenuEntries holds only the visible slice,
        /// so indices here are absolute and selectedEntry is relative to the window.
        /// </summary>
        List<MenuEntry>      allEntries = new List<MenuEntry>();

        /// <summary>
        /// Holds the enum's default value until an entry is activated.
        /// </summary>
        LocationData.ListID value;
        public LocationData.ListID Value
        {
            get { return value; }
        }
        /// <summary>
        /// Index in allEntries of the first visible entry, so the window shows
        /// allEntries[visiblePartStart] up to allEntries[visiblePartStart + nbItemsByScreen - 1].
        /// </summary>
        int visiblePartStart;

        public ChooseListScreen(ScreenManager m,
                                LocationData locData,
                                Texture2D[] texList,
                                Localization locales)
            : base(m)
        {
            title                  = "SCREEN_TITLE_CHOOSE_LIST";

            ID                     = ScreenManager.GameScreenID.ChooseList;
            hasScrolling           = true;
            nbItemsByScreen        = 4;
            isMenuEntryWithValue   = true;
            visiblePartStart       = 0;
            overlayTypeX           = OverlayTypeX.Center;
            overlayTypeY           = OverlayTypeY.Center;

            // Counts upward from CAPITALS and stops at the first undefined value, so the enum
            // values must be contiguous, or the loop ends early. texList is indexed by each id's
            // integer value, so it needs an element for every id.
            for(LocationData.ListID id = LocationData.ListID.CAPITALS; Enum.IsDefined(typeof(LocationData.ListID), id); id++)
            {
                int i = (int)id;
                MenuEntryValue<EntryImage> entry = new MenuEntryValue<EntryImage>(new EntryImage(texList[i], imageRatio),
                                                                                  locData.ListName_strID(id));

                // A defined id with no case here throws, so a new list value needs both a case and
                // a handler.
                switch(id)
                {
                    case LocationData.ListID.CAPITALS:      entry.Activated += chooseCAPITALS;               break;
                    case LocationData.ListID.BIG_CITIES:    entry.Activated += chooseBIG_CITIES;             break;
                    case LocationData.ListID.USA:           entry.Activated += chooseUSA;                    break;
                    case LocationData.ListID.EUROPA:        entry.Activated += chooseEUROPA;                 break;
                    case LocationData.ListID.NORTH_AMERICA: entry.Activated += chooseNORTH_AMERICA;          break;
                    case LocationData.ListID.ASIA:          entry.Activated += chooseASIA;                   break;
                    case LocationData.ListID.SOUTH_AMERICA: entry.Activated += chooseSOUTH_AMERICA;          break;
                    case LocationData.ListID.AFRICA:        entry.Activated += chooseAFRICA;                 break;
                    case LocationData.ListID.OCEANIA:       entry.Activated += chooseOCEANIA;                break;
                    case LocationData.ListID.UNESCO:        entry.Activated += chooseUNESCO;                 break;

                    default: throw new Exception("unknown id " + id);
                }

                allEntries.Add(entry);
            }

            // With visiblePartStart at 0 this copies entries 0 to 3, so allEntries must hold at
            // least nbItemsByScreen entries or the indexer throws.
            for(int i = visiblePartStart; i < nbItemsByScreen; i++)
            {
                MenuEntries.Add(allEntries[i]);
            }
        }
        ////////////////////////////////////////////////////////////////////////
        /////////////////////////////////////////////////////////////////////////
        private void chooseCAPITALS(Object sender, EventArgs e)
        {
            // Every handler stores its list in value before switching focus, so the ChooseSkin
            // screen can read Value as soon as it takes over.
            value= LocationData.ListID.CAPITALS;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseBIG_CITIES(Object sender, EventArgs e)
        {
            value= LocationData.ListID.BIG_CITIES;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseUSA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.USA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseEUROPA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.EUROPA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseNORTH_AMERICA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.NORTH_AMERICA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseASIA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.ASIA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseSOUTH_AMERICA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.SOUTH_AMERICA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseAFRICA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.AFRICA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseOCEANIA(Object sender, EventArgs e)
        {
            value= LocationData.ListID.OCEANIA;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }

        ////////////////////////////////////////////////////////////////////////
        private void chooseUNESCO(Object sender, EventArgs e)
        {
            value= LocationData.ListID.UNESCO;
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
        }


        ////////////////////////////////////////////////////////////////////
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Example: with 10 lists and 4 per screen, scrolling down stays allowed while
            // visiblePartStart is below 6, so the last window starts at 6 and shows entries 6 to
            // 9.
            canScrollDown = (visiblePartStart+ nbItemsByScreen) < allEntries.Count;
            canScrollUp   = visiblePartStart > 0;
        }

        public override void HandleInput(Input.Action action)
        {
            // Only activate and back reach the base class, because up and down are handled below
            // with window scrolling.
            if((action == Input.Action.ACTIVATE) || (action == Input.Action.MENU_BACK))
            {
                base.HandleInput(action);
            }

            if(action == Input.Action.MENU_DOWN)
            {
                // On the bottom row, down scrolls instead of moving the cursor: the first visible
                // entry is dropped and the next one appended, so selectedEntry stays on the bottom
                // row, which now shows the new entry. At the end of the list nothing happens.
                if(selectedEntry == (nbItemsByScreen - 1))
                {
                    if(canScrollDown)
                    {
                        MenuEntries.RemoveAt(0);
                        MenuEntries.Add(allEntries[visiblePartStart+ nbItemsByScreen]);
                        visiblePartStart++;
                    }
                }
                else
                {
                    // This runs only below the bottom row, so the modulo never wraps, and the
                    // result is selectedEntry + 1.
                    selectedEntry = (selectedEntry + 1) % nbItemsByScreen;
                }
            }

            if(action == Input.Action.MENU_UP)
            {
                // Mirrors the down case: on the top row, the last visible entry is removed and
                // allEntries[visiblePartStart - 1] is inserted at the front, which keeps the
                // window at nbItemsByScreen entries.
                if(selectedEntry == 0)
                {
                    if(canScrollUp)
                    {
                        MenuEntries.RemoveAt(nbItemsByScreen -1);
                        MenuEntries.Insert(0, allEntries[visiblePartStart-1]);
                        visiblePartStart--;
                    }
                }
                else
                {
                    selectedEntry--;
                }
            }
        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);

            foreach(MenuEntry entry in allEntries)
            {
                // Entries outside the visible window are resolved here, so an entry scrolled in
                // later already has localized text. Entries in MenuEntries are skipped and left to
                // the base call.
                if(!MenuEntries.Contains(entry)) entry.resolveStrings(locales);
            }
        }
    }
}
