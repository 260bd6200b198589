/*
 * Builds the main menu as a list of entries. Their handlers hand focus to another screen, raise a
 * deferred game-start flag on the screen manager, open the marketplace through the game callbacks,
 * or exit. A buy entry is inserted just before exit only while the game runs in trial mode. It is
 * removed again when NotifyCanPurchase reports that purchase is impossible, or when Update sees
 * that trial mode has ended. setPause swaps the title between the game name and the pause text and
 * recenters it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace geo.UI
{
    public class MainMenuScreen : MenuScreen
    {
        private String titleGameName;
        private String titlePause;

        public MainMenuScreen(ScreenManager m)
            : base(m)
        {
            // Set strings useful for the main menu :
            titleGameName = "GAME_NAME";
            titlePause = "PAUSE";

            // Set the title displayed befor menu entries
            title = titleGameName;

            // Set the screen type of the MainMenu :
            ID = ScreenManager.GameScreenID.MainMenu;

            // Check if the game is in Trial Mode (don't want to buy) 
            // in this case show a 'Buy Entry'
            HasEntryBuyFullGame = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;

            // Create the 'MenuEntry' for this menu :
            MenuEntry challengeGameMenuEntry = new MenuEntry("CHALLENGE");
            MenuEntry customGameMenuEntry = new MenuEntry("START_CUSTOM_GAME");
            MenuEntry optionsMenuEntry = new MenuEntry("SETTINGS");
            MenuEntry highScoresMenuEntry = new MenuEntry("HIGH_SCORES");
            MenuEntry creditsMenuEntry = new MenuEntry("ABOUT");
            MenuEntry exitMenuEntry = new MenuEntry("EXIT");
            MenuEntry buyFullGameMenuEntry = new MenuEntry("BUY_FULL_GAME");


            // Hook up menu event handlers :
            challengeGameMenuEntry.Activated += PlayChallengeActivated;
            customGameMenuEntry.Activated += PlayCustomGameMenuEntryActivated;
            optionsMenuEntry.Activated += OptionsMenuEntryActivated;
            highScoresMenuEntry.Activated += HighScoresMenuEntryActivated;
            creditsMenuEntry.Activated += callBackCredits;
            exitMenuEntry.Activated += ExitEntryActivated;
            buyFullGameMenuEntry.Activated += BuyActivated;

            // Add entries to the menu :
            MenuEntries.Add(challengeGameMenuEntry);
            MenuEntries.Add(customGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(highScoresMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            // The buy entry must stay second to last, right before exit, because
            // removeEntryBuyFullGame removes it by that position.
            if (HasEntryBuyFullGame)
            {
                MenuEntries.Add(buyFullGameMenuEntry);
            }
            MenuEntries.Add(exitMenuEntry);

            overlayTypeY = OverlayTypeY.Center;

            // Starts in the not-paused state, which matches the game name title set above, so a
            // first setPause(false) does nothing.
            previousPauseState = false;
        }
        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            // Both title texts are resolved here so that setPause switches between translated
            // strings.
            titleGameName = locales.get(titleGameName);
            titlePause = locales.get(titlePause);

        }

        public void NotifyCanPurchase(Boolean canPurchase)
        {
            // Removal happens only once: afterwards the flag is false, so later calls do nothing.
            if (HasEntryBuyFullGame && (!canPurchase))
            {
                removeEntryBuyFullGame();
            }
        }
        public enum GameType { Challenge, Custom };

        private void PlayChallengeActivated(object sender, EventArgs e)
        {
            // Only sets a flag on the screen manager; unlike the custom entry, no confirmation
            // step can come first.
            ScreenManager.defferedNewChallengeGame = true;
        }

        private void PlayCustomGameMenuEntryActivated(object sender, EventArgs e)
        {
            // Between sessions the list chooser opens at once; in any other state the player must
            // first confirm through confirmScreen with the custom game type.
            if (ScreenManager.gameCallBacks.currentState == GeoGame.State.StateType.BETWEEN_SESSIONS)
            {
                // Le jeu est déjà commencé on n'affiche donc pas la boîte de dialogue de confirmation :
                ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseList);
            }
            else
            {
                ScreenManager.confirmScreen(GameType.Custom);
            }
        }
        private void BuyActivated(object sender, EventArgs e)
        {
            ScreenManager.gameCallBacks.SafeShowMarketPlace();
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

        // Permettrais de revenir au jeu en utilisant juste le menu
        private void backToGameActivated(object sender, EventArgs e)
        {
            ScreenManager.gameCallBacks.SwitchPause();
        }

        private void callBackCredits(object sender, EventArgs e)
        {
            ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.Credits);
        }

        // La méthode pour agir sur le menu en fonction de la pause ou non du jeu :
        Boolean previousPauseState;
        public void setPause(Boolean isPaused)
        {

            // Repeated calls with the same state return early, so the title and its position are
            // recomputed only when the state changes.
            if (isPaused == previousPauseState)
            {
                return;
            }
            else
            {
                previousPauseState = isPaused;
            }

            if (isPaused)
            {
                title = titlePause;
            }
            else
            {
                title = titleGameName;
            }

            Vector2 measured = ScreenManager.StringD.MeasureString(title);
            // Centers the title on a point 60% across the overlay. For example, overlay X 100 and
            // width 500 with a 200 px title give 100 + 300 - 100 = 300.
            titlePos.X = overlay.rect.X + (int)(overlay.rect.Width * 0.6f) - (int)(measured.X * 0.5f);
        }


        private void removeEntryBuyFullGame()
        {
            HasEntryBuyFullGame = false;
            // Count - 2 is the buy entry because exit is always added after it.
            MenuEntries.RemoveAt(MenuEntries.Count - 2);
            // The overlay and title are laid out again for the shorter list, and the selection
            // moves to the first entry so it does not stay on an index that may no longer exist.
            InitializeOverlayMenu();
            UpdateOverlayTitle();
            selectedEntry = 0;
        }

        Boolean HasEntryBuyFullGame;
        public override void Update(GameTime gameTime)
        {
            // Checked on every update so the buy entry disappears as soon as trial mode ends,
            // before the base update runs.
            if (HasEntryBuyFullGame && (!Guide.IsTrialMode))
            {
                removeEntryBuyFullGame();
            }

            base.Update(gameTime);
        }
    }
}
