/*
 * Runs the game's UI screens: builds a fixed list of screens once in LoadMenus, tracks which menu
 * screen has focus and which had it before, and drives every screen's Update and Draw each frame.
 * Entry points such as ShowMainMenu, SwitchPauseMenu, Exit, Back and the message-box handlers
 * change focus through GiveFocusTo, which disables the old screen before enabling the new one.
 * Update reads the game state from gameCallBacks to show or hide the gameplay overlays, and then
 * acts on deferred new-game flags that other screens set. LoadMenus must run before
 * roundLineManagerInit, and roundLineManagerInit must run before the first Draw, which otherwise
 * throws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System;
using System.Collections.Generic;

using static geo.GeoGame;
using static geo.Utils;
using geo.Location;

namespace geo.UI
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and automatically routes input to the
    /// topmost active screen
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region fields

        /// <summary>
        /// Supplies the view-projection matrix that DrawRoundLines passes to the round line
        /// manager.
        /// </summary>
        private DrawPerso draw;
        /// <summary>
        /// Source of every sprite font; the constructor copies four of them, and SetFontJapanese
        /// reads the Japanese one later.
        /// </summary>
        private Fonts fonts;
        #region internal instances

        /// <summary>
        /// Shared services copied from the game in the constructor; gameCallBacks is how this class
        /// reads pause, pad and game state and how it starts new sessions.
        /// </summary>
        public CallBacks gameCallBacks;
        public Session session;
        public Localization locales;
        public UserData userData;
        private ContentManager content;
        #endregion

        /// <summary>
        /// Flags that other screens set and the end of Update consumes. A set
        /// defferedNewChallengeGameConfirmed becomes defferedNewChallengeGame and launches a
        /// challenge session in the same Update call.
        /// </summary>
        public bool defferedNewCustomGame = false;
        public bool defferedNewChallengeGame = false;
        public bool defferedNewChallengeGameConfirmed = false;

        /// <summary>
        /// Kept in insertion order from LoadMenus: Draw walks it forwards, Update walks a copy
        /// backwards, and ScreenWithFocus and getScreen return the first match.
        /// </summary>
        private List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Per-frame snapshot of screens, rebuilt at the start of each Update; RemoveScreen also
        /// removes from it, so a screen removed mid-update is not updated later in the same frame.
        /// </summary>
        private List<GameScreen> screensToUpdate = new List<GameScreen>();

        /// <summary>
        /// Menu screen that currently holds focus; the Undefined.syst value means none, and
        /// GiveFocusTo then skips disabling an old screen.
        /// </summary>
        private GameScreenID currentScreenID;
        /// <summary>
        /// Screen that held focus before the last GiveFocusTo; read by Back on the Exit screen, by
        /// the exit-cancel handler and by wasOKBackAlreadyDrawnAsNotPopup.
        /// </summary>
        private GameScreenID previousScreenID;
        private SpriteBatch spriteBatch;
        private Texture2D blankTexture;
        /// <summary>
        /// True while the menu layer is open; ShowMainMenu and ExitMenu throw if it is not in the
        /// state they expect.
        /// </summary>
        private bool globalMenuSwitch;
        /// <summary>
        /// Value of globalMenuSwitch saved by Exit so that cancelling the exit box can put it back.
        /// </summary>
        private bool globalMenuSwitchBeforeExit;


        #region round lines
        /// <summary>
        /// Created in LoadMenus and set up by roundLineManagerInit; Draw refuses to run until that
        /// setup has happened.
        /// </summary>
        private RoundLineManager roundLineManager;
        // if a functions wants to pass NULL instead of a LinesManager
        public bool isRoundLineManagerInit = false;
        /// <summary>
        /// Line radius passed to every DrawRoundLines call.
        /// </summary>
        public int roundLineRadius = 2;
        #endregion

        #region screens

        /// <summary>
        /// Identifies each screen; getScreen looks screens up by this value and returns the first
        /// screen in the list that carries it.
        /// </summary>
        public enum GameScreenID
        {
            MainMenu,
            Options,
            Sensitivity,
            Controls,
            Borders,
            Exit,
            Credits,
            Question,
            Score,
            ChooseSkin,
            PadDisconnect,
            ChooseList,
            EndSession,
            LevelStart,
            PointsPopup,
            ConfirmNewGame,
            Saving,
            HighScores,
            Keyboard,
        }

        /// <summary>
        /// Visibility stage of a screen; Draw skips only Hidden screens, and Update waits for
        /// Hidden before enabling the next gameplay overlay.
        /// </summary>
        public enum ScreenState
        {
            TransitionOn,
            Active,
            TransitionOff,
            Hidden,
        }
        //
        // certain screens are tagged as gameplay screens.
        //
        // when the user press the PageUp/PageDown in the middle of a game,
        // certain screens are not drawn (Score and Question) for enabling a
        // clear screenshot.
        //
        public static bool isGameplayScreen(GameScreenID ID)
        {
            // These IDs are enabled and disabled by Update from the game state rather than by menu
            // focus. ScreenWithFocus ignores them except LevelStart, and Draw skips them in
            // screenshot mode.
            if (ID == GameScreenID.Question
            ||  ID == GameScreenID.Score
            ||  ID == GameScreenID.EndSession
            ||  ID == GameScreenID.LevelStart
            ||  ID == GameScreenID.Keyboard
            )
            { return true; }
            return false;
        }

        //
        // certain screens are labelled as Ok/Back screens
        // when they're shown, they should draw occasionnally the "O.K. - BACK" overlay
        //
        public static bool isOKBackScreen(GameScreenID ID)
        {
            // Every ID not in this list counts as an Ok/Back screen; for example Options gives
            // true and Score gives false.
            if (ID == GameScreenID.PadDisconnect
            ||  ID == GameScreenID.Score
            ||  ID == GameScreenID.Question
            ||  ID == GameScreenID.MainMenu
            ||  ID == GameScreenID.PointsPopup
            ||  ID == GameScreenID.Saving
            )
            { return false; }
            return true;
        }
        #endregion

        #region entry points

        /// <summary>
        /// Must follow LoadMenus, where roundLineManager is created; it sets the flag that Draw
        /// checks before drawing anything.
        /// </summary>
        public void roundLineManagerInit(GraphicsDevice d, ContentManager c)
        {
            roundLineManager.Init(d, c);
            isRoundLineManagerInit = true;
        }
        /// <summary>
        /// Forwards to the main menu screen, which exists only after LoadMenus.
        /// </summary>
        public void NotifyCanPurchase(bool canPurchase) {
            mainMenu.NotifyCanPurchase(canPurchase);
        }
        /// <summary>
        /// Forwards to the keyboard screen, which exists only after LoadMenus.
        /// </summary>
        public void NotifyGamerName(string gamerName) {
            keyboardScreen.NotifyGamerName(gamerName);
        }

        /// <summary>
        /// Converts a high-score list ID to a question list ID through the callbacks. The
        /// Undefined.syst result means there is no matching list, so null is returned; otherwise
        /// the ID's integer value indexes the small icon array filled in LoadMenus.
        /// </summary>
        public Texture2D ListIcon(UserData.HighScores.HSList.ID highScoreListID)
        {
            LocationData.ListID converted = gameCallBacks.HighScoreListID_to_QuestionListID(highScoreListID);
            if (converted == (LocationData.ListID)(Undefined.syst))
            {
                return null;
            }
            return textures.questionListIconsSmall[(int)converted];
        }

        /// <summary>
        /// The alpha argument replaces customColor's alpha; total real time in seconds and the
        /// "Standard" string are passed through to the round line manager.
        /// </summary>
        public void DrawRoundLines(List<RoundLine> lines, GameTime gameTime, byte alpha, Color customColor)
        {
            roundLineManager.Draw(lines, roundLineRadius, new Color(customColor, alpha), draw.ViewProjMatrixForRoundLine, (float)gameTime.TotalRealTime.TotalSeconds, "Standard");
        }

        /// <summary>
        /// Draws the up-arrow texture twice, flipping it vertically for the down arrow. An arrow
        /// pulses only while the screen is Active and can scroll that way; otherwise it is drawn in
        /// transparent white, so it takes no visible space. It uses the shared spriteBatch, so the
        /// call must sit between spBegin and spEnd.
        /// </summary>
        public void DrawScrollingInfo(GameScreen screen, GameTime gameTime)
        {
            spriteBatch.Draw(textures.arrowUp,  screen.scrollingUpRect, null, screen.ScreenState==ScreenState.Active ?  (screen.canScrollUp   ?   Utils.ColorWhitePulsing(gameTime)   :  Color.TransparentWhite)   : Color.TransparentWhite, 0f, Vector2.Zero, SpriteEffects.None,         0f);
            spriteBatch.Draw(textures.arrowUp,  screen.scrollingDownRect, null, screen.ScreenState==ScreenState.Active ?  (screen.canScrollDown ?   Utils.ColorWhitePulsing(gameTime)   :  Color.TransparentWhite)   : Color.TransparentWhite, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
        }

        /// <summary>
        /// Opens the shared batch with alpha blending, DrawPerso.spriteSort ordering and no state
        /// saving; every spDraw and DrawScrollingInfo call needs this first and spEnd afterwards.
        /// </summary>
        public void spBegin() {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, DrawPerso.spriteSort, SaveStateMode.None);
        }
        public void spEnd () {
            spriteBatch.End();
        }
        /// <summary>
        /// Short forms of spriteBatch.Draw with no rotation, a zero origin and layer depth 1.
        /// </summary>
        public void spDraw(Texture2D tex, Rectangle pos, Color col) {
            spriteBatch.Draw (tex, pos   , null    , col, 0f, Vector2.Zero, SpriteEffects.None, 1f);
        }
        public void spDraw(Texture2D tex, Rectangle dest, Rectangle src, Color col) {
            spriteBatch.Draw (tex, dest, src    , col, 0f, Vector2.Zero, SpriteEffects.None, 1f);
        }
        /// <summary>
        /// Full pass-through for callers that need rotation, origin, flipping or their own layer
        /// depth.
        /// </summary>
        public void spDraw(
                Texture2D texture,
                Rectangle destinationRectangle,
                Nullable<Rectangle> sourceRectangle,
                Color color,
                float rotation,
                Vector2 origin,
                SpriteEffects effects,
                float layerDepth
            )
        {
            spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth);
        }



        /// <summary>
        /// Walks screens in list order and returns the first active screen that is either not a
        /// gameplay screen or is LevelStart. Question, Score, EndSession and Keyboard are therefore
        /// never returned; for example, with MainMenu and Question both active, MainMenu is
        /// returned. Gives null when nothing qualifies.
        /// </summary>
        public GameScreen ScreenWithFocus
        {
            get
            {
                foreach (GameScreen gameScreen in screens)
                {
                    if (gameScreen.IsActive)
                    {
                        if (!isGameplayScreen(gameScreen.ID) || gameScreen.ID == GameScreenID.LevelStart)
                        {
                            return gameScreen;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The new-game confirmation box takes all input whenever it is not Hidden, even while it
        /// is still transitioning, ahead of whatever ScreenWithFocus would pick; with no focused
        /// screen the action is dropped.
        /// </summary>
        public void HandleInput(Input.Action action)
        {
            if (confirmNewGame.ScreenState != ScreenState.Hidden)
            {
                confirmNewGame.HandleInput(action);
                return;
            }
            GameScreen activeScreen = ScreenWithFocus;
            if (activeScreen != null)
            {
                activeScreen.HandleInput(action);
            }
        }

        /// <summary>
        /// Does nothing while the exit box already has focus, so a repeated exit request cannot
        /// overwrite the saved switch value. Otherwise it saves the menu switch, forces the menu on
        /// and focuses the Exit screen, which is the confirmExit box built in LoadMenus.
        /// </summary>
        public void Exit()
        {
            if (ScreenWithFocus != confirmExit)
            {

                globalMenuSwitchBeforeExit = globalMenuSwitch;
                globalMenuSwitch = true;
                GiveFocusTo(GameScreenID.Exit);
            }
        }

        #region screen-specific
        /// <summary>
        /// Maps the current screen to its parent, for example Borders to Options, then Options to
        /// MainMenu. Exit goes back to whatever previousScreenID holds. MainMenu only unpauses a
        /// paused game, and any ID without a case throws, so every screen that can call Back needs
        /// a case here.
        /// </summary>
        public void Back()
        {
            switch (currentScreenID) {
            #region Exit screen
                case GameScreenID.Exit:
                    GiveFocusTo(previousScreenID);
                    break;
            #endregion

            #region MainMenu screen
                case GameScreenID.MainMenu:
                    if (gameCallBacks.IsPaused) {
                        gameCallBacks.SwitchPause(); // chose "O.K." to quit
                    }
                    break;
            #endregion

            #region Options screen
                case GameScreenID.Options:
                    GiveFocusTo(GameScreenID.MainMenu);
                    break;
            #endregion

            #region Borders screen
                case GameScreenID.Borders:
                    GiveFocusTo(GameScreenID.Options);
                    break;
            #endregion

            #region Controls screen
                case GameScreenID.Controls:
                    GiveFocusTo(GameScreenID.Options);
                    break;
            #endregion

            #region Sensitivity screen
                case GameScreenID.Sensitivity:
                    GiveFocusTo(GameScreenID.Options);
                    break;
            #endregion

            #region Credits screen
                case GameScreenID.Credits:
                    GiveFocusTo(GameScreenID.MainMenu);
                    break;
            #endregion

            #region ChooseSkin screen
                case GameScreenID.ChooseSkin:
                    GiveFocusTo(GameScreenID.ChooseList);
                    break;
            #endregion

            #region ChooseList screen
                case GameScreenID.ChooseList:
                    GiveFocusTo(GameScreenID.MainMenu);
                    break;
            #endregion

            #region HighScores screen
                case GameScreenID.HighScores:
                    GiveFocusTo(GameScreenID.MainMenu);
                    break;
            #endregion

            #region ConfirmNewGame screen
                case GameScreenID.ConfirmNewGame:
                    GiveFocusTo(GameScreenID.MainMenu);
                    break;
            #endregion

                default:
                    throw new Exception("ScreenManager.Back(), current = " + currentScreenID);
            }
        }
        #endregion

        #region confirm exit

        /// <summary>
        /// Hides the exit box at once, without a transition, before starting the game's exit
        /// procedure.
        /// </summary>
        private void ConfirmExitMessageBoxAccepted(Object sender, EventArgs e)
        {
            confirmExit.DisableInstantly();
            gameCallBacks.ExitProcedureStart();
        }

        /// <summary>
        /// Restores the menu switch saved by Exit. If the menu was open, Back on the Exit screen
        /// returns focus to previousScreenID. If it was closed, only currentScreenID is rolled
        /// back, so no screen is enabled or disabled here.
        /// </summary>
        private void ConfirmExitMessageBoxCancelled(Object sender, EventArgs e)
        {
            globalMenuSwitch = globalMenuSwitchBeforeExit;
            if (globalMenuSwitch)
            {
                Back();
            }
            else
            {
                currentScreenID = previousScreenID;
            }
        }

        /// <summary>
        /// Restores the saved switch and marks MainMenu as current before calling Exit, so
        /// GiveFocusTo disables MainMenu and records it as the previous screen. Before any Exit
        /// call the saved value is its initial true, which turns the menu on.
        /// </summary>
        public void ConfirmExitAfterBuying()
        {
            globalMenuSwitch = globalMenuSwitchBeforeExit;
            currentScreenID = GameScreenID.MainMenu;
            Exit();
        }
        #endregion

        #region confirm new game

        /// <summary>
        /// Set by confirmScreen and read when the confirmation box is accepted.
        /// </summary>
        private MainMenuScreen.GameType confirmNewGameType;

        public void confirmScreen(MainMenuScreen.GameType gameType)
        {
            confirmNewGameType = gameType;
            GiveFocusTo(GameScreenID.ConfirmNewGame);
        }


        /// <summary>
        /// Challenge only raises the confirmed flag, which the next Update turns into a launched
        /// challenge session; Custom moves focus to the list chooser instead. Any other type
        /// throws.
        /// </summary>
        private void confirmNewGameAccepted(Object sender, EventArgs e)
        {
            switch (confirmNewGameType)
            {
                case MainMenuScreen.GameType.Challenge: {
                    defferedNewChallengeGameConfirmed = true;
                    break;
                }
                case MainMenuScreen.GameType.Custom: {
                    GiveFocusTo(GameScreenID.ChooseList);
                    break;
                }
                default: {
                    throw new Exception("confirm new game type unknown " + confirmNewGameType);
                }
            }
        }

        /// <summary>
        /// currentScreenID is ConfirmNewGame here, so Back returns focus to MainMenu.
        /// </summary>
        private void confirmNewGameCancelled(Object sender, EventArgs e)
        {
            Back();
        }

        #endregion

        #region level start
        /// <summary>
        /// Subscribed to the level-start screen's Cancelled event in LoadMenus; it takes no action.
        /// </summary>
        private void levelStartCancelled(Object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Copied from fonts in the constructor and bound to the string drawers in LoadContent.
        /// </summary>
        private SpriteFont Font, FontMenu, FontBig, FontQuestion;

        public int LineSpacingMenu;

        /// <summary>
        /// Created in the constructor and given a font and the shared spriteBatch in LoadContent.
        /// StringNotLocalized also uses the UI font, but SetFontJapanese leaves it unchanged.
        /// </summary>
        public StringDrawer StringD;
        public StringDrawer StringMenuD;
        public StringDrawer StringBigD;
        public StringDrawer StringDQuestion;
        public StringDrawer StringNotLocalized;
        #endregion
        #endregion

        #region accessors

        /// <summary>
        /// The setter skips the state checks that ShowMainMenu and ExitMenu enforce.
        /// </summary>
        public bool GlobalMenuSwitch
        {
            get { return globalMenuSwitch; }
            set { globalMenuSwitch = value; }
        }

        #endregion

        #region textures

        /// <summary>
        /// Texture holder filled by LoadMenus. The question list arrays are indexed by
        /// LocationData.ListID value, and langListIcons runs parallel to
        /// Localization.supportedLanguages.
        /// </summary>
        public class Textures
        {
            public Texture2D controls,
                             blank,
                             sensitivitySlider, sensitivityButton,
                             buttonA, buttonB, buttonX,
                             myNameHorizontal,
                             gameIconSmall,
                             arrowUp, arrowRight,
                             myLogoIcon,
                             skinDay, skinNight,
                             time,
                             distance,
                             keySmall, keyLarge, keyReturn;

            public Texture2D[] questionListIconsBig, questionListIconsSmall;
            public Texture2D[] langListIcons;
        }

        public Textures textures = new Textures();
        #endregion

        #region loaders
        /// <summary>
        /// Only copies services and sets the starting state; spriteBatch is created later in
        /// LoadContent, and screens are built in LoadMenus.
        /// </summary>
        public ScreenManager(GeoGame game, Texture2D blankTexture)
            : base(game)
        {
            content = Game.Content;
            session = game.session;
            gameCallBacks = game.callBacks;
            draw = game.draw;
            fonts = game.fonts;
            userData = game.userData;
            locales = game.locales;
            this.blankTexture = blankTexture;

            globalMenuSwitch = false;
            // ConfirmExitAfterBuying can read this before any Exit call has saved a value, so it
            // then turns the menu on.
            globalMenuSwitchBeforeExit = true;
            currentScreenID = GameScreenID.MainMenu;
            // Starting with no previous screen makes wasOKBackAlreadyDrawnAsNotPopup return true.
            previousScreenID = (GameScreenID)(Undefined.syst);

            Font = fonts.UI;
            FontMenu = fonts.UI_MENU;
            FontBig = fonts.UI_BIG;
            FontQuestion = fonts.UI_QUESTION;
            LineSpacingMenu = fonts.UI_MENU.LineSpacing;

            StringD = new StringDrawer();
            StringBigD = new StringDrawer();
            StringMenuD = new StringDrawer();
            StringNotLocalized = new StringDrawer();
            StringDQuestion = new StringDrawer();
        }

        # region screens

        private MainMenuScreen mainMenu;
        private MessageBoxScreen confirmNewGame;
        private ChooseSkinScreen chooseSkinScreen;
        private ChooseListScreen chooseListScreen;
        private MessageBoxScreen confirmExit;
        private string messageConfirmNewGame = "CONFIRM_NEW_GAME";
        public MessageBoxScreen padDisconnect;
        private string messageSaving = "SAVING_DONT_BE_STUPID";
        public MessageBoxScreen savingScreen;
        public QuestionScreen questionScreen;
        public ScoreScreen scoreScreen;
        public EndSessionScreen endSessionScreen;
        public LevelStartScreen levelStartScreen;
        public HighScoresScreen highScoresScreen;
        public KeyboardScreen keyboardScreen;
        public OptionsControlsScreen optionControlsScreen;
        /// <summary>
        /// Loads the shared textures, then builds each screen and adds it. The AddScreen order sets
        /// the list order, which drives Draw order, reverse Update order and ScreenWithFocus
        /// priority. Message boxes get their Accepted and Cancelled handlers before they are added.
        /// </summary>
        public void LoadMenus(Texture2D blankTexture, Texture2D myNameHorizontal, LocationData locData)
        {
            textures.controls = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "controller-mappings");
            textures.blank   = blankTexture;
            textures.myNameHorizontal = myNameHorizontal;
            textures.skinDay   =  Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.Independant, "skinDay");
            textures.skinNight =  Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.Independant, "skinNight");
            textures.sensitivitySlider = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "sensitivity-slider");
            textures.sensitivityButton = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "sensitivity-button");
            textures.buttonA = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "buttonA");
            textures.buttonB = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "buttonB");
            textures.buttonX = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "buttonX");
            textures.arrowUp   = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "arrow-blue-up");
            textures.arrowRight= Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "arrow-blue-right");
            textures.myLogoIcon= Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "melradex-logo");
            textures.gameIconSmall = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "GameIcon");
            textures.time      = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "time");
            textures.distance  = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "distance");
            textures.keySmall  = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.Independant, "keySmall");
            textures.keyLarge  = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.Independant, "keyLarge");
            textures.keyReturn = Utils.Textures.LoadTex(content, "textures/misc", Utils.Textures.TexSize.HD, "return");

            // Both arrays are sized by getListNumber. The loop starts at CAPITALS and stops at the
            // first value not defined in ListID, so the IDs must be consecutive from there and
            // each must stay below getListNumber to fit the arrays.
            textures.questionListIconsBig = new Texture2D[locData.getListNumber()];
            textures.questionListIconsSmall = new Texture2D[locData.getListNumber()];

            for (LocationData.ListID i = LocationData.ListID.CAPITALS; Enum.IsDefined(typeof(LocationData.ListID), i); i++)
            {
                // Asset names are the list's icon name plus a suffix; an icon name X gives X_BIG
                // and X_SMALL.
                string nameBig = locData.ListIconName(i) + "_BIG";
                string nameSmall = locData.ListIconName(i) + "_SMALL";
                textures.questionListIconsBig[(int)i]   = Utils.Textures.LoadTex(content, "textures/question-list-icons", Utils.Textures.TexSize.HD, nameBig);
                textures.questionListIconsSmall[(int)i] = Utils.Textures.LoadTex(content, "textures/question-list-icons", Utils.Textures.TexSize.HD, nameSmall);
            }

            // One icon per supported language, each loaded by using the language string as the
            // asset name.
            textures.langListIcons = new Texture2D[Localization.supportedLanguages.Length];
            for (int i = 0; i < Localization.supportedLanguages.Length; i++)
            {
                textures.langListIcons[i] = Utils.Textures.LoadTex(content, "textures/lang-icons", Utils.Textures.TexSize.HD, Localization.supportedLanguages[i]);
            }

            // Created here, so roundLineManagerInit can only be called after LoadMenus.
            roundLineManager = new RoundLineManager();

            mainMenu = new MainMenuScreen(this);
            AddScreen(mainMenu);
            AddScreen(chooseSkinScreen = new ChooseSkinScreen(this, textures.skinDay, textures.skinNight));
            AddScreen(new OptionsScreen(this));
            // Exit confirmation box; its handlers start the exit or undo the focus change made by
            // Exit.
            confirmExit = new MessageBoxScreen(this, GameScreenID.Exit, "EXIT_MESSAGE");
            confirmExit.Accepted += ConfirmExitMessageBoxAccepted;
            confirmExit.Cancelled += ConfirmExitMessageBoxCancelled;
            AddScreen(confirmExit);
            AddScreen(optionControlsScreen = new OptionsControlsScreen(this));
            AddScreen(new OptionsSensitivityScreen(this));
            AddScreen(new OptionsDisplayScreen(this));
            AddScreen(new Credits(this));
            AddScreen(scoreScreen = new ScoreScreen(this, textures.time, textures.distance));
            AddScreen(questionScreen = new QuestionScreen(this));
            // Starts with an empty message, which Update fills in each frame while the pad is
            // disconnected.
            AddScreen(padDisconnect = new MessageBoxScreen(this, GameScreenID.PadDisconnect, ""));
            AddScreen(chooseListScreen = new ChooseListScreen(this, locData, textures.questionListIconsBig, locales));
            AddScreen(endSessionScreen = new EndSessionScreen(this, textures.buttonX));
            levelStartScreen = new LevelStartScreen(this, textures.questionListIconsBig);
            levelStartScreen.Cancelled += levelStartCancelled;
            AddScreen(levelStartScreen);
            // Accepted and Cancelled route through confirmNewGameType, which confirmScreen sets
            // before giving this box focus.
            confirmNewGame = new MessageBoxScreen(this, GameScreenID.ConfirmNewGame, messageConfirmNewGame);
            confirmNewGame.Accepted += confirmNewGameAccepted;
            confirmNewGame.Cancelled += confirmNewGameCancelled;
            AddScreen(confirmNewGame);
            // Drawn after every other screen by Draw whenever it is not Hidden.
            AddScreen(savingScreen = new MessageBoxScreen(this, GameScreenID.Saving, messageSaving, MenuScreen.OverlayTypeY.Down));
            AddScreen(highScoresScreen = new HighScoresScreen(this, userData));
            AddScreen(keyboardScreen = new KeyboardScreen(this, textures.keySmall, textures.keyLarge, textures.keyReturn));
        }

        #endregion
        #endregion

        /// <summary>
        /// The score screen is reset before the question data and the current locales reach the
        /// question screen.
        /// </summary>
        public void NewQuestion(QuestionScreen.Type type, int locNameID, int countryID, int continentID, int provinceID, int pop, int worldHeritageID)
        {
            scoreScreen.NewQuestion();
            questionScreen.NewQuestion(type, locNameID, countryID, continentID, provinceID, pop, worldHeritageID, locales);
        }
        #region OK back overlay

        #region main menu
        // accessor, actual modification function is in mainMenu
        // as callbacks as also in gameScreen
        //
        public int QuestionMaxWidth
        {
            // An overlay X of 0 is treated as not yet positioned and throws. Otherwise the width
            // ends two and a half pads left of the list-name overlay; for example X 1000 and
            // PadBig.X 20 give 1000 - 50 = 950.
            get
            {
                if (scoreScreen.overlayListName.rect.X == 0)
                {
                    throw new Exception("too early");
                }
                return (scoreScreen.overlayListName.rect.X - (int)(2.5f * scoreScreen.PadBig.X));
            }
        }
        /// <summary>
        /// Keeps the question's right edge at least one pad left of the list-name overlay. With
        /// overlay X 1000 and pad 20 the limit is 980: x 900 and width 150 reach 1050, so x becomes
        /// 830; x 800 and width 150 reach 950 and stay at 800.
        /// </summary>
        public int QuestionX_SoThatItDoesNotCoverScore(int currentX, int currentW)
        {
            if (scoreScreen.overlayListName.rect.X == 0)
            {
                throw new Exception("too early");
            }
            if (currentX +  currentW >= scoreScreen.overlayListName.rect.X - (int)(scoreScreen.PadBig.X))
            {
                return (scoreScreen.overlayListName.rect.X - (int)(scoreScreen.PadBig.X) - currentW);
            }
            return currentX;
        }

        #endregion
        #region colors
        // this is public because the timer screen also uses colors to differenciate records/fails
        public static Color lineColorDefault = new Color(0, 120f / 255f, 1);
        /// <summary>
        /// The colour runs from green at ratio 0 toward red at ratio 1, after Utils.clampRatio is
        /// applied to the ratio.
        /// </summary>
        private static Color colorMin = Color.Green;
        private static Color colorMax = Color.Red;
        /// <summary>
        /// Turns a speed in milliseconds into a ratio through Session.Score.speedRatio, then into a
        /// colour through colorForRatio.
        /// </summary>
        public static Color colorForSpeed(float speedMilliSec)
        {
            return colorForRatio(Session.Score.speedRatio(speedMilliSec));
        }
        public static Color colorForRatio(float ratio)
        {
            return Utils.LerpColor(colorMin, colorMax, Utils.clampRatio(ratio));
        }
        #endregion
        /// <summary>
        /// Returns how far maxX reaches past one pad left of the Ok/Back overlay, or 0 when it does
        /// not. With overlay X 900 and pad 20 the limit is 880, so maxX 900 gives 20 and maxX 850
        /// gives 0.
        /// </summary>
        public int OffsetDontOverlapOKBack(int maxX)
        {
            int overlap = maxX - (mainMenu.positionXoverlayOKBack - (int)mainMenu.PadBig.X);
            if (overlap <= 0)
            {
                return 0;
            }
            return overlap;
        }
        /// <summary>
        /// True when maxY lies below the overlay's top edge; for example overlay Y 600 with maxY
        /// 610 gives true.
        /// </summary>
        public bool OverlapOkBack_dimY(int maxY)
        {
            return maxY > mainMenu.positionYoverlayOKBack;
        }
        public Vector2 OKBackSize
        {
            get
            {
                return mainMenu.OKBackSize;
            }
        }

        #endregion

        #region UI entry points

        /// <summary>
        /// Throws if the menu is already open. Without a hint it re-enables the screen that was
        /// current when the menu last closed. With a high-score list hint it opens the high-score
        /// screen directly on that list.
        /// </summary>
        public void ShowMainMenu(UserData.HighScores.HSList.ID highScoreID)
        {
            if (globalMenuSwitch)
            {
                throw new Exception("big bug");
            }
            globalMenuSwitch = true;
            mainMenu.setPause(gameCallBacks.IsPaused);

            if (highScoreID == (UserData.HighScores.HSList.ID)(Undefined.syst))
            {
                // typical toggle. previousID is actually used as "bool firstEmpty"
                GameScreenID tmpID = currentScreenID;
                // Clearing currentScreenID stops GiveFocusTo from disabling the screen it is about
                // to enable, and makes GiveFocusTo record the Undefined.syst value as the previous
                // screen.
                currentScreenID = (GameScreenID)(Undefined.syst);
                GiveFocusTo(tmpID);
            }
            else
            {
                // we have a hint
                previousScreenID = (GameScreenID)(Undefined.syst);
                currentScreenID = GameScreenID.HighScores;
                // Enabled directly rather than through GiveFocusTo, so no old screen is disabled
                // and resetScrolling is not called.
                highScoresScreen.Enable(highScoreID);
            }
        }

        public void ShowMainMenu() {
            ShowMainMenu((UserData.HighScores.HSList.ID)(Undefined.syst));
        }
        /// <summary>
        /// Lets callers open the menu without tripping the already-open exception in ShowMainMenu.
        /// </summary>
        public void ShowMainMenuIfNecessary()
        {
            if (!globalMenuSwitch)
            {
                ShowMainMenu();
            }
        }

        /// <summary>
        /// Toggles the menu layer and keeps globalMenuSwitch consistent with what is shown.
        /// </summary>
        public void SwitchPauseMenu()
        {
            if (globalMenuSwitch)
            {
                ExitMenu();
            }
            else
            {
                ShowMainMenu();
            }
        }

        /// <summary>
        /// Throws if the menu is already closed. It hides the focused screen but keeps
        /// currentScreenID, so the next ShowMainMenu reopens the same screen.
        /// </summary>
        public void ExitMenu()
        {
            if (!globalMenuSwitch)
            {
                throw new Exception("big bug");
            }
            globalMenuSwitch = false;
            GameScreen screen = getScreen(currentScreenID);
            screen.Disable();
        }

        /// <summary>
        /// True only while the menu is open and the exit box holds focus.
        /// </summary>
        public bool IsExitScreenActive
        {
            get
            {
                return globalMenuSwitch && currentScreenID == GameScreenID.Exit;
            }
        }

        /// <summary>
        /// Linear search in list order; throws when no screen has the ID, for example before
        /// LoadMenus has run.
        /// </summary>
        public GameScreen getScreen(GameScreenID ID)
        {
            foreach (GameScreen gameScreen in screens)
            {
                if (gameScreen.ID == ID)
                {
                    return gameScreen;
                }
            }
            throw new Exception("ScreenManager.currentGameScreen(" + ID + ") not found");
        }

        /// <summary>
        /// The old screen is disabled before the IDs shift, so previousScreenID records the screen
        /// that just lost focus. The new screen's scrolling is reset before it is enabled. Example:
        /// from Options, GiveFocusTo(Controls) disables Options and sets previous to Options and
        /// current to Controls.
        /// </summary>
        public void GiveFocusTo(GameScreenID ID)
        {
            if (currentScreenID != (GameScreenID)(Undefined.syst))
            {
                GameScreen screen = getScreen(currentScreenID);
                screen.Disable();
            }
            previousScreenID = currentScreenID;
            currentScreenID = ID;
            GameScreen currentScreen = getScreen(currentScreenID);
            currentScreen.resetScrolling();
            currentScreen.Enable();
        }

        /// <summary>
        /// True when the menu was just opened through ShowMainMenu, which leaves previousScreenID
        /// at the Undefined.syst value, or when focus came from the Exit box.
        /// </summary>
        public bool wasOKBackAlreadyDrawnAsNotPopup()
        {
            return (previousScreenID == (GameScreenID)(Undefined.syst) || previousScreenID == GameScreenID.Exit);
        }

        #endregion

        #region loading load
        /// <summary>
        /// Creates the spriteBatch shared by the sp helpers, DrawScrollingInfo and the string
        /// drawers, then binds each drawer to its font.
        /// </summary>
        protected override void LoadContent()
        {
            // gfx
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteBatch.Name = "ScreenManager";
            StringD.Reset(Font, spriteBatch);
            StringMenuD.Reset(FontMenu, spriteBatch);
            StringBigD.Reset(FontBig, spriteBatch);
            StringDQuestion.Reset(FontQuestion, spriteBatch);
            StringNotLocalized.Reset(Font, spriteBatch);
        }

        /// <summary>
        /// Switches only the general and menu drawers to the Japanese font and passes the
        /// GraphicsDevice rather than the shared batch; InitPost later points these two drawers
        /// back at spriteBatch.
        /// </summary>
        public void SetFontJapanese()
        {
            StringD.Reset(fonts.UI_JAP, GraphicsDevice);
            StringMenuD.Reset(fonts.UI_JAP, GraphicsDevice);
        }

        /// <summary>
        /// Rebinds the two drawers that SetFontJapanese changes to the shared spriteBatch.
        /// </summary>
        public void InitPost()
        {
            // only the draw is initialized, not Update()!!
            StringD.UpdateSpriteBatch(spriteBatch);
            StringMenuD.UpdateSpriteBatch(spriteBatch);
        }
        #endregion
        #region Update

        /// <summary>
        /// Works in three phases: show or hide gameplay overlays from the game state, update every
        /// screen, then act on deferred new-game requests.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            screensToUpdate.Clear();


            bool introDrawn = gameCallBacks.IntroShouldDrawGameName;
            // While game info should not be drawn, every gameplay screen is hidden and the state
            // switch is skipped.
            if (!gameCallBacks.shouldGameInfoBeDrawn(gameTime))
            {
                foreach (GameScreen gameScreen in screens)
                {
                    if (isGameplayScreen(gameScreen.ID))
                    {
                        gameScreen.DisableIfNecessary();
                    }
                }
            }
            else {
                // Each overlay waits until the one before it is fully Hidden, so enabling may take
                // several frames while a transition finishes. States with no case leave every
                // overlay unchanged.
                switch(gameCallBacks.currentState)
                { 
                #region state: END_SESSION
                    case State.StateType.END_SESSION:
                        endSessionScreen.EnableIfNecessary();
                        break;
                #endregion
                #region state: START_LEVEL
                    case State.StateType.START_LEVEL:
                        endSessionScreen.DisableIfNecessary();
                        if (endSessionScreen.ScreenState != ScreenManager.ScreenState.Hidden) {
                            break;
                        }
                        levelStartScreen.EnableIfNecessary();
                        break;
                #endregion
                #region state: NEW_HIGH_SCORE
                    case State.StateType.NEW_HIGH_SCORE:
                        endSessionScreen.DisableIfNecessary();
                        // The keyboard opens only after the end-of-session screen has hidden, and
                        // it is not reopened once it reports Finished.
                        if (endSessionScreen.ScreenState != ScreenManager.ScreenState.Hidden || keyboardScreen.Finished) {
                            break;
                        }
                        keyboardScreen.EnableIfNecessary();
                        break;
                #endregion
                #region state: CHOOSING, SOLUTION_DROP_RED_PIN, SOLUTION_MOVE_TO_CORRECT
                    case State.StateType.CHOOSING:
                    case State.StateType.SOLUTION_DROP_RED_PIN:
                    case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                        levelStartScreen.DisableIfNecessary();
                        endSessionScreen.DisableIfNecessary();
                        // Score and question appear only after both the level-start and
                        // end-of-session screens have fully hidden.
                        if (levelStartScreen.ScreenState == ScreenManager.ScreenState.Hidden
                        &&  endSessionScreen.ScreenState == ScreenManager.ScreenState.Hidden) {
                        
                            scoreScreen   .EnableIfNecessary();
                            questionScreen.EnableIfNecessary();
                        }
                        break;
                #endregion
                }
            }

            // Copies the list so that screens removed during an update are not visited afterwards.
            foreach (GameScreen gameScreen in screens)
            {
                screensToUpdate.Add(gameScreen);
            } 

            while (screensToUpdate.Count > 0)
            {
                // Taking from the end means the last screen added in LoadMenus is updated first.
                GameScreen gameScreen = screensToUpdate[screensToUpdate.Count - 1];

                // The message is rebuilt every frame while the pad is out: two localized lines,
                // with the current player index number appended directly after the second.
                if (gameScreen.ID == GameScreenID.PadDisconnect
                &&  !gameCallBacks.IsPadConnected)
                {
                    padDisconnect.Message = locales.get("PAD_DISCONNECT_LINE1")
                                          + Utils.newLine
                                          + locales.get("PAD_DISCONNECT_LINE2")
                                          + gameCallBacks.CurrentPlayerIndexNumber;
                    padDisconnect.messageResolved = true;
                }
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);
                gameScreen.Update(gameTime);
            }

            // A challenge request during a session first asks for confirmation. Accepting sets the
            // confirmed flag, which the next Update turns back into defferedNewChallengeGame; this
            // time the confirmation block is skipped because the confirmed block runs after it,
            // and the launch below happens in that same call.
            if(defferedNewChallengeGame && (gameCallBacks.currentState != State.StateType.BETWEEN_SESSIONS))
            {
                confirmScreen(MainMenuScreen.GameType.Challenge);
                defferedNewChallengeGame = false;
            }
            if (defferedNewChallengeGameConfirmed)
            {
                defferedNewChallengeGame = true;
                defferedNewChallengeGameConfirmed = false;
            }

            // Launches the session with the challenge flag and the skin and list chosen on their
            // screens, clears both flags, and marks MainMenu as current without enabling it.
            if(defferedNewCustomGame || defferedNewChallengeGame)
            {
                gameCallBacks.NewSessions(gameTime, new LaunchInfo(defferedNewChallengeGame, chooseSkinScreen.Value, chooseListScreen.Value, 1));
                defferedNewCustomGame = false;
                defferedNewChallengeGame = false;
                currentScreenID = GameScreenID.MainMenu;
            }
        }

        #endregion
        #region Draw
        public override void Draw(GameTime gameTime)
        {
            // roundLineManagerInit must have run first.
            if (!isRoundLineManagerInit)
            {
                throw new Exception("round line manager not initialized");
            }

            bool saving = false;
            bool padDeconnected = false;
            List<GameScreen> toBeDrawn = new List<GameScreen>();


            // Sorts out the pad-disconnect and saving screens when they are visible, so that they
            // can be drawn alone or last; every other screen keeps list order.
            foreach (GameScreen gameScreen in screens)
            {
                if (gameScreen.ID == GameScreenID.PadDisconnect
                &&  gameScreen.ScreenState != ScreenState.Hidden)
                {
                    padDeconnected = true;
                }
                else if (gameScreen.ID == GameScreenID.Saving && gameScreen.ScreenState != ScreenState.Hidden)
                {
                    saving = true;
                }
                else
                {
                    toBeDrawn.Add(gameScreen);
                }
            }
            // A visible pad-disconnect box replaces all other drawing for this frame.
            if (padDeconnected)
            {
                padDisconnect.Draw(gameTime);
                return; // no other screen is drawn. hence we don't want to draw the saving screen underneath
            }

            foreach (GameScreen gameScreen in toBeDrawn)
            {
                if (gameScreen.ScreenState != ScreenState.Hidden)
                {
                    // In screenshot mode the gameplay overlays are skipped, while menu screens are
                    // still drawn.
                    if(!isGameplayScreen(gameScreen.ID) ||  !gameCallBacks.ScreenshotMode)
                    {
                        gameScreen.Draw(gameTime);
                    }
                }
            }
            // Drawn last so the saving box sits over every other screen.
            if (saving)
            {
                savingScreen.Draw(gameTime);
            }
        }

        #endregion



        /// <summary>
        /// Initializes the screen before adding it; there is no duplicate check, so adding the same
        /// screen twice makes it update and draw twice.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.Initialize();
            screens.Add(screen);
        }

        /// <summary>
        /// Passes the locales to every screen in list order.
        /// </summary>
        public void resolveStrings (Localization locales)
        {
            foreach (GameScreen screen in screens)
            {
                screen.resolveStrings(locales);
            }
        }

        /// <summary>
        /// Also removes the screen from the per-frame snapshot, so a removal during Update takes
        /// effect within the same frame.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the manager's list through it.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Runs its own Begin and End, so it must not be called between spBegin and spEnd. An alpha
        /// of 0 leaves the frame unchanged, and 255 covers the whole viewport in black.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color(0, 0, 0, (byte)alpha));

            spriteBatch.End();
        }

        /// <summary>
        /// Only sensitivity is handled: 1 calls speedRatioModify(true), -1 calls
        /// speedRatioModify(false), and the result is returned. Any other value or setting ID
        /// throws.
        /// </summary>
        public bool settingChanged(UserData.Settings.ID id, int value)
        {
            switch (id)
            {
                case UserData.Settings.ID.Sensitivity: 
                {
                    if (value == 1) {
                        return userData.settings.speedRatioModify(true);
                    } else if (value == -1) {
                        return userData.settings.speedRatioModify(false);
                    } else {
                        throw new Exception("value " + value);
                    }
                }
                default:{
                    throw new Exception("not implemented " + id); 
                }
            }
        }

        /// <summary>
        /// Reads allowRepeat from the screen that currentScreenID names, found through getScreen.
        /// </summary>
        public bool doesCurrentScreenAllowRepeat()
        {
            GameScreen gameScreen = getScreen(currentScreenID);
            return gameScreen.allowRepeat;
        }

        /// <summary>
        /// Runs opaque white through the question screen's alpha and scales the result to 0 to 1;
        /// for example an alpha of 255 gives 1 and 0 gives 0.
        /// </summary>
        public float gameplayItemsAlpha()
        {
             return questionScreen.colorAlpha(Color.White).A/255f;
        }
    }
}
