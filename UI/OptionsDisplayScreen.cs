/*
 * Shows a menu of three value entries: units, borders on or off, and borders colour, each bound to
 * a settings callback on activation. Update copies the current settings back into the entries
 * every frame, so they show whatever the callbacks changed. Disable asks the game to save the
 * settings in the background when they need saving.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace geo.UI
{
    class OptionsDisplayScreen : MenuScreen
    {
        MenuEntryValue<bool> enable;
        MenuEntryValue<Color> color;
        MenuEntryValue<string> units;

        string messageEnable = "OPTIONS_BORDERS_ENABLE";
        string messageColor = "OPTIONS_BORDERS_COLOR";
        string messageUnits = "UNITS";

        public OptionsDisplayScreen(ScreenManager m)
            : base(m)
        {
            title = "OPTIONS_DISPLAY";
            this.ID = geo.UI.ScreenManager.GameScreenID.Borders;
            isMenuEntryWithValue = true;

            enable = new MenuEntryValue<bool>(ScreenManager.userData.settings.optionBordersActive, messageEnable);
            color = new MenuEntryValue<Color>(ScreenManager.userData.settings.currentBordersColor(), messageColor);
            // Units are shown as the text returned by the settings value's ToString.
            units = new MenuEntryValue<string>(
                ScreenManager.userData.settings.units.ToString(), messageUnits);

            enable.Activated += ScreenManager.userData.settings.switchBordersActiveCallBack;
            color.Activated += ScreenManager.userData.settings.switchBordersColorCallBack;
            units.Activated += ScreenManager.userData.settings.switchUnitsCallBack;

            // The menu lists units first, then borders on or off, then borders colour, whatever
            // the order the entries were built in.
            MenuEntries.Add(units);
            MenuEntries.Add(enable);
            MenuEntries.Add(color);

            overlayTypeX = OverlayTypeX.Center;
            overlayTypeY = OverlayTypeY.Center;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Refreshed after the base update so that a change made by an activation callback
            // shows in the same frame's values.
            enable.value = ScreenManager.userData.settings.optionBordersActive;
            color.value = ScreenManager.userData.settings.currentBordersColor();
            units.value = ScreenManager.userData.settings.units.ToString();
        }

        public override void Disable()
        {
            if (ScreenManager.gameCallBacks.SettingsRequireSaving)
                ScreenManager.gameCallBacks.backgroundLaunchSaveSettings();
            base.Disable();
        }
    }
}
