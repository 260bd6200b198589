/*
 * Shows a menu of two image entries, day and night, each drawn from its texture scaled by
 * imageRatio. Activating either one stores the matching SkinID in Value and sets the screen
 * manager's deferred new custom game flag, so whatever handles that flag can read the chosen skin
 * from Value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static geo.GeoGame.Planets;


namespace geo.UI
{
    class ChooseSkinScreen : MenuScreen
    {
        string messageDay = "DAY";
        string messageNight = "NIGHT";
        static float imageRatio = 0.25f;

        /// <summary>
        /// Holds the cast of Utils.Undefined.syst until an entry is activated, so a reader of Value
        /// can tell that no choice has been made yet.
        /// </summary>
        private SkinID value = (SkinID)(Utils.Undefined.syst); // undefined yet

        public SkinID Value
        {
            get { return this.value; }
        }

        
        public ChooseSkinScreen(ScreenManager m, Texture2D texDay, Texture2D texNight)
            : base(m)
        {
            title = "SCREEN_TITLE_CHOOSE_SKIN";

            ID = ScreenManager.GameScreenID.ChooseSkin;

            isMenuEntryWithValue = true;

            MenuEntryValue<EntryImage> dayEntry = new MenuEntryValue<EntryImage>(new EntryImage(texDay, imageRatio), messageDay);
            MenuEntryValue<EntryImage> nightEntry = new MenuEntryValue<EntryImage>(new EntryImage(texNight, imageRatio), messageNight);

            dayEntry.Activated += dayActivated;
            nightEntry.Activated += nightActivated;
            MenuEntries.Add(dayEntry);
            MenuEntries.Add(nightEntry);
            overlayTypeX = OverlayTypeX.Center;
            overlayTypeY = OverlayTypeY.Top;
        }
        void dayActivated(System.Object sender, System.EventArgs e)
        {
            this.value = SkinID.Day;
            // The new game is only flagged here, not started, and the skin is assigned first so it
            // is already in place when the flag is raised.
            ScreenManager.defferedNewCustomGame = true;
        }

        void nightActivated(System.Object sender, System.EventArgs e)
        {
            this.value = SkinID.Night;
            ScreenManager.defferedNewCustomGame = true;
        }
    }
}
