/*
 * A settings menu with three entries; each entry's callback gives focus to a sub-screen by its
 * screen ID.
 */
using System;
using Microsoft.Xna.Framework;

namespace geo.UI
{
    class OptionsScreen : MenuScreen
    {
        public OptionsScreen(ScreenManager m)
            : base(m)
        {
            this.title = "SETTINGS";
            this.ID = ScreenManager.GameScreenID.Options;
            MenuEntry Sensitivity = new MenuEntry("SENSITIVITY");
            MenuEntry Controls = new MenuEntry("OPTIONS_CONTROLS");
            // Labelled OPTIONS_DISPLAY but opens the screen registered under the Borders ID, which
            // is the ID OptionsDisplayScreen sets.
            MenuEntry Borders = new MenuEntry("OPTIONS_DISPLAY");
            Sensitivity.Activated += this.callBackSensitivity;
            Controls.Activated += this.callBackControls;
            Borders.Activated += this.callBackBorders;
            this.MenuEntries.Add(Sensitivity);
            this.MenuEntries.Add(Controls);
            this.MenuEntries.Add(Borders);
            // Only the vertical overlay placement is set here.
            this.overlayTypeY = MenuScreen.OverlayTypeY.Center;
        }
        private void callBackSensitivity(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.Sensitivity);
        }
        private void callBackControls(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.Controls);
        }
        private void callBackBorders(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.Borders);
        }
    }
}
