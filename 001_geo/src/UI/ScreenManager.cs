/*
 * Manages the game's UI screens as one drawable game component: it loads the shared menu textures,
 * builds and registers every screen, and tracks which screen has focus through currentGameScreenID
 * and previousGameScreenID. The globalMenuSwitch flag records whether the menu is open, and
 * ShowMainMenu, ExitMenu, Exit and Back move focus through GiveFocusTo, which disables the current
 * screen and enables the next. Each Update turns the gameplay screens on or off to match the game
 * state reported by gameCallBacks, updates every screen, then acts on the deferred new-game flags.
 * Draw paints every screen that is not Hidden, in registration order. The constructor only copies
 * references; LoadMenus must run before any screen lookup, input routing or Update, because the
 * screen fields are null until then.
 */
#region Using Statements
using System;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using geo.Location;
#endregion

namespace geo.UI
{
    /// <summary>
    /// Besides routing focus, it holds the textures, fonts, sprite batch and round-line renderer
    /// that screens use, since each screen is built with a reference to this manager.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region GameScreenID enum

        /// <summary>
        /// Each registered screen carries one of these IDs, and getGameScreen finds screens by it.
        /// Casting Utils.Undefined.syst to this enum serves as the "no screen" marker in
        /// currentGameScreenID and previousGameScreenID.
        /// </summary>
        public enum GameScreenID
        {
            MainMenu,
            Options, Sensitivity, Controls, Borders,
            Exit, Credits,
            Question, Score, Intro, PressAnyKey, ChooseSkin,
            PadDisconnect,
            ChooseList,
            EndSession, LevelStart, PointsPopup,
            ConfirmNewGame,
            Saving,
            HighScores,
            Keyboard  // can be used as pause screen but without any drawn information
        }

        #endregion

        #region ScreenState enum

        /// <summary>
        /// Draw skips Hidden screens, and Update waits for a screen to reach Hidden before enabling
        /// the next one in a sequence.
        /// </summary>
        public enum ScreenState
        {
            TransitionOn,
            Active,
            TransitionOff,
            Hidden,
        }

        #endregion

        #region Textures class
        /// <summary>
        /// LoadMenus fills these fields, and both icon arrays are indexed by
        /// (int)LocationData.ListID.
        /// </summary>
        public class Textures {
            public Texture2D controls, overlay, sensitivitySlider, sensitivityButton, blank, buttonA, buttonB, buttonX, myName, gameIconSmall, arrowUp, arrowRight, myLogoIcon, skinDay, skinNight, time, distance, keySmall, keyLarge;
            public Texture2D[] questionListIconsBig, questionListIconsSmall;
        }

        #endregion

        #region Fields
        private GeoGame.DrawPerso draw;
        private GeoGame.Fonts fonts;
        public GeoGame.CallBacks gameCallBacks;
        public GeoGame.Session session;
        public Localization locales;
        public GeoGame.UserData userData;
        /// <summary>
        /// List order matters: Draw paints screens from first to last, so later screens appear on
        /// top, and ScreenWithFocus returns the first match.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Update copies screens into this list each frame and takes screens from its end, so
        /// RemoveScreen also removes from it to stop a removed screen from being updated later in
        /// the same pass.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        /// <summary>
        /// Other code sets these flags and Update consumes them. A confirmed challenge sets
        /// defferedNewChallengeGameConfirmed, and the next Update promotes it to
        /// defferedNewChallengeGame and launches the session in that same call.
        /// </summary>
        public bool defferedNewCustomGame = false, defferedNewChallengeGame = false, defferedNewChallengeGameConfirmed = false;
        public int roundLineRadius = 2;
        public static Color lineColorDefault = new Color(0.0f, 120.0f / 255.0f, 1.0f);
        private RoundLineManager roundLineManager;
        /// <summary>
        /// Draw calls RoundLineManager.Init once, on the first frame, because it needs
        /// GraphicsDevice and Game.Content.
        /// </summary>
        private bool roundLineManagerInit = false;
        private String messageConfirmNewGame = "CONFIRM_NEW_GAME";
        private String messageSaving = "SAVING_DONT_BE_STUPID";

        public Textures textures = new Textures();

