/*
 * Shows a menu with two image entries, one for each planet skin, and records which one was
 * activated. Either activation handler stores its SkinID in value and sets
 * ScreenManager.defferedNewCustomGame. The flag is the same for both entries, so Value is the only
 * thing that tells the two choices apart.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    internal class ChooseSkinScreen : MenuScreen
    {
        public GeoGame.Planets.SkinID Value { get { return value; } }

        /// <summary>
        /// Each image's height is this fraction of the viewport height, applied when the entry
        /// measures itself; a 720-pixel viewport gives 180-pixel images.
        /// </summary>
        static float imageRatio = 0.25F;

        /// <summary>
        /// Entry captions; they pass through Localization.get when the entries resolve their
        /// strings.
        /// </summary>
        string messageDay = "DAY";
        string messageNight = "NIGHT";

        /// <summary>
        /// Stays undefined until an entry is activated, so readers should check Value before using it.
        /// </summary>
        GeoGame.Planets.SkinID value = (GeoGame.Planets.SkinID)(Utils.Undefined.syst);

        public ChooseSkinScreen(ScreenManager m, Texture2D texDay, Texture2D texNight) : base(m)
        {
            title = "SCREEN_TITLE_CHOOSE_SKIN";
            ID = geo.UI.ScreenManager.GameScreenID.ChooseSkin;
            isMenuEntryWithValue = true;

            MenuEntryValue<EntryImage> dayEntry = new MenuEntryValue<EntryImage>(new EntryImage(texDay, imageRatio), messageDay);
            MenuEntryValue<EntryImage> nightEntry = new MenuEntryValue<EntryImage>(new EntryImage(texNight, imageRatio), messageNight);

            dayEntry.Activated += new EventHandler<EventArgs>(dayActivated);
            nightEntry.Activated += new EventHandler<EventArgs>(nightActivated);

            MenuEntries.Add(dayEntry);
            MenuEntries.Add(nightEntry);

            overlayTypeX = OverlayTypeX.Center;
            overlayTypeY = OverlayTypeY.Center;
        }

        void dayActivated(object sender, EventArgs e)
        {
            value = GeoGame.Planets.SkinID.Day;
            ScreenManager.defferedNewCustomGame = true;
        }

        void nightActivated(object sender, EventArgs e)
        {
            value = GeoGame.Planets.SkinID.Night;
            ScreenManager.defferedNewCustomGame = true;
        }
    }
}
