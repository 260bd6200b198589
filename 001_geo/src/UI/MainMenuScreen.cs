/*
 * Main menu shown as a centered overlay, whose title switches between the localized game name and
 * pause text. The constructor builds six entries, wires each to a handler and adds them to the
 * menu, while the back-to-game entry is created and wired but kept out of the list. Most handlers
 * hand focus to another screen by ID through ScreenManager. The others set a deferred challenge
 * flag, pick between a confirmation and the list screen by game state, toggle pause, or exit.
 * setPause keeps the title and its horizontal position in step with the pause state.
 */
namespace geo.UI
{
    #region Using Statements

    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    #endregion

    /// <summary>
    /// This is a main menu screen. It is a subclass of <see cref="ScreenManager.MenuScreen"/>
    /// that simply provides it with the items that will composed the menu.
    /// This screen is the root screen from which the other screens are given focus.
    /// It supports dynamic title string changing during the game for the "Pause" title variation.
    /// </summary>
    public class MainMenuScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Both titles start as localization keys and hold display text only after resolveStrings
        /// has run.
        /// </summary>
        private string titleGameName = "GAME_NAME";
        private string titlePause = "PAUSE";

        private MenuEntry backToGame;

        /// <summary>
        /// Last state applied by setPause; it starts unpaused, matching the game-name title the
        /// constructor sets.
        /// </summary>
        private bool previousPauseState = false;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainMenuScreen(ScreenManager m) : base(m)
        {
            title = titleGameName;
            this.ID = ScreenManager.GameScreenID.MainMenu;

            // Create our menu entries.
            MenuEntry playChallengeMenuEntry = new MenuEntry("START_CHALLENGE");
            MenuEntry playCustomGameMenuEntry = new MenuEntry("START_CUSTOM_GAME");
            MenuEntry optionsMenuEntry = new MenuEntry("SETTINGS");
            MenuEntry scoresEntry = new MenuEntry("HIGH_SCORES");
            MenuEntry creditsEntry = new MenuEntry("ABOUT");
            MenuEntry exitMenuEntry = new MenuEntry("EXIT");
            backToGame = new MenuEntry("BACK_TO_GAME");

            // Hook up menu event handlers.
            playChallengeMenuEntry.Activated += PlayChallengeActivated;
            playCustomGameMenuEntry.Activated += PlayCustomGameMenuEntryActivated;
            optionsMenuEntry.Activated += OptionsMenuEntryActivated;
            scoresEntry.Activated += HighScoresMenuEntryActivated;
            creditsEntry.Activated += callBackCredits;
            exitMenuEntry.Activated += ExitEntryActivated;
            backToGame.Activated += backToGameActivated;

            // Add entries to the menu.
            MenuEntries.Add(playChallengeMenuEntry);
            MenuEntries.Add(playCustomGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(scoresEntry);
            MenuEntries.Add(creditsEntry);
            MenuEntries.Add(exitMenuEntry);

            overlayTypeY = OverlayTypeY.Center;

        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            titleGameName = locales.get(titleGameName);
            titlePause = locales.get(titlePause);
            // backToGame is not among MenuEntries, so it gets its own resolveStrings call.
            backToGame.resolveStrings(locales);
        }

        #endregion

        private void PlayChallengeActivated(object sender, EventArgs e)
        {
            // Only raises a flag on ScreenManager rather than switching screens here.
            ScreenManager.defferedNewChallengeGame = true;
        }

        public enum GameType
        {
            Challenge,
            Custom
        }

        private void PlayCustomGameMenuEntryActivated(object sender, EventArgs e)
        {
            // Outside BETWEEN_SESSIONS a confirmation screen is shown for a custom game; between
            // sessions the list chooser gets focus directly.
            if (ScreenManager.gameCallBacks.currentState != geo.GeoGame.State.StateType.BETWEEN_SESSIONS)
            {
                                ScreenManager.confirmScreen(GameType.Custom);
            }
            else
            {
                                ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseList);
            }
            
        }

        private void HighScoresMenuEntryActivated(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.HighScores);
        }

        private void OptionsMenuEntryActivated(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.Options);
        }

        private void ExitEntryActivated(object sender, EventArgs e)
        {
            ScreenManager.Exit();
        }


        private void backToGameActivated(object sender, EventArgs e)
        {
            ScreenManager.gameCallBacks.SwitchPause() ;
        }

        private void callBackCredits(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.Credits);
        }

        public void setPause(bool isPaused)
        {
            // A repeated call with the same state returns early, so the title is not swapped or
            // measured again.
            if (isPaused == previousPauseState) {
                return;
            }
            
            previousPauseState = isPaused;
            if (isPaused == true)
            {
                title = titlePause;
            }
            else
            {
                title = titleGameName;
            }
            Vector2 titleSize = ScreenManager.Font.MeasureString(title);
            // Centers the title on the point 60% across the overlay. For an overlay at X 100,
            // width 1000, and a title 200 wide: 100 + 600 - 100 = 600.
            titlePos.X = overlay.rect.X + (int)(overlay.rect.Width * 0.6f) - (int)(titleSize.X * 0.5f);
        }
    }
}