        /// <summary>
        /// Back uses previousGameScreenID to leave the exit box, and
        /// wasOKBackAlreadyDrawnAsNotPopup reads it. Both IDs can hold the undefined marker.
        /// </summary>
        GameScreenID currentGameScreenID, previousGameScreenID;
        SpriteBatch spriteBatch;
        Texture2D blankTexture;
        bool isInitialized;
        /// <summary>
        /// This is true while the menu is shown. ShowMainMenu throws if it is already true, and
        /// ExitMenu throws if it is false.
        /// </summary>
        bool globalMenuSwitch;
        /// <summary>
        /// Exit saves globalMenuSwitch here so that cancelling the exit box can restore whether the
        /// menu was open. The constructor starts it as true.
        /// </summary>
        bool globalMenuSwitchBeforeExit;
        MessageBoxScreen confirmExitMessageBox;
        QuestionScreen questionScreen;
        public ScoreScreen scoreScreen;
        public MessageBoxScreen introScreen;
        MainMenuScreen mainMenu;
        ChooseSkinScreen chooseSkinScreen;
        public MessageBoxScreen padDisconnect;
        ChooseListScreen chooseListScreen;
        public EndSessionScreen endSessionScreen;
        public LevelStartScreen levelStartScreen;
        MessageBoxScreen confirmNewGame;
        public MessageBoxScreen savingScreen;
        public HighScoresScreen highScoresScreen;
        public KeyboardScreen keyboardScreen;

        public SpriteFont Font, FontMenu, FontBig;

        /// <summary>
        /// confirmNewGameAccepted reads this to know what the confirmation was for.
        /// </summary>
        MainMenuScreen.GameType confirmNewGameType;
        /// <summary>
        /// colorForRatio blends between these colors, from green at ratio 0 to red at ratio 1.
        /// </summary>
        private static Color colorMin = Color.Green, colorMax = Color.Red;

        #endregion
        #region gameplay screen method
        /// <summary>
        /// These screens follow the game state inside Update rather than menu focus, so
        /// ScreenWithFocus skips them.
        /// </summary>
        public static bool isGameplayScreen(GameScreenID ID)
        {
            if (ID == GameScreenID.Question
                || ID == GameScreenID.Score
                || ID == GameScreenID.EndSession
                || ID == GameScreenID.LevelStart
                || ID == GameScreenID.Keyboard
                ) return true;
            return false;
        }
        #endregion
        #region is OK / Back screen method
        /// <summary>
        /// Returns false for the nine IDs listed and true for every other ID, such as Options, Exit
        /// or HighScores.
        /// </summary>
        public static bool isOKBackScreen(GameScreenID ID)
        {
            if (ID == GameScreenID.Intro
                || ID == GameScreenID.PressAnyKey
                || ID == GameScreenID.PadDisconnect
                || ID == GameScreenID.Score
                || ID == GameScreenID.Question
                || ID == GameScreenID.MainMenu
                || ID == GameScreenID.PointsPopup
                || ID == GameScreenID.Saving
                || ID == GameScreenID.Keyboard
                ) return false;
            return true;
        }
        #endregion

