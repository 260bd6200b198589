/*
 * A menu of three value entries, for units, whether borders are enabled, and border colour, each
 * showing the current setting. Activating an entry invokes a callback on the user settings. Update
 * copies the settings back into the entries each frame, so the displayed values follow whatever
 * the callbacks changed. On Disable, a background save is launched if the settings report that
 * they need saving.
 */
using Microsoft.Xna.Framework;

namespace geo.UI
{
    class OptionsDisplayScreen : MenuScreen
    {
        MenuEntryValue<bool> enable;
        MenuEntryValue<Microsoft.Xna.Framework.Graphics.Color> color;
        MenuEntryValue<string> units;
        string messageEnable = "OPTIONS_BORDERS_ENABLE";
        string messageColor = "OPTIONS_BORDERS_COLOR";
        string messageUnits = "UNITS";
        public OptionsDisplayScreen(ScreenManager m)
            : base(m)
        {
            this.title = "OPTIONS_DISPLAY";
            this.ID = ScreenManager.GameScreenID.Borders;
            // Marks the entries as showing a value next to their label.
            this.isMenuEntryWithValue = true;
            this.enable = new MenuEntryValue<bool>(ScreenManager.userData.settings.optionBordersActive, messageEnable);
            this.color = new MenuEntryValue<Microsoft.Xna.Framework.Graphics.Color>(ScreenManager.userData.settings.currentBordersColor(), messageColor);
            this.units = new MenuEntryValue<string>(ScreenManager.userData.settings.units.ToString(), messageUnits);
            this.enable.Activated += ScreenManager.userData.settings.switchBordersActiveCallBack;
            this.color.Activated += ScreenManager.userData.settings.switchBordersColorCallBack;
            this.units.Activated += ScreenManager.userData.settings.switchUnitsCallBack;
            // Order of adding sets the menu order: units, then enable, then colour.
            this.MenuEntries.Add(this.units);
            this.MenuEntries.Add(this.enable);
            this.MenuEntries.Add(this.color);
            this.overlayTypeX = MenuScreen.OverlayTypeX.Center;
            this.overlayTypeY = MenuScreen.OverlayTypeY.Center;

        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Refreshed every frame because the callbacks change the settings, not the entries.
            this.enable.value = ScreenManager.userData.settings.optionBordersActive;
            this.color.value = ScreenManager.userData.settings.currentBordersColor();            
            this.units.value = ScreenManager.userData.settings.units.ToString();            
        }
        public override void Disable()
        {
            // Saves only when a setting changed, before the base disable runs.
            if (ScreenManager.gameCallBacks.SettingsRequireSaving)
            {
                ScreenManager.gameCallBacks.backgroundLaunchSaveSettings();
            }
            base.Disable();
        }
	}
}