        #region List icon method
        /// <summary>
        /// Converts the high-score list ID to a question list ID through the game callbacks. It
        /// returns null when the conversion gives the undefined marker; otherwise it returns the
        /// small icon at that index.
        /// </summary>
        public Texture2D ListIcon(GeoGame.UserData.HighScores.HSList.ID highScoreListID) {
            LocationData.ListID listID = gameCallBacks.HighScoreListID_to_QuestionListID(highScoreListID);
            if (listID == (LocationData.ListID)(Utils.Undefined.syst)) return null;
            return textures.questionListIconsSmall[(int)listID];
        }
        #endregion
        #region Draw Lines method
        /// <summary>
        /// The alpha replaces the alpha of customColor. Total real time in seconds and the
        /// technique name "Standard" go to RoundLineManager together with the view-projection
        /// matrix of the draw helper, so this needs LoadMenus to have created the manager and Draw
        /// to have initialized it.
        /// </summary>
        public void DrawRoundLines(List<RoundLine> lines, GameTime gameTime, byte alpha, Color customColor)
        {
            roundLineManager.Draw(lines, roundLineRadius, new Color(customColor, alpha), draw.ViewProjMatrixForRoundLine, (float)gameTime.TotalRealTime.TotalSeconds, "Standard");
        }
        #endregion
        #region scrolling indicator method
        /// <summary>
        /// The same up-arrow texture is drawn flipped vertically for the down indicator. An arrow
        /// pulses white only when the screen is Active and can scroll that way; otherwise it is
        /// drawn fully transparent. It calls spriteBatch.Draw without Begin, so the caller must
        /// already be between Begin and End on this batch.
        /// </summary>
        public void DrawScrollingInfo(GameScreen screen, GameTime gameTime)
        {
            spriteBatch.Draw(textures.arrowUp, screen.scrollingUpRect, null, (screen.ScreenState == ScreenState.Active) ? (screen.canScrollUp ? Utils.ColorWhitePulsing(gameTime) : Color.TransparentWhite) : Color.TransparentWhite, 0, Vector2.Zero, SpriteEffects.None, 0);
            spriteBatch.Draw(textures.arrowUp, screen.scrollingDownRect, null, (screen.ScreenState == ScreenState.Active) ? (screen.canScrollDown ? Utils.ColorWhitePulsing(gameTime) : Color.TransparentWhite) : Color.TransparentWhite, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
        }
        #endregion
        #region GiveFocus* method
        public SpriteBatch SpriteBatch { get { return spriteBatch; } }
        /// <summary>
        /// Returns the first screen in list order that is active and is not a gameplay screen, or
        /// null if none qualifies.
        /// </summary>
        public GameScreen ScreenWithFocus
        {
            get
            {
                foreach(GameScreen screen in screens) {
                    if (screen.IsActive && !isGameplayScreen(screen.ID)) {
                        return screen;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// The new-game confirmation takes all input while it is in any state other than Hidden,
        /// including its transitions. Otherwise input goes to the focused screen, or nowhere if no
        /// screen has focus.
        /// </summary>
        public void HandleInput(Input.Action action) {
            if (confirmNewGame.ScreenState != ScreenState.Hidden) {
                confirmNewGame.HandleInput(action);
                return;
            }
            GameScreen screen = ScreenWithFocus;
            if (screen != null) screen.HandleInput(action);
        }
        #endregion
        #region Exit / Back method
        /// <summary>
        /// Does nothing when the exit box already has focus. Otherwise it saves the menu flag,
        /// forces the menu open and focuses the exit box; GiveFocusTo stores the screen it replaced
        /// as previousGameScreenID for Back.
        /// </summary>
        public void Exit() {
            if (ScreenWithFocus != confirmExitMessageBox) {
                globalMenuSwitchBeforeExit = globalMenuSwitch;
                globalMenuSwitch = true;
                GiveFocusTo(GameScreenID.Exit);
            }
        }

        /// <summary>
        /// Moves one level up the menu tree, for example Borders goes to Options and Options goes
        /// to MainMenu. Any ID not listed, such as Question or Score, throws.
        /// </summary>
        public void Back() {
            switch (currentGameScreenID)
            {
                case GameScreenID.Exit:       GiveFocusTo(previousGameScreenID); break;
                case GameScreenID.MainMenu:
                    // Back at the main menu moves no focus; it only resumes a paused game.
                    if(gameCallBacks.IsPaused) gameCallBacks.SwitchPause();
                    break;// it's already the first
                case GameScreenID.Options:    GiveFocusTo(GameScreenID.MainMenu); break;
                case GameScreenID.Borders:    GiveFocusTo(GameScreenID.Options); break;
                case GameScreenID.Controls:   GiveFocusTo(GameScreenID.Options); break;
                case GameScreenID.Sensitivity: GiveFocusTo(GameScreenID.Options); break;
                case GameScreenID.Credits:    GiveFocusTo(GameScreenID.MainMenu); break;
                case GameScreenID.ChooseSkin: GiveFocusTo(GameScreenID.ChooseList); break;
                case GameScreenID.ChooseList: GiveFocusTo(GameScreenID.MainMenu); break;
                case GameScreenID.HighScores: GiveFocusTo(GameScreenID.MainMenu); break;
                case GameScreenID.Keyboard: break;// it's a pause screen
                default: throw new Exception("ScreenManager.Back(), current = " + currentGameScreenID);
            }
        }

        /// <summary>
        /// Hides the exit box at once instead of by transition, shows the saving message, and then
        /// starts the game's exit procedure.
        /// </summary>
        private void ConfirmExitMessageBoxAccepted(object sender, EventArgs e)
        {
            confirmExitMessageBox.DisableInstantly();
            savingScreen.Enable();
            gameCallBacks.ExitProcedureStart();
        }

        /// <summary>
        /// If the menu was open before Exit, Back with current set to Exit returns focus to the
        /// saved previous screen. If the menu was closed, only currentGameScreenID is restored and
        /// no screen is enabled here.
        /// </summary>
        private void ConfirmExitMessageBoxCancelled(object sender, EventArgs e)
        {
            globalMenuSwitch = globalMenuSwitchBeforeExit;
            if (globalMenuSwitch) Back();
            else currentGameScreenID = previousGameScreenID;
        }

        /// <summary>
        /// A Challenge confirmation only sets a flag that Update acts on. Custom moves focus to
        /// list selection, which leads on to ChooseSkin. Any other type throws.
        /// </summary>
        private void confirmNewGameAccepted(object sender, EventArgs e)
        {
            switch (confirmNewGameType) {
                case MainMenuScreen.GameType.Challenge:
                    defferedNewChallengeGameConfirmed = true;
                    break;
                case MainMenuScreen.GameType.Custom:
                    GiveFocusTo(GameScreenID.ChooseList);
                    break;
                default: throw new Exception("confirm new game type unknown " + confirmNewGameType);
            }
        }

        private void confirmNewGameCancelled(object sender, EventArgs e)
        {
            confirmNewGame.Disable();
        }
        #endregion
        #region Where the game sends requests
        /// <summary>
        /// The setter writes the flag directly, without the state checks that ShowMainMenu and
        /// ExitMenu make.
        /// </summary>
        public bool GlobalMenuSwitch
        {
            get { return globalMenuSwitch; }
            set { globalMenuSwitch = value; }
        }
        #endregion


        /// <summary>
        /// Does a linear search and returns the first screen with a matching ID. It throws when no
        /// screen matches, which covers every call made before LoadMenus and any lookup with the
        /// undefined marker.
        /// </summary>
        public GameScreen getGameScreen(GameScreenID ID) {
            foreach (GameScreen screen in screens) {
                if (screen.ID == ID) return screen;
            }
            throw new Exception("ScreenManager.currentGameScreen(" + ID + ") not found");
        }

        /// <summary>
        /// Copies shared references from the game and sets up focus state: MainMenu is current and
        /// previous is undefined. No screens exist until LoadMenus runs.
        /// </summary>
        public ScreenManager(GeoGame game, Texture2D blankTexture)
            : base(game)
        {
            this.session = game.session;
            this.gameCallBacks = game.callBacks;
            this.draw = game.draw;
            this.fonts = game.fonts;
            userData = game.userData;
            locales = game.locales;
            this.blankTexture = blankTexture;
            globalMenuSwitch = false;
            globalMenuSwitchBeforeExit = true;
            currentGameScreenID = GameScreenID.MainMenu;
            previousGameScreenID = (GameScreenID)(Utils.Undefined.syst);

            Font = fonts.UI;
            FontMenu = fonts.UI_MENU;
            FontBig = fonts.UI_BIG;
        }

        #region LoadMenus
        /// <summary>
        /// Textures must load before the screens are built, because several screen constructors
        /// receive them, such as the skin, list-icon, time, distance and key textures.
        /// </summary>
        public void LoadMenus(Texture2D blankTexture, Texture2D myName, LocationData locData)
        {
            textures.controls  = Game.Content.Load<Texture2D>(@"misc-textures\" + "controller-mappings609");
            textures.overlay   = Game.Content.Load<Texture2D>(@"misc-textures\" + "menu-overlay");
            textures.blank     = blankTexture;
            textures.myName    = myName;
            textures.skinDay   = Game.Content.Load<Texture2D>("misc-textures/" + "skinDay");
            textures.skinNight = Game.Content.Load<Texture2D>("misc-textures/" + "skinNight");
            textures.sensitivitySlider = Game.Content.Load<Texture2D>(@"misc-textures\" + "sensitivity-slider422");
            textures.sensitivityButton = Game.Content.Load<Texture2D>(@"misc-textures\" + "sensitivity-button24");
            textures.buttonA = Game.Content.Load<Texture2D>(@"misc-textures\" + "buttonA36");
            textures.buttonB = Game.Content.Load<Texture2D>(@"misc-textures\" + "buttonB36");
            textures.buttonX = Game.Content.Load<Texture2D>(@"misc-textures\" + "buttonX36");
            textures.arrowUp = Game.Content.Load<Texture2D>("misc-textures/" + "arrow-blue-up34");
            textures.arrowRight = Game.Content.Load<Texture2D>("misc-textures/" + "arrow-blue-right34");
            textures.myLogoIcon = Game.Content.Load<Texture2D>("misc-textures/" + "melradex-logo180");
            textures.gameIconSmall = Game.Content.Load<Texture2D>("misc-textures/" + "GameIcon85");
            textures.time = Game.Content.Load<Texture2D>("misc-textures/" + "time40");
            textures.distance = Game.Content.Load<Texture2D>("misc-textures/" + "distance40");
            textures.keySmall = Game.Content.Load<Texture2D>("misc-textures/" + "keySmallXX");
            textures.keyLarge = Game.Content.Load<Texture2D>("misc-textures/" + "keyLargeXX");
            
            // Both arrays get one slot per question list, counted by locData.getListNumber().
            textures.questionListIconsBig   = new Texture2D[locData.getListNumber()];
            textures.questionListIconsSmall = new Texture2D[locData.getListNumber()];
            // Starts at CAPITALS and steps through the ListID values, stopping at the first value
            // that is not defined. Each list loads two assets, its icon name plus "_H72" from the
            // big folder and its icon name plus "_H54" from the small folder.
            for (LocationData.ListID ID = LocationData.ListID.CAPITALS; Enum.IsDefined(typeof(LocationData.ListID), ID); ID++)
            {
                string listIconName = locData.ListIconName(ID);

                String nameBig   = listIconName + "_H72";
                String nameSmall = listIconName + "_H54";
                textures.questionListIconsBig[(int)ID] = Game.Content.Load<Texture2D>("misc-textures/question-list-icons/big/" + nameBig);
                textures.questionListIconsSmall[(int)ID] = Game.Content.Load<Texture2D>("misc-textures/question-list-icons/small/" + nameSmall);
            }

            // Only the object is created here; Draw calls Init on it later.
            roundLineManager = new RoundLineManager();

            // Create our screens.
            mainMenu = new MainMenuScreen(this);
            // The order of AddScreen calls sets the draw order, so the confirmation, saving,
            // high-score and keyboard screens added last draw over the earlier ones.
            AddScreen(mainMenu);
            AddScreen(new OptionsScreen(this));
            confirmExitMessageBox = new MessageBoxScreen(this, GameScreenID.Exit, "EXIT_MESSAGE");
            // The handlers are attached before registration, so the box is wired before it can be
            // enabled.
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
            confirmExitMessageBox.Cancelled += ConfirmExitMessageBoxCancelled;
            AddScreen(confirmExitMessageBox);
            AddScreen(new OptionsControlsScreen(this));
            AddScreen(new OptionsSensitivityScreen(this));
            AddScreen(new OptionsDisplayScreen(this));
            AddScreen(new Credits(this));
            scoreScreen = new ScoreScreen(this, textures.questionListIconsSmall, textures.time, textures.distance);
            AddScreen(scoreScreen);
            questionScreen = new QuestionScreen(this);
            AddScreen(questionScreen);
            introScreen = new MessageBoxScreen(this, GameScreenID.Intro, "");
            AddScreen(introScreen);
            chooseSkinScreen = new ChooseSkinScreen(this, textures.skinDay, textures.skinNight);
            AddScreen(chooseSkinScreen);
            padDisconnect = new MessageBoxScreen(this, GameScreenID.PadDisconnect, "");
            AddScreen(padDisconnect);
            chooseListScreen = new ChooseListScreen(this, locData, textures.questionListIconsBig, locales);
            AddScreen(chooseListScreen);
            endSessionScreen = new EndSessionScreen(this);
            AddScreen(endSessionScreen);
            levelStartScreen = new LevelStartScreen(this);
            AddScreen(levelStartScreen);
            confirmNewGame = new MessageBoxScreen(this, GameScreenID.ConfirmNewGame, messageConfirmNewGame);
            confirmNewGame.Accepted += confirmNewGameAccepted;
            confirmNewGame.Cancelled += confirmNewGameCancelled;
            AddScreen(confirmNewGame);
            savingScreen = new MessageBoxScreen(this, GameScreenID.Saving, messageSaving, MenuScreen.OverlayTypeY.Down);
            AddScreen(savingScreen);
            highScoresScreen = new HighScoresScreen(this, userData);
            AddScreen(highScoresScreen);
            keyboardScreen = new KeyboardScreen(this, textures.keySmall, textures.keyLarge);
            AddScreen(keyboardScreen);
        }
        #endregion

        #region other private methods
        /// <summary>
        /// Resets the score screen for the new question, then passes the question data and the
        /// localization table to the question screen.
        /// </summary>
        public void NewQuestion(QuestionScreen.Type type, int locNameID, int countryID, int continentID, int provinceID, int pop)
        {
            scoreScreen.NewQuestion();
            questionScreen.NewQuestion(type, locNameID, countryID, continentID, provinceID, pop, locales);
        }

        /// <summary>
        /// Throws if the menu is already open. With the undefined ID it reopens the screen that was
        /// current when the menu last closed, because ExitMenu leaves currentGameScreenID
        /// unchanged. With a real high-score ID it opens the high-score screen for that list
        /// directly.
        /// </summary>
        public void ShowMainMenu(GeoGame.UserData.HighScores.HSList.ID highScoreID)
        {
            if (globalMenuSwitch) throw new Exception("big bug");
            globalMenuSwitch = true;
            mainMenu.setPause(gameCallBacks.IsPaused);
            if (highScoreID == (GeoGame.UserData.HighScores.HSList.ID)(Utils.Undefined.syst)) {
                var backupCurrentGameScreenID = currentGameScreenID;
                // Setting current to undefined first stops GiveFocusTo from disabling the screen
                // about to reopen, and it records undefined as the previous screen.
                currentGameScreenID = (GameScreenID)(Utils.Undefined.syst);
                GiveFocusTo(backupCurrentGameScreenID);
            } else {
                // This branch skips GiveFocusTo, so no screen is disabled and scrolling is not
                // reset; HighScores is enabled with the chosen list.
                previousGameScreenID = (GameScreenID)(Utils.Undefined.syst);
                currentGameScreenID = GameScreenID.HighScores;
                highScoresScreen.Enable(highScoreID);
            }
        }
        public void ShowMainMenu()
        {
            ShowMainMenu((GeoGame.UserData.HighScores.HSList.ID)(Utils.Undefined.syst));
        }

        /// <summary>
        /// Toggles the menu: it closes the menu if it is open and otherwise opens it on its last
        /// screen.
        /// </summary>
        public void SwitchPauseMenu()
        {
            if (globalMenuSwitch) {
                ExitMenu();
            } else {
                ShowMainMenu();
            }
        }

        /// <summary>
        /// Throws if the menu is not open. Only the current screen is disabled; its ID stays as
        /// current so the next ShowMainMenu can reopen it.
        /// </summary>
        public void ExitMenu()
        {
            if (!globalMenuSwitch) throw new Exception("big bug");
            globalMenuSwitch = false;
            GameScreen screen = getGameScreen(currentGameScreenID);
            screen.Disable();
        }

        /// <summary>
        /// Returns true only while the menu is open and the exit box is the current screen.
        /// </summary>
        public bool IsExitScreenActive { get { return globalMenuSwitch && currentGameScreenID == GameScreenID.Exit; } }

        /// <summary>
        /// Disables the current screen unless current is undefined, moves current into previous,
        /// then resets scrolling on the new screen and enables it. If ID has no registered screen,
        /// the lookup throws after the old screen is already disabled and the IDs have already
        /// moved.
        /// </summary>
        public void GiveFocusTo(GameScreenID ID)
        {
            if (currentGameScreenID != (GameScreenID)(Utils.Undefined.syst)) {
                GameScreen screen = getGameScreen(currentGameScreenID);
                screen.Disable();
            }

            previousGameScreenID = currentGameScreenID;
            currentGameScreenID = ID;
            GameScreen screenToEnable = getGameScreen(currentGameScreenID);
            screenToEnable.resetScrolling();
            screenToEnable.Enable();
        }

        /// <summary>
        /// Returns true when the current screen was opened straight from ShowMainMenu, which leaves
        /// previous undefined, or was reached from the exit box.
        /// </summary>
        public bool wasOKBackAlreadyDrawnAsNotPopup() { return ((previousGameScreenID == (GameScreenID)(Utils.Undefined.syst)) || (previousGameScreenID == GameScreenID.Exit)); }
        #endregion
        #region Initialize / Content / Update / Input / Draw
        /// <summary>
        /// AddScreen and RemoveScreen use isInitialized to decide whether to load or unload a
        /// screen's content immediately.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            isInitialized = true;
        }
        /// <summary>
        /// The sprite batch is created before the screens load, and this loads content only for
        /// screens already registered; AddScreen loads the ones added later.
        /// </summary>
        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            foreach (GameScreen screen in screens) screen.LoadContent();
        }

        protected override void UnloadContent() {
            foreach (GameScreen screen in screens) screen.UnloadContent();
        }
        #endregion
        #region Update
        public override void Update(GameTime gameTime)
        {
            // The list is cleared here and refilled after the visibility pass below.
            screensToUpdate.Clear();
            // The intro message is hidden as soon as the game stops asking for the game name to be
            // drawn.
            if (!gameCallBacks.IntroShouldDrawGameName) introScreen.DisableIfNecessary();
            // When game info should not be shown, every gameplay screen is disabled, whatever the
            // current state.
            if (!gameCallBacks.shouldGameInfoBeDrawn(gameTime)) {
                foreach (GameScreen screen in screens) {
                    if (isGameplayScreen(screen.ID)) screen.DisableIfNecessary();
                }
            } else {
                // Each state disables the screen before it and enables the next one only after the
                // previous screen reaches Hidden. For example, on START_LEVEL the end-session
                // screen first transitions off, and the level-start screen appears only once it is
                // Hidden. States not listed change nothing.
                switch (gameCallBacks.currentState)
                {
                    case GeoGame.State.StateType.END_SESSION:
                        endSessionScreen.EnableIfNecessary();
                        break;
                    case GeoGame.State.StateType.START_LEVEL:
                        endSessionScreen.DisableIfNecessary();
                        if (endSessionScreen.ScreenState == ScreenState.Hidden)
                            levelStartScreen.EnableIfNecessary();
                        break;
                    case GeoGame.State.StateType.NEW_HIGH_SCORE:
                        endSessionScreen.DisableIfNecessary();
                        // The keyboard screen is not enabled again after it reports Finished, even
                        // while NEW_HIGH_SCORE continues.
                        if (endSessionScreen.ScreenState == ScreenState.Hidden && !keyboardScreen.Finished)
                            keyboardScreen.EnableIfNecessary();
                        break;
                    case GeoGame.State.StateType.CHOOSING:
                        levelStartScreen.DisableIfNecessary();
                        if (levelStartScreen.ScreenState == ScreenState.Hidden) {
                            scoreScreen.EnableIfNecessary();
                            questionScreen.EnableIfNecessary();
                        }
                        break;
                }
            }
            // Screens are taken from the end of the snapshot, so they update from last-added to
            // first.
            foreach (GameScreen screen in screens) screensToUpdate.Add(screen);
            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                // The pad-disconnect text is rebuilt from localized lines and the player index
                // just before that screen updates, and only while the pad is disconnected.
                if(screen.ID == GameScreenID.PadDisconnect && !gameCallBacks.IsPadConnected) {
                    padDisconnect.Message = locales.get("PAD_DISCONNECT_LINE1") + Utils.newLine + locales.get("PAD_DISCONNECT_LINE2") + gameCallBacks.CurrentPlayerIndexNumber;
                }
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);
                screen.Update(gameTime);
            }
            // The confirmation for a requested challenge is shown only while the game is not
            // BETWEEN_SESSIONS; otherwise the request goes straight to launch below.
            if (defferedNewChallengeGame && gameCallBacks.currentState != GeoGame.State.StateType.BETWEEN_SESSIONS) {
                confirmScreen(MainMenuScreen.GameType.Challenge);
                defferedNewChallengeGame = false;
            }
            // This runs after the check above, so a confirmed challenge is not asked for again; it
            // launches in the step that follows.
            if (defferedNewChallengeGameConfirmed) {
                defferedNewChallengeGame = true;
                defferedNewChallengeGameConfirmed = false;
            }
            // Both requests start a session from the chosen skin and list; the first LaunchInfo
            // argument tells a challenge from a custom game. The flags are cleared so the session
            // starts once.
            if (defferedNewCustomGame || defferedNewChallengeGame) {
                var launchInfo = new GeoGame.LaunchInfo(defferedNewChallengeGame, chooseSkinScreen.Value, chooseListScreen.Value, 1);
                gameCallBacks.NewSessions(gameTime, launchInfo);
                defferedNewCustomGame = false;
                defferedNewChallengeGame = false; 
                currentGameScreenID = GameScreenID.MainMenu; // to force user to check menu ater confirmation
            }
        }

        /// <summary>
        /// Stores the type for the Accepted handler and shows the confirmation box, which then
        /// takes all input through HandleInput.
        /// </summary>
        public void confirmScreen(MainMenuScreen.GameType gameType)
        {
            confirmNewGameType = gameType;
            confirmNewGame.Enable();
        }
        #endregion
        #region Draw

        /// <summary>
        /// Writes the class names of the registered screens to the console, in list order and
        /// separated by commas.
        /// </summary>
        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();
            foreach (GameScreen screen in screens) {
                screenNames.Add(screen.GetType().Name);
            }
            Console.WriteLine(string.Join(", ", screenNames.ToArray()));
        }

        /// <summary>
        /// Hidden screens are skipped, and the rest draw in list order, so a screen added later
        /// paints over the earlier ones.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            if (!roundLineManagerInit) {
                roundLineManager.Init(GraphicsDevice, Game.Content);
                roundLineManagerInit = true;
            }

            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                {
                    continue;
                }
                screen.Draw(gameTime);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen) {
            // Strings are resolved and the screen is initialized before it joins the list. Content
            // loads here only if the component is already initialized; otherwise LoadContent loads
            // it with the rest.
            screen.resolveStrings(locales);
            screen.Initialize();
            if (isInitialized) screen.LoadContent();
            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen from the screen manager.
        /// </summary>
        public void RemoveScreen(GameScreen screen) {
            // Content is unloaded only if it could have been loaded, meaning the component is
            // already initialized.
            if (isInitialized) screen.UnloadContent();
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens() { return screens.ToArray(); }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            spriteBatch.Begin();
            // The alpha is cast to byte, so the expected range is 0 to 255: 0 draws nothing
            // visible and 255 gives opaque black over the whole viewport.
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color((byte)0, (byte)0, (byte)0, (byte)alpha));
            spriteBatch.End();
        }
        #endregion

        /// <summary>
        /// Only Sensitivity is handled: a value of 1 calls speedRatioModify(true), a value of -1
        /// calls speedRatioModify(false), and any other value or setting throws.
        /// </summary>
        public void settingChanged(GeoGame.UserData.Settings.ID id, int value)
        {
            switch (id) {
                case GeoGame.UserData.Settings.ID.Sensitivity:
                    if (value == 1) {
                        userData.settings.speedRatioModify(true);
                    } else if (value == -1) {
                        userData.settings.speedRatioModify(false);
                    } else throw new Exception("value " + value);
                    break;
                default: throw new Exception("not implemented " + id);
            }
        }

        #region misc
        /// <summary>
        /// When the string has several lines, only the first line's height counts. The offset is
        /// 40% of that height plus linePad; for example, a height of 30 and a pad of 5 give (int)12
        /// + 5 = 17.
        /// </summary>
        public Vector2 FontDecalageForHalfHeight(SpriteFont font, int linePad, String str)
        {
            int height;
            if (str.Contains(Utils.newLine)) {
                String[] strLines = str.Split((Utils.newLine).ToCharArray());
                height = (int)font.MeasureString(strLines[0]).Y;
            } else {
                height = (int)font.MeasureString(str).Y;
            }
            
            return new Vector2(0, (int)(height * 0.4f) + linePad);
        }

        /// <summary>
        /// Looks up the current screen, so it throws when current holds an ID with no registered
        /// screen.
        /// </summary>
        public bool doesCurrentScreenAllowRepeat()
        {
            GameScreen screen = getGameScreen(currentGameScreenID);
            return screen.allowRepeat;
        }

        /// <summary>
        /// Turns the question screen's current alpha into a 0-to-1 fraction; for example, A = 128
        /// gives about 0.502.
        /// </summary>
        public float gameplayItemsAlpha()
        {
            return (questionScreen.colorAlpha(Color.White).A / 255.0f);
        }

        /// <summary>
        /// Throws while the score overlay still has X = 0. Otherwise the width runs up to 2.5 big
        /// pads left of the overlay; for example, X = 900 and PadBig.X = 20 give 900 - 50 = 850.
        /// </summary>
        public int QuestionMaxWidth {
            get {
                if (scoreScreen.overlayListName.rect.X == 0) throw new Exception("too early");
                return scoreScreen.overlayListName.rect.X - (int)(2.5f * scoreScreen.PadBig.X);
            }
        }

        /// <summary>
        /// Shifts the question left so that its right edge stays one big pad before the score
        /// overlay. For example, with overlay X = 900, pad 20, X = 800 and W = 120, the edge at 920
        /// reaches the limit of 880, so it returns 900 - 20 - 120 = 760.
        /// </summary>
        public int QuestionX_SoThatItDoesNotCoverScore(int currentX, int currentW)
        {
            if (scoreScreen.overlayListName.rect.X == 0) throw new Exception("too early");
            if (currentX + currentW >= scoreScreen.overlayListName.rect.X - (int)scoreScreen.PadBig.X)
            {
                return scoreScreen.overlayListName.rect.X - (int)scoreScreen.PadBig.X - currentW;
            }
            return currentX;
        }
        #endregion

        #region colors
        /// <summary>
        /// Converts a response time in milliseconds to a ratio with Score.speedRatio, then colors
        /// it like colorForRatio.
        /// </summary>
        public static Color colorForSpeed(float speedMilliSec)
        {
            return colorForRatio(GeoGame.Session.Score.speedRatio(speedMilliSec));
        }
        /// <summary>
        /// The ratio is clamped before the blend, so out-of-range values take the end colors and
        /// 0.5 gives the midpoint between green and red.
        /// </summary>
        public static Color colorForRatio(float ratio)
        {
            return Utils.LerpColor(colorMin, colorMax, Utils.clampRatio(ratio));
        }

        #endregion
    }
}
