/*
 * Runs a 3D globe quiz on XNA. The player turns and zooms a globe to aim at a named place, a pin
 * drops on the aimed spot, and the camera flies to the true spot while a coloured path is drawn
 * and points are scored for speed and distance. GeoGame's Update and Draw branch on State.current,
 * and changeState does the setup each state needs on entry. Most subsystems are built on a worker
 * thread that BackgroundLaunch starts from Initialize, through CallBacks.StartupLoadContent, and
 * Update and Draw show only the splash until StatusContentLoad reaches Done. Nested classes, menus
 * and worker threads reach the game's shared state through CallBacks, while Session, UserData and
 * BackgroundLaunch handle scoring, saved settings and high scores, and threaded loads and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using geo.Location;
using System.IO;

namespace geo
{
    /// <summary>
    /// Holds every subsystem as a field. Only draw, callBacks, splashScreen, UI, state, fonts,
    /// audio and backgroundLaunch are created on the main thread. The rest are null until the
    /// loading thread has run the POST_INIT_VARS step or a later step.
    /// </summary>
    public class GeoGame : Game
    {
        /// <summary>
        /// Location lists and the list in use. It is built in InitializePost, and changeState draws
        /// each question's answer from it.
        /// </summary>
        private LocationData locData;

        /// <summary>
        /// Holds the splash, sight, quit-trial and price textures, plus the frame-rate strings.
        /// </summary>
        private UIclass UI;

        /// <summary>
        /// Built on the loading thread, so Update must not read it before statusContentLoad reports
        /// that everything is available.
        /// </summary>
        private Input input;
        /// <summary>
        /// Ribbon drawn along the camera's fly-over from the pin to the answer. Its lists are
        /// created in InitializePost and its effect is loaded in the SHADER_EFFECTS step.
        /// </summary>
        private Chemin chemin;

        private Background background;
        private Flags flags;
        /// <summary>
        /// Converts between the rotation angles and latitude/longitude angles in degrees.
        /// </summary>
        private View view;
        /// <summary>
        /// Settings of the running session, or of the current challenge level. NewSessions replaces
        /// it and challengeLoadAndIncrement edits it. It stays null until the first session, which
        /// isInputAllowed guards against.
        /// </summary>
        private LaunchInfo launchInfo;
        public Intro intro;

        /// <summary>
        /// Passed to LoadSave and Record as their name.
        /// </summary>
        public static string GameName = "Globe Clicker";
        public Session session;
        /// <summary>
        /// Filled when the pin drops, by computeMoveToCorrect in changeState. Flags, Chemin and the
        /// isDirectionToEast callback read it until the next drop.
        /// </summary>
        public DirectionDeplacement directionMoveToCorrect;
        public Fonts fonts;
        public DrawPerso draw;
        public Localization locales;
        public Rotation rotation;
        public Zoom zoom;
        public Planets planets;
        public State state;
        public SplashScreen splashScreen;
        public UserData userData;
        /// <summary>
        /// Added to Components in the UI loading step, so base.Update and base.Draw update and draw
        /// it along with the other components.
        /// </summary>
        public geo.UI.ScreenManager menu;
        public CallBacks callBacks;
        public ChallengeMode challengeMode;
        /// <summary>
        /// Created last in InitializePost, which is why Update and Draw test it for null before
        /// using it.
        /// </summary>
        public Utils.Record record;
        public GeoAudio audio;

        /// <summary>
        /// Rotates the globe model so longitude 0 faces the camera along +X before the player's
        /// rotations are applied.
        /// </summary>
        public static Matrix matrixBase = Matrix.Identity * Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateRotationY(MathHelper.ToRadians(90));
 
        /// <summary>
        /// Used for the main ContentManager, for the data folder paths in InitializePost, and for
        /// the separate ContentManager that each country flag gets.
        /// </summary>
        public static string loadingContentRootDirName = "Content/";
        private Utils.LoadSave loadSaveManager;

        /// <summary>
        /// Miss distance at which the path colour reaches pure red. Session.reset also uses it as
        /// the base of maxMiles, the distance at which accuracy points drop to zero.
        /// </summary>
        public static float ConstantDistanceMaxMilesBeforeCheminIsRed = 6000.0f; 
        /// <summary>
        /// Span in milliseconds, after the first speedMinimumMillisec, over which speed points fall
        /// from 300 to 0.
        /// </summary>
        public static float ConstantTimeMaxMilliSecondsBeforeTimeIsRed = 8000.0f;
        /// <summary>
        /// Mean circumference of the Earth in miles. It turns angle changes into miles and scales
        /// both the fly-over length and the final zoom after a miss.
        /// </summary>
        private static float ConstantCircumferenceMeanMiles = 24880.615f;
        /// <summary>
        /// A miss shorter than this many miles earns Score.PointsPerfect and plays the tada sound.
        /// </summary>
        public static double ConstantDistancePerfectMiles = 40.0d;
        /// <summary>
        /// Questions per session, copied into Score.MaxQuestions.
        /// </summary>
        public static int ConstantMaxQuestionsDefault = 8;

        private BackgroundLaunch backgroundLaunch;
        /// <summary>
        /// The viewport size, read once in Initialize and handed to the splash, background, sight
        /// and recorder. It is not read again later.
        /// </summary>
        private int WIDTH;
        private int HEIGHT;

        /// <summary>
        /// Taken from the OS culture in Initialize. It picks the fonts and the language of the
        /// loading message, and it is the first value of Settings.lang.
        /// </summary>
        public Localization.LangID languageSystem;

        /// <summary>
        /// Globe angles at the moment the pin drops. Its longitude may be moved by ±360 degrees in
        /// changeState so the fly-over takes the shorter way.
        /// </summary>
        private LocationData.LocationAnglesDeg locationChosen;
        /// <summary>
        /// The answer to the current question. A placeholder until changeState first enters
        /// CHOOSING, and read from a worker thread by CallBacks.LoadCountryFlag.
        /// </summary>
        private LocationData.Location locationToFind;
        /// <summary>
        /// Base orientation times the player's rotation. It is rebuilt by UpdateMatrixWorld each
        /// time a rotation is accepted, and is used by Draw, the path and the flags.
        /// </summary>
        private Matrix matrixWorld;

        /// <summary>
        /// Counts the Update calls that got past the recorder check. UI.updateFPS uses it for its
        /// 60-frame average, and Draw uses it to send every other frame to the recorder.
        /// </summary>
        public int CurrentFrame
        {
            get { return currentFrame; }
        }

        public GeoGame()
            : base()
        {
            // DrawPerso creates the GraphicsDeviceManager here. XNA needs that object to exist
            // before Initialize runs.
            draw = new DrawPerso(this);

            Content.RootDirectory = loadingContentRootDirName;

            // The gamer services component is what makes the Guide, SignedInGamer and presence
            // calls in CallBacks work.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }
  
  
        /// <summary>
        /// base.Initialize runs first so the graphics device exists before the viewport is read.
        /// The rest of the loading runs on a background thread started at the end.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The viewport matches the back buffer DrawPerso asked for: 1280 wide, with the height
            // from the display's aspect ratio.
            WIDTH = draw.device.GraphicsDevice.Viewport.Width;
            HEIGHT = draw.device.GraphicsDevice.Viewport.Height;

            // Creates the SpriteBatch and the screen position of the loading message. Both are
            // needed before the splash can draw.
            draw.Initialize();

            // CallBacks is created before SplashScreen, UIclass, State and BackgroundLaunch,
            // because each of them keeps a reference to it.
            callBacks = new CallBacks(this);
            splashScreen = new SplashScreen(callBacks);

            UI = new GeoGame.UIclass(callBacks);

            // The splash textures load on the main thread, so the splash can be drawn on the first
            // frame while everything else is still loading.
            UI.texBlack = Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.Independant, "black");
            UI.texPresents = Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.Independant, "presents");
            UI.texMyNameSplashScreen = Utils.Textures.LoadTex(Content, "textures/misc", draw.TexSizeHdOrSd, "myNameSplashScreen");
            UI.texGameNameBig = Utils.Textures.LoadTex(Content, "textures/misc", draw.TexSizeHdOrSd, "gameNameBig");
            UI.texMyNameHorizontal = Utils.Textures.LoadTex(Content, "textures/misc", draw.TexSizeHdOrSd, "myNameHorizontal");
            // Lays out the splash rectangles from the viewport size and the texture aspect ratios.
            splashScreen.Initialize(WIDTH, HEIGHT, UI.texBlack, UI.texMyNameSplashScreen, UI.texPresents, UI.texGameNameBig);

            // State exists from the start because Update reads statusContentLoad on every frame,
            // even before any content has loaded.
            state = new State(callBacks);
            state.Initialize();
            state.current = State.StateType.SPLASH_SCREEN;

            // Only German, Japanese, French and Spanish are recognised. Any other system language
            // falls back to English.
            string lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
            if (lang == "DE")
                languageSystem = Localization.LangID.German;
            else if (lang == "JA")
                languageSystem = Localization.LangID.Japanese;
            else if (lang == "FR")
                languageSystem = Localization.LangID.French;
            else if (lang == "ES")
                languageSystem = Localization.LangID.Spanish;
            else
                languageSystem = Localization.LangID.English;

            fonts = new Fonts();
            // The font size is chosen from the desktop display width, not from the back buffer.
            fonts.Load(Content, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width, draw.spriteBatch, languageSystem, draw.device.GraphicsDevice);
  
            // Sounds load on the main thread, so the menu and flag-drop clicks can play as soon as
            // they are needed.
            audio = new GeoAudio();
            audio.Initialize(Content);

            // Every task id starts as finished, which means it is free to launch.
            backgroundLaunch = new BackgroundLaunch(callBacks);

            // Starts the worker thread that runs CallBacks.StartupLoadContent. Initialize returns
            // at once. Update then keeps showing the splash until the last loading stage reports
            // Done.
            backgroundLaunch.Launch(BackgroundLaunch.ID.StartupLoadContent);
        }
  
  
        /// <summary>
        /// This is the first step run on the startup loading thread. Every object that Update uses
        /// after loading is built here.
        /// </summary>
        private void InitializePost()
        {
            // The save/load manager for settings and high scores. Its state drives the
            // storage-device steps in the BETWEEN_SESSIONS case of Update.
            loadSaveManager = new Utils.LoadSave(GameName);

            userData = new UserData();

            // Strings are loaded before the location data, because locData.LoadContent takes the
            // locales.
            locales = new Localization();
            locales.LoadContent("/" + loadingContentRootDirName + "/Data/strings/");

            locData = new LocationData(this, "/" + loadingContentRootDirName + "/Data/location/");
            locData.LoadContent(locales);

            // Settings and high scores are built after locData and locales exist. The HighScores
            // constructor asks locData for each list's name id.
            userData.Initialize(loadSaveManager, locData, locales, callBacks, languageSystem);

            // The Input constructor takes the whole game, and InitializePost finishes its setup
            // now that the other fields it may use exist.
            input = new Input(this);
            input.InitializePost();

            // The session keeps userData so that its Score can format distances in the player's
            // chosen units.
            session = new Session(userData);
            chemin = new Chemin();
            background = new Background();

            // Placeholder values. changeState replaces both before they are used.
            locationChosen = new LocationData.LocationAnglesDeg();
            locationToFind = new LocationData.Location();

            // The order matters. Planets needs the settings and draw.lighting, Zoom needs the
            // background and the state, and Intro reads callBacks, draw, zoom and rotation.
            // Intro's constructor also sets the starting rotation.
            view = new View(this);
            planets = new Planets(userData.settings, draw.lighting);
            zoom = new Zoom(draw, background, state);
            rotation = new Rotation(this);
            intro = new Intro(this);
            challengeMode = new ChallengeMode();

            // Vertex format for the path's VertexPositionColor triangles.
            chemin.solutionPtrVertexDeclaration = new VertexDeclaration(draw.device.GraphicsDevice, VertexPositionColor.VertexElements);
            chemin.cheminPoints = new List<VertexPositionColor>();
            chemin.cheminIndices = new List<int>();

            // Sets the background alpha for the current skin. Skin 0 is the day skin, so the alpha
            // starts at 0.75.
            background.initialise(planets.isCurrentSkinDark(), WIDTH, HEIGHT);

            // Builds the projection and puts the camera at camPosMax on +X, looking at the globe's
            // centre.
            draw.InitializePost();
            // Builds the world matrix from the rotation that Intro's constructor set.
            UpdateMatrixWorld();

            directionMoveToCorrect = new DirectionDeplacement();

            // zoomRatio and the view matrix are computed from the starting camera position.
            zoom.updateZoomRatio();
            draw.updateMatrixView();

            // Centres the sight rectangle in the viewport.
            UI.InitializePost(WIDTH, HEIGHT);
            // -1 is the "no list to show" marker tested in Update.
            state.highScoreListToShow = (UserData.HighScores.HSList.ID)(Utils.Undefined.syst);

            // Created last, so the null checks on record in Update and Draw stay true until every
            // other system exists.
            record = new Utils.Record(base.GraphicsDevice, GameName, WIDTH, HEIGHT);
        }

        /// <summary>
        /// Runs one startup step. StartupLoadContent sets the order, and steps that read objects
        /// built by POST_INIT_VARS must come after it.
        /// </summary>
        protected void LoadContentStepByStep(LoadingStatus loadingStatus)
        {
            // NONE, TEST_LOCATION_DATA and DONE have no case here and do nothing.
            switch (loadingStatus)
            {
                case LoadingStatus.POST_INIT_VARS:
                    InitializePost();
                    break;
                case LoadingStatus.TEXTURE_BORDERS:
                    // After this step StartupLoadContent calls Next, which sets availableBorders,
                    // and Draw then stops forcing the borders off.
                    planets.borders.load(Content);
                    break;
                case LoadingStatus.TEXTURE_BORDERS_USA:
                    planets.borders.loadUSAFedStates(Content);
                    break;
                case LoadingStatus.TEXTURE_BACKGROUND:
                    // The texture must be loaded before updateBackgroundTexture runs, because the
                    // cut rectangles are worked out from its width and height.
                    background.backgroundOriginal = Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.Independant, "background1");

                    background.updateBackgroundTexture(rotation.rotateYradians, rotation.rotateZradians);
                    break;
                case LoadingStatus.TEXTURE_DAY:
                    // Loads the day skin into slot 0 of the planet models. Planets.current starts
                    // there.
                    planets.loadSkinWithName(this, Content, Planets.NameSummer);
                    break;
                case LoadingStatus.TEXTURE_NIGHT:
                    // Loads the night skin into slot 1. Only after the following Next does Intro
                    // start swapping skins.
                    planets.loadSkinWithName(this, Content, Planets.NameNight);
                    break;
                case LoadingStatus.SHADER_EFFECTS:
                    // The path's shader. Chemin.render sets its WorldViewProj parameter.
                    chemin.cheminEffect = Content.Load<Effect>("effects/Chemin");
                    break;
                case LoadingStatus.TEXTURE_MISC:
                    // texBlank comes first because the UI step hands it to the ScreenManager, and
                    // Flags falls back to it when no country flag is loaded.
                    UI.texBlank = Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.Independant, "white");
                    UI.texSight = Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.HD, "sight");
                    UI.texQuitTrial = Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.Independant, "quit.trial.background");

                    break;
                case LoadingStatus.THREE_D_MODEL_FLAG:
                    // Needs locData from POST_INIT_VARS. The texture array has one slot per flag
                    // in the location data.
                    flags = new Flags(this, locData.getFlagListLength());
                    flags.loadModel(Content.Load<Model>("flag.body"));
                    flags.loadAnimations();
                    flags.loadUserFlagTexture(Utils.Textures.LoadTex(Content, "textures/misc", Utils.Textures.TexSize.Independant, "flaguser"));
        
                    break;
                case LoadingStatus.UI:
                    // Update calls base.Update inside lock(Components) on the main thread, and
                    // this add runs on the loading thread under the same lock. The two never touch
                    // the collection at the same time.
                    menu = new geo.UI.ScreenManager(this, UI.texBlank);
                    menu.LoadMenus(UI.texBlank, UI.texMyNameHorizontal, locData);
                    lock (Components) this.Components.Add(menu);
                    // Sets up the round-line drawing that the menus use.
                    menu.roundLineManagerInit(base.GraphicsDevice, Content);

                    // Strings can only be resolved once the menus exist, so the language is
                    // applied as part of the UI step.
                    callBacks.ChangeLanguage();
                    break;
            }
        }

        protected override void UnloadContent()
        {

        }
  
        /// <summary>
        /// Written only by Update on the main thread.
        /// </summary>
        int currentFrame;

        protected override void Update(GameTime gameTime)
        {
            // While the recorder is writing frames, updates and draws are skipped so the game does
            // not move on.
            if (record != null && record.IsWritingToDisk)
                return;
            currentFrame++;
            // The lock pairs with the one around Components.Add in the UI loading step, so the
            // collection does not change while components are being updated.
            lock (Components) base.Update(gameTime);
  
  
            // Until every startup step is done, only the splash screen runs. Other systems may
            // still be null here, because they are built by the loading thread.
            if (!state.statusContentLoad.availableAll)
            {
                splashScreen.Update(false, gameTime);
                return;
            }

      
            // Once loading is done, the splash is told so, and it can fade its background and
            // slide the title into place.
            splashScreen.Update(true, gameTime);

            if (state.current == State.StateType.SPLASH_SCREEN)
            {
                // Starts the intro's spin once 14 seconds of real time have passed, as long as the
                // splash state is still showing.
                if (splashScreen.FinishedSecondPart(gameTime))
                {
                    intro.EnableIfNecessary(gameTime);
                }
            }

            // EnableIfNecessary only acts from NotStarted. Once the intro has run, this call has
            // no effect.
            if (state.current == State.StateType.BETWEEN_SESSIONS)
                intro.EnableIfNecessary(gameTime);

            // Losing focus pauses only when a pad has been found and no menu is open. The flag
            // records that this pause was automatic, so regaining focus undoes only this kind of
            // pause.
            if (!IsActive && !menu.GlobalMenuSwitch && input.PadIndexFound)
            {
                state.PauseActivatedBecauseOfNotVisible = true;
                callBacks.SwitchPause();
            }

            // Pairs with the automatic pause above. A manual pause never sets
            // PauseActivatedBecauseOfNotVisible, so regaining focus leaves it alone.
            if (state.PauseActivatedBecauseOfNotVisible && IsActive)
            {
                state.PauseActivatedBecauseOfNotVisible = false;
                callBacks.SwitchPause();
            }

            // Input runs before the state update, and the state update runs before the trial
            // checks. A quit request raised on one frame therefore becomes the quit screen on the
            // next.
            input.Update(gameTime);
            state.Update(gameTime);

            // Skin transitions and border colours are frozen while the quit-trial screen is up.
            if (state.QuitTrialTimer == -1.0f)
                planets.update(gameTime);

            // Moves the intro globe and its light. Update itself decides whether anything happens.
            intro.Update(gameTime);
    
            // savingInProgress is set and cleared by the save tasks on worker threads. The saving
            // screen follows it frame by frame.
            if (state.savingInProgress)
                menu.savingScreen.EnableIfNecessary();
            else
                menu.savingScreen.DisableIfNecessary();

            // isInputAllowed throws outside CHOOSING, so it is only called in that state.
            session.update(gameTime, state.current, menu.GlobalMenuSwitch, locales, state.distanceUpToThisFrame,
                state.current == State.StateType.CHOOSING ? isInputAllowed(gameTime) : false);

            // Runs the trial-mode purchase offer and the quit screen before the per-state logic
            // below.
            UpdateTrial(gameTime);

            switch (state.current)
            {
                case State.StateType.SPLASH_SCREEN:
                    // The splash stays until the first part's time is over and a pad has been
                    // pressed. Once its background has started fading, the wait is over no matter
                    // what.
                    if (!splashScreen.HasAlmostEnded && (!splashScreen.FinishedFirstPart(gameTime) || !input.PadIndexFound))
                    {
                        //do nothing
                    }
                    else
                    {
                        // If the splash has not started fading yet, this sends it to Done so it
                        // fades now instead of waiting out its second part.
                        if (!splashScreen.HasAlmostEnded)
                            splashScreen.ForceEndSecondPart();
                        changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
                    }
                    break;
                case State.StateType.BETWEEN_SESSIONS:
                    // Nothing happens between sessions until a pad has pressed a key and the menus
                    // are closed.
                    if (!input.PadIndexFound || menu.GlobalMenuSwitch)
                        break;
                    // -1 means no high-score list is waiting to be shown, so the storage device
                    // and save data flow runs. Otherwise the main menu opens on that list.
                    if (state.highScoreListToShow == (UserData.HighScores.HSList.ID)(Utils.Undefined.syst))
                        switch (loadSaveManager.state)
                        {
                            case Utils.LoadSave.State.DeviceRequested:
                                //wait for player
                                break;
                            case Utils.LoadSave.State.DeviceNotChosen:
                                // First time through: tells the menu whether buying is possible
                                // and what the gamer's name is, sets the presence, and asks the
                                // player to choose a storage device.
                                menu.NotifyCanPurchase(callBacks.UserCanPurchase);
                                menu.NotifyGamerName(callBacks.GamerName);
                                callBacks.UpdatePresence(GamerPresenceMode.AtMenu);
                                audio.playMenuEnable();
                                loadSaveManager.ChooseDevice(input.PlayerIndex);
                                break;
                            case Utils.LoadSave.State.DeviceChosen:
                                // A load started for an earlier device choice must finish before a
                                // new one is launched.
                                if (!backgroundLaunch.isFinished(BackgroundLaunch.ID.LoadSettingsAndHighScores))
                                    break;
                                // The state is moved on before the launch, so the next frame waits
                                // in SettingsLoadingStarted instead of launching the load again.
                                loadSaveManager.state = Utils.LoadSave.State.SettingsLoadingStarted;
                                backgroundLaunch.Launch(BackgroundLaunch.ID.LoadSettingsAndHighScores);
                                break;
                            case Utils.LoadSave.State.SettingsLoadingStarted:
                                if (!backgroundLaunch.isFinished(BackgroundLaunch.ID.LoadSettingsAndHighScores))
                                    break;
                                // Once the settings and high scores have loaded, the menus are set
                                // up from them and the main menu opens.
                                UI.FPSresetWorst();
                                menu.InitPost();
                                menu.ShowMainMenu();
                                break;
                        }
                    else
                    {
                        // A high-score list is waiting to be shown, so the main menu opens on that
                        // list instead.
                        UI.FPSresetWorst();
                        menu.ShowMainMenu(state.highScoreListToShow);
                    }
                    break;
                case State.StateType.CHOOSING:
                    // The fly-in to the start area runs one step per frame over 120 frames. The
                    // start pose is captured only on the very first step, while the ratio is still
                    // 0.
                    if (state.choosingMoveToStartPos_ratio != 1.0f)
                    {
                        if (state.choosingMoveToStartPos_ratio == 0.0f)
                        {
                            state.choosingMoveToStartPos_beginning = view.getCurrent();
                            state.choosingMoveToStartPos_end = locData.getCurrentListStartPos();
                            state.choosingMoveToStartPos_beginning_posX = draw.camera3D_Position.X;
                        }

                        // Eases the camera distance from where it was back to camPosXAfterZoomOut,
                        // which is 10.
                        draw.camera3D_Position.X = MathHelper.SmoothStep(state.choosingMoveToStartPos_beginning_posX, 
                            DrawPerso.camPosXAfterZoomOut, state.choosingMoveToStartPos_ratio);
                        // Eases latitude and longitude in radians between the captured start pose
                        // and the list's start position.
                        rotation.rotateZradians = MathHelper.SmoothStep(MathHelper.ToRadians(state.choosingMoveToStartPos_beginning.angleLat), MathHelper.ToRadians(state.choosingMoveToStartPos_end.angleLat), state.choosingMoveToStartPos_ratio);
                        rotation.rotateYradians = MathHelper.SmoothStep(MathHelper.ToRadians(state.choosingMoveToStartPos_beginning.angleLong), MathHelper.ToRadians(state.choosingMoveToStartPos_end.angleLong), state.choosingMoveToStartPos_ratio);
                        // Rebuilds the background, the zoom values and the world matrix for this
                        // frame's new angles.
                        updateVariablesOnRotationOrZoom();
            
                        // Adds 1/120 per frame, so the fly-in lasts 120 frames.
                        state.choosingMoveToStartPos_ratio += 1.0f / State.choosingMoveToStartPos_NbFrames;

                        // The clamp keeps the ratio at exactly 1.0, the value that isInputAllowed
                        // and the else branch test for.
                        state.choosingMoveToStartPos_ratio = MathHelper.Clamp(state.choosingMoveToStartPos_ratio, 0.0f, 1.0f);
                    }
                    else
                    {
                        // setSkin does nothing when the skin is already current, so calling it
                        // every frame only starts one transition.
                        planets.setSkin(launchInfo.skinID, background);
                
                        // A question starts only once the globe has settled and the skin matches.
                        // The timer check keeps startChoosing from running more than once per
                        // question.
                        if (isInputAllowed(gameTime) && !session.isTimerRunning())
                        {
                            // Clears the worst-FPS reading so each question measures its own worst
                            // frame.
                            UI.FPSresetWorst();
                            // Starts the speed timer, removes the last answer's points from a
                            // challenge target, and records the answer's description so it is not
                            // asked again this session.
                            session.startChoosing(gameTime, locationToFind.toDescription());
                            menu.NewQuestion(
                                locData.QuestionTypeCurrent,
                                locationToFind.name,
                                locationToFind.country,
                                locationToFind.continent,
                                locationToFind.province,
                                locationToFind.pop,
                                locationToFind.unescoRank);

                            // Shows the challenge total during a challenge and the session total
                            // otherwise.
                            menu.scoreScreen.UpdateScoreQuestion(launchInfo.isChallenge ? session.score.totalScoreChallengeString : session.score.totalScoreSessionString);
                            callBacks.UpdatePresence(GamerPresenceMode.Score,
                                launchInfo.isChallenge ? session.score.totalScoreChallenge : session.score.totalScoreSession);
                        }
                    }
                    // Sets the sight colour every frame while choosing, including its fade between
                    // skins.
                    UI.UpdateSight(planets.isCurrentSkinDark(), planets.isPreviousSkinDark(), planets.transitionRatio);
                    break;
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    // The sight is hidden while the pin drops. UpdateSight gives it its alpha back
                    // once the next question begins.
                    UI.resetSightAlpha();
                    // Moves the user flag down along its drop vector as dropRedPinRatio rises. Its
                    // animation is mirrored when the fly-over heads west.
                    flags.updateMatrixFlagUser(zoom.zoomRatioGlobal, state.dropRedPinRatio);
                    flags.animationFlagUser.Update(gameTime, directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West);
                    // The ratio before this frame's step, so the click plays only on the frame it
                    // reaches 1.
                    float previousdropRedPinRatio = state.dropRedPinRatio;
                    // The pin drop plays over dropRedPinNbFrames frames. Setting the ratio to 1
                    // from ActivateChoice ends it at once.
                    state.dropRedPinRatio = Utils.incrementRatio(state.dropRedPinRatio, state.dropRedPinNbFrames);
                    callBacks.AudioEventForFlagDrop(previousdropRedPinRatio, state.dropRedPinRatio, 1.0f);

                    // -1 marks the timer as not started. It is started on the first frame of this
                    // state and cleared before leaving, so the next drop starts it again.
                    if (state.timerStareAtChosenLoc == -1)
                        state.timerStareAtChosenLoc = Utils.launchTimer(gameTime, State.timerStareAtChosenLocVALUE);
                    if (state.timerStareAtChosenLoc == -1 || (!Utils.isTimerElapsed(state.timerStareAtChosenLoc, gameTime)
                        && !userData.settings.skipAnim))
                        break;
            
                    state.timerStareAtChosenLoc = -1;
                    // The stare timer has run out, or the press was skipped, so the fly-over to
                    // the answer begins.
                    changeState(State.StateType.SOLUTION_MOVE_TO_CORRECT, gameTime);

                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    // Both flags keep animating during the fly-over. Each is mirrored for the side
                    // it hangs on.
                    flags.animationFlagUser.Update(gameTime, directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West);
                    flags.animationFlagCountry.Update(gameTime, directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East);
                    UpdateStateMoveToCorrect(gameTime);
                    break;
                // Nothing happens here. ActivateChoice decides what follows the end-of-session
                // screen.
                case State.StateType.END_SESSION:
                    break;
                case State.StateType.NEW_HIGH_SCORE:
                    // Waits until the name entry on the keyboard screen is finished.
                    if (menu.keyboardScreen.Finished)
                    {
                        if (state.AnyHighScoreInTheseSessions)
                        {
                            // The list shown afterwards is the one where this batch placed best.
                            // nbScore + 1 starts the search below any real rank, and <= lets later
                            // sessions win ties.
                            int rank = UserData.HighScores.HSList.nbScore + 1;
                            foreach (State.HighScoreInTheseSessions h in state.highScoresInTheseSessions)
                            {
                                int rankTemp = userData.highScores.getRank(h.isChallenge, h.notChallengeListID, h.score);
                                if (rankTemp <= rank)
                                {
                                    rank = rankTemp;
                                    state.highScoreListToShow = UserData.HighScores.findHSList(h.isChallenge, h.notChallengeListID);
                                }
                                // Every remembered score is inserted, even those that now rank
                                // below the table. addNew trims the list back to nbScore.
                                userData.highScores.addNew(h.isChallenge, h.notChallengeListID, h.score, h.averageAccuracyMiles, h.averageSpeedMilliSec,
menu.keyboardScreen.Value);
                            }
                            // Once the queue is cleared and the keyboard is hidden, the else
                            // branch below saves and leaves on a later frame.
                            state.HighScoresInTheseSessionsClear();
                            menu.keyboardScreen.Disable();
                        }
                        else if (menu.keyboardScreen.ScreenState == geo.UI.ScreenManager.ScreenState.Hidden)
                        {
                            // Saves on a worker thread and goes back between sessions. There,
                            // highScoreListToShow opens the list where this batch placed best.
                            backgroundLaunch.Launch(BackgroundLaunch.ID.SaveHighScores);
                            changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Trial flow. When the quit screen's purchase offer has been used, the game exits or goes
        /// on depending on whether the game was bought. Otherwise the quit screen closes the game
        /// once its timer runs out and the Guide is closed.
        /// </summary>
        private void UpdateTrial(GameTime gameTime)
        {
            // quitTrialShowMarketPlaceLaunched is set when the player opens the marketplace from
            // the quit screen.
            if (state.QuitTrialTimer != -1.0f && callBacks.quitTrialShowMarketPlaceLaunched)
            {
                // Without purchase rights, there is nothing to wait for, so the game exits.
                if (!callBacks.UserCanPurchase)
                    callBacks.ExitProcedureEnd(-1);
                else if (!Guide.IsVisible)
                {
                    // The Guide has closed. If the game is still a trial, the player did not buy,
                    // so the game exits. Otherwise the quit screen is cleared and the menu
                    // confirms the purchase.
                    if (Guide.IsTrialMode)
                        callBacks.ExitProcedureEnd(-1);
                    else
                    {
                        state.QuitTrialTimer = -1.0f;
                        menu.ConfirmExitAfterBuying();
                    }
                }
            }
            // The quit screen closes the game once its timer has run out, unless the Guide is
            // still open.
            if (state.QuitTrialTimer != -1.0f && Utils.isTimerElapsed(state.QuitTrialTimer, gameTime) && !Guide.IsVisible)
                callBacks.ExitProcedureEnd(-1);

            // Nothing else runs while the quit screen is shown.
            if (state.QuitTrialTimer != -1.0f)
                return;

            if (state.QuitTrialTimer == -1.0f && Guide.IsTrialMode)
            {
                // After four minutes of real time in trial mode, the marketplace is offered once.
                // When the player closes it without buying, the timed-out quit runs. With no pad
                // found, the exit procedure starts directly.
                if (gameTime.TotalRealTime.TotalMinutes > 4)
                {
                    if (!input.PadIndexFound)
                        callBacks.ExitProcedureStart();
                    else if (!state.MarketPlaceCalled)
                    {
                        state.MarketPlaceCalled = true;
                        callBacks.SafeShowMarketPlace();
                    }
                    else if (!Guide.IsVisible)
                        state.QuitTrialWithTimeOut = true;
                }
            }
            // ExitProcedureStart sets EventQuitTrial, and State.Update turns that into a running
            // QuitTrialTimer on the next frame. From then on the early return above keeps this
            // block from running again.
            if (state.QuitTrialWithTimeOut && Guide.IsTrialMode && state.QuitTrialTimer == -1.0f)
            {
                // This marks that the purchase offer has already been made, so the quit screen
                // loads its no-purchase picture.
                state.QuitTrialDontProposeSecondTime = true;
                callBacks.ExitProcedureStart();
            }
        }
  
        private void UpdateStateMoveToCorrect(GameTime gameTime)
        {
            // Steps through the fly-over until the ratio reaches exactly 1. The clamp below makes
            // sure it lands on 1.
            if (state.moveToCorrectRatio != 1.0f)
            {
                float rat;
                // Skipping triples the step. Example: with 90 frames, the fly-over ends in 30
                // frames instead of 90.
                if (!userData.settings.skipAnim)
                    rat = 1.0f / state.moveToCorrectNbFrames;
                else
                    rat = 3.0f / state.moveToCorrectNbFrames;
                // The click is played before the ratio moves, so a step that crosses 1.0 is heard
                // exactly once.
                callBacks.AudioEventForFlagDrop(state.moveToCorrectRatio, state.moveToCorrectRatio + rat, 1.0f);
                state.moveToCorrectRatio += rat;
                state.moveToCorrectRatio = MathHelper.Clamp(state.moveToCorrectRatio, 0, 1.0f);

                // Eases the camera distance from where it was at the drop to the zoom chosen from
                // the miss distance.
                draw.camera3D_Position.X = MathHelper.SmoothStep(state.camPosOnChoosing, state.moveFromChosenToCorrectLoc_finalPosX, state.moveToCorrectRatio);

                // The answer's angles are computed again each frame from its latitude and
                // longitude.
                LocationData.LocationAnglesDeg locationToFindAnglesDeg = LocationData.convertLatLongToAnglesDeg(locationToFind);

                // The previous angles are kept so the miles flown this frame can be measured
                // below.
                float oldRotateYradians = rotation.rotateYradians;
                float oldRotateZradians = rotation.rotateZradians;

                // locationChosen.angleLong may have been moved by ±360 in changeState, so this
                // SmoothStep crosses the antimeridian the short way.
                rotation.rotateYradians = MathHelper.SmoothStep(
                    MathHelper.ToRadians(locationChosen.angleLong),
                    MathHelper.ToRadians(locationToFindAnglesDeg.angleLong),
                    state.moveToCorrectRatio);

                rotation.rotateZradians = MathHelper.SmoothStep(
                    MathHelper.ToRadians(locationChosen.angleLat),
                    MathHelper.ToRadians(locationToFindAnglesDeg.angleLat),
                    state.moveToCorrectRatio);

                // Adds one row of path vertices. It runs before matrixWorld is rebuilt below, so
                // each row is placed with the previous frame's world matrix.
                chemin.update(state.moveToCorrectRatio, directionMoveToCorrect, matrixWorld);
                // Lowers the country flag towards its landing place as the fly-over goes on.
                flags.updateMatrixFlagCountry(state.current, state.moveToCorrectRatio, zoom.zoomRatioGlobal);
                // Keeps the user flag's scale in step with the zoom that changes during the
                // fly-over.
                flags.updateMatrixFlagUser(zoom.zoomRatioGlobal, state.dropRedPinRatio);

                // Rebuilds the background, the zoom, the view and the world matrix for this
                // frame's angles.
                updateVariablesOnRotationOrZoom();
                // The miles flown this frame are worked out from the angle change, treating the
                // globe as flat for small steps. The longitude change is wrapped so crossing ±π
                // does not add a near-full turn. Example: 1 degree of longitude is 24880.6/360,
                // about 69 miles.
                float deltaX = MathHelper.ToDegrees(Math.Abs(Utils.WrapAngleRad(rotation.rotateYradians - oldRotateYradians))) * ConstantCircumferenceMeanMiles / 360;
                float deltaY = MathHelper.ToDegrees(Math.Abs((rotation.rotateZradians - oldRotateZradians))) * ConstantCircumferenceMeanMiles / 360;
                // This running total is what update stores as the answer's accuracy, so the score
                // follows the path the camera actually flew.
                state.distanceUpToThisFrame += (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            }
            else
            {
                // The first frame after the fly-over ends takes a snapshot of the camera, fixes
                // the accuracy and starts the wait. skipAnim is cleared so that one press cannot
                // also skip the wait that follows.
                if (state.timerStareAtCorrectLoc == -1.0f)
                {
                    state.camPosXOnSolution = draw.camera3D_Position.X;
                    // The automatic zoom-out starts again from 0 for this answer.
                    state.zoomOutAutoRatio = 0.0f;
                    // Fixes the average, best and worst distance and the running totals from the
                    // distance flown.
                    session.stopCountingAccuracy();
                    menu.scoreScreen.NotifyShowAccuracyPoints();
                    // Plays the tada sound only for an answer under the 40-mile perfect threshold.
                    if (session.isAccuracyLessThanThresholdForPerfect(session.score.currentAccuracy))
                        audio.playTada();
                    state.timerStareAtCorrectLoc = Utils.launchTimer(gameTime, State.timerStareAtCorrectLocVALUE);
                    userData.settings.skipAnim = false;
                }
                else if (backgroundLaunch.isFinished(BackgroundLaunch.ID.LoadCountryFlag) &&
                    (Utils.isTimerElapsed(state.timerStareAtCorrectLoc, gameTime) || userData.settings.skipAnim))
                {
                    // Hides the flags and the path in Draw and hides the game info. The zoom-out
                    // below then runs.
                    state.is_moveToCorrectFinishing = true;
                    if (state.zoomOutAutoRatio < 1.0f)
                    {
                        // Eases the camera back out to 10 over 60 frames, from where it was when
                        // the fly-over ended.
                        draw.camera3D_Position.X = MathHelper.SmoothStep(state.camPosXOnSolution, DrawPerso.camPosXAfterZoomOut, state.zoomOutAutoRatio);

                        zoom.updateVariablesOnZoom();

                        state.zoomOutAutoRatio = Utils.incrementRatio(state.zoomOutAutoRatio, State.zoomOutAutoNbFrames);
                    }
                    else
                    {
                        // Cleared so the next fly-over runs its first-frame snapshot again.
                        state.timerStareAtCorrectLoc = -1;

                        State.StateType newState;
                        // The session-length test runs after stopCountingAccuracy, which has
                        // already cleared the timer, so the last question ends the session here.
                        if (session.isMaxQuestionsReached())
                            newState = State.StateType.END_SESSION;
                        else
                            newState = State.StateType.CHOOSING;

                        // Entering CHOOSING draws a new question. Entering END_SESSION queues any
                        // high score.
                        changeState(newState, gameTime);
                    }
                }
            }
        }

        private void UpdateMatrixWorld()
        {
            // The order is base orientation, then longitude, then latitude. Changing it would
            // change the axis the latitude tilt is applied around.
            matrixWorld = matrixBase * Matrix.CreateRotationY(rotation.rotateYradians) * Matrix.CreateRotationZ(rotation.rotateZradians);
        }

        /// <summary>
        /// Acts on the confirm action according to the current state. In NEW_HIGH_SCORE it does
        /// nothing, because the keyboard screen handles input there.
        /// </summary>
        public void ActivateChoice(GameTime gameTime)
        {
            switch(state.current)
            {
                case State.StateType.CHOOSING:
                    // Confirming counts only once the globe has settled and input is allowed.
                    // Earlier presses are ignored.
                    if (isInputAllowed(gameTime))
                        changeState(State.StateType.SOLUTION_DROP_RED_PIN, gameTime);
                    break;
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    // Ends the pin drop at once. skipAnim also cuts short the stare that follows.
                    state.dropRedPinRatio = 1.0f;
                    userData.settings.skipAnim = true;
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    // Speeds up the rest of the fly-over and skips the stare at the answer. The
                    // first frame after the fly-over clears the flag again.
                    userData.settings.skipAnim = true;
                    break;
                case State.StateType.END_SESSION:
                    // A free session ends after one round. A challenge goes on to the next level
                    // until Gameover reports that the target was missed.
                    if (!launchInfo.isChallenge)
                        callBacks.EndSessions(gameTime);
                    else
                    {
                        if (session.score.Gameover)
                            callBacks.EndSessions(gameTime);
                        else
                            changeState(State.StateType.START_LEVEL, gameTime);
                    }
                    break;
                case State.StateType.START_LEVEL:
                    // Leaves the level-start screen for the level's first question.
                    changeState(State.StateType.CHOOSING, gameTime);
                    break;
                case State.StateType.NEW_HIGH_SCORE:
                    //do nothing
                    break;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while the recorder is writing, in step with Update.
            if (record != null && record.IsWritingToDisk)
                return;

            // Only every other frame goes to the recorder.
            if (record != null && currentFrame % 2 == 0)
                record.Draw();

            GraphicsDevice.Clear(Color.Black);

            // Throwing here stops the game in a known place instead of failing inside
            // SpriteBatch.Begin.
            if (draw.spriteBatch.GraphicsDevice.IsDisposed)
                throw new Exception("GraphicsDevice Lost. This may happen if you use multiple screens, when the window is sent to another screen");
            draw.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The quit-trial screen replaces the whole frame. Its price picture is drawn with the
            // same bounds as the background.
            if (state.QuitTrialTimer != -1.0f)
            {
                // The quit picture is stretched to the full width, keeps its aspect ratio and is
                // centred vertically.
                Rectangle dest = Rectangle.Empty;
                dest.Width = WIDTH;
                dest.Height = Utils.Textures.HeightFromWidthAndRatio(UI.texQuitTrial, dest.Width);
                dest.Y = HEIGHT / 2 - dest.Height / 2;
                draw.spriteBatch.Draw(UI.texQuitTrial, dest, Color.White);
                draw.spriteBatch.Draw(UI.texPrice, dest, Color.White);

                draw.spriteBatch.End();
        
                return;
            }
      
            if (!splashScreen.HasCompletelyEnded)
            {
                // The "press any key" prompt appears only after loading and once the game name has
                // fully faded in. While loading, the prompt line shows the loading step instead.
                if (state.statusContentLoad.availableAll &&
                    splashScreen.FinishedFirstPart(gameTime) && splashScreen.AlphaSecondPart == 1.0f)
                {
                    if (fonts.StringDrawerLocalized == null)
                        throw new Exception("fonts.StringDrawerLocalized == null");
                    splashScreen.Message.drawer = fonts.StringDrawerLocalized;
                    splashScreen.Message.s = input.PadIndexFound ? "" : locales.get("PRESS_ANY_KEY");
                }
                else if (! state.statusContentLoad.availableAll)
                {
                    splashScreen.Message.drawer = fonts.StringDrawerLocalized;
                    splashScreen.Message.s = state.statusContentLoad.Name(languageSystem);
                }
                else
                    splashScreen.Message.s = "";
            }

            // Until the splash background starts to fade, nothing but the splash is drawn.
            if (!state.statusContentLoad.availableAll || !splashScreen.HasAlmostEnded)
            {
                // Draws only the splash, with its loading-style pulsing message, and ends the
                // frame.
                splashScreen.render(gameTime, draw.spriteBatch, fonts.UI, draw.LoadingStatusPos, false);

                draw.spriteBatch.End();
        
                return;
            }
      
            // The background is drawn in 2D first. SpriteBatch changes device render states, so
            // prepareFor3D then sets texture wrapping and turns depth testing back on for the
            // models.
            background.render(draw.spriteBatch, planets.transitionRatio, planets.isPreviousSkinDark());
            draw.spriteBatch.End();

            draw.prepareFor3D();

            // The world matrix is mirrored for the planet model only. Flags and the path use
            // matrixWorld without the mirror.
            Matrix transformTemp = matrixWorld * Matrix.CreateScale(-1);

            // Borders are hidden while they are still loading, allowed on the splash and between
            // sessions, and otherwise follow the level's border setting. The value is passed to
            // planets.render as AreBordersForbidden.
            bool areBordersForbidden;
            if (!state.statusContentLoad.availableBorders)
                areBordersForbidden = true;
            else if ((state.current == State.StateType.BETWEEN_SESSIONS) || (state.current == State.StateType.SPLASH_SCREEN))
                areBordersForbidden = false;
            else
                areBordersForbidden = launchInfo.AreBordersForbidden;

            // Render our models.
            planets.render(
                transformTemp, 
                draw.cameraViewMatrix, 
                draw.cameraProjectionMatrix,
                areBordersForbidden,
                locData.currentListID());

            if (!state.statusContentLoad.availableAll)
            {
                draw.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                splashScreen.render(gameTime, draw.spriteBatch, fonts.UI, draw.LoadingStatusPos, false);
                base.Draw(gameTime);
                draw.spriteBatch.End();
                return;
            }
            // Only the states that show flags draw anything 3D beyond the planet.
            switch(state.current)
            {
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    // While the pin drops, the user flag is drawn with an identity world, so it
                    // stays fixed in front of the camera.
                    flags.render(Flags.FlagUserOrCountry.User, false, Matrix.Identity, directionMoveToCorrect, draw.cameraViewMatrix, draw.cameraProjectionMatrix, state.GamerPic);
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    // Once is_moveToCorrectFinishing is set, the flags and the path disappear
                    // while the camera zooms out.
                    if (!state.is_moveToCorrectFinishing)
                    {
                        // The user flag was stuck to the globe on entering this state, so it is
                        // drawn with matrixWorld and turns with the planet.
                        flags.render(Flags.FlagUserOrCountry.User, true, matrixWorld, directionMoveToCorrect, draw.cameraViewMatrix, draw.cameraProjectionMatrix, state.GamerPic);
                        // The country flag is drawn only once its texture has loaded on the worker
                        // thread.
                        if (backgroundLaunch.isFinished(BackgroundLaunch.ID.LoadCountryFlag))
                        {
                            flags.render(Flags.FlagUserOrCountry.Country, false, Matrix.Identity, directionMoveToCorrect, draw.cameraViewMatrix, draw.cameraProjectionMatrix, state.GamerPic);
                        }

                        // The path's points are stored in globe space and moved into world space
                        // with matrixWorld when drawn.
                        chemin.render(
                            draw.device.GraphicsDevice, 
                            draw.cameraViewMatrix, 
                            draw.cameraProjectionMatrix,
                            matrixWorld);
                    }
                    break;
            }
      
            // A second sprite pass draws the sight, the fading splash and the components on top of
            // the 3D scene.
            draw.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
      
            // The aiming sight appears only while an answer can be given, and never in screenshot
            // mode.
            if (state.current == State.StateType.CHOOSING && !menu.GlobalMenuSwitch && splashScreen.HasEnded && isInputAllowed(gameTime) && !callBacks.ScreenshotMode)
            {
                draw.spriteBatch.Draw(UI.texSight, UI.sightOverlay, UI.sightColor);
            }

            // After loading, the splash is drawn over the scene, so the title stays on screen
            // while the globe appears behind it.
            if (!splashScreen.HasCompletelyEnded)
                splashScreen.render(gameTime, draw.spriteBatch, fonts.UI,
                    draw.LoadingStatusPos, true);

            // base.Draw draws the game components, the menu among them, inside this open
            // SpriteBatch.
            base.Draw(gameTime);

            draw.spriteBatch.End();
        }
  
        public void Debug2ButtonFired()
        {
        }
  
        /// <summary>
        /// Rotation calls this after every accepted change. It scrolls the background, recomputes
        /// the zoom ratios, the view matrix and the stick sensitivity, and rebuilds matrixWorld.
        /// </summary>
        private void updateVariablesOnRotationOrZoom()
        {
            background.updateBackgroundTexture(rotation.rotateYradians, rotation.rotateZradians);
      
            zoom.updateVariablesOnZoom();
            UpdateMatrixWorld();
        }
  
        /// <summary>
        /// Exposes the current state to classes outside GeoGame.
        /// </summary>
        public State.StateType getCurrentState()
        {
            return state.current;
        }
  
        /// <summary>
        /// Callers must check the state first, because this throws outside CHOOSING. Input waits
        /// for the skin to match the level, the fly-in to finish, the skin fade to end and a pad to
        /// be connected.
        /// </summary>
        public bool isInputAllowed(GameTime gameTime)
        {
            if (state.current != State.StateType.CHOOSING)
            {
                throw new Exception("not the right time");
            }

            // Planets.current is an int and is compared to the level's skin id. Input waits until
            // the crossfade has switched to the level's skin.
            if (launchInfo != null && launchInfo.skinID != (Planets.SkinID)planets.current)
                return false;

            // All three must hold: the fly-in is done, the skin fade is done, and a pad is
            // connected.
            return state.choosingMoveToStartPos_ratio == 1.0f
                && planets.transitionRatio == 1.0f && state.GamePadConnected;
        }
  
        /// <summary>
        /// state.current is set before the per-state setup, so code called from here already sees
        /// the new state.
        /// </summary>
        private void changeState(State.StateType newState, GameTime gameTime)
        {
            // Set first, so that calls below such as updateMatrixFlagCountry see the new state.
            state.current = newState;

            switch (newState)
            {
                case State.StateType.BETWEEN_SESSIONS:
                    // Presence is updated only when a player pad is known, because that pad picks
                    // the signed-in gamer.
                    if (input.PadIndexFound)
                        callBacks.UpdatePresence(GamerPresenceMode.AtMenu);
                    break;
                case State.StateType.START_LEVEL:
                    // Loads this level's list, target, borders and skin into launchInfo, and moves
                    // the challenge on to the next step.
                    callBacks.challengeLoadAndIncrement();
                    menu.levelStartScreen.Set(challengeMode.currentStepNumber, launchInfo.listID, 
                        Planets.SkinIDName(launchInfo.skinID, locales), !launchInfo.AreBordersForbidden,
                        launchInfo.PointsNeeded);

                    // The level screen is shown while the skin fades to the level's skin.
                    planets.setSkin(launchInfo.skinID, background);
                    break;
                case State.StateType.CHOOSING:
                    // Stops the intro's spin and zoom. Its light keeps fading to the final
                    // direction.
                    intro.DisableIfNecessary();
                    flags.animationFlagCountry.reset();
                    flags.animationFlagUser.reset();
                    // The drop ratio starts at 0 so the next pin drop starts from the top.
                    state.dropRedPinRatio = 0.0f;

                    // Sets the stick sensitivity for the current zoom before the player can move.
                    zoom.updateVariableSensitivitySpeed();

                    // Keeps drawing until the location has translated names and has not been asked
                    // in this session. The loop never ends if a list has fewer usable locations
                    // than MaxQuestions.
                    do
                    {
                        // Draws a random location from the current list.
                        locationToFind = locData.getLocationRandom();
                    }
                    while (!callBacks.AreNamesAvailable(
                        locationToFind,
                        locData.QuestionTypeCurrent,
                        locData.currentListID() == LocationData.ListID.UNESCO)
                        || session.hasAlreadyBeenPlayed(locationToFind.toDescription()));

                    // The flag texture for the new answer starts loading now so it is ready by the
                    // time the globe reaches the correct spot. Launch stops a load that is still
                    // running first.
                    backgroundLaunch.Launch(BackgroundLaunch.ID.LoadCountryFlag);

                    // A clamped list may need the camera to fly to its start area. The fly-in is
                    // skipped only when the current view is already inside the clamp and not
                    // zoomed out past the allowed maximum.
                    if (locData.isCurrentListClamped())
                    {
                        // The fly-in is needed when the view is outside the clamped area, or
                        // zoomed out further than the list allows.
                        if (locData.isInsideClamp(view.getCurrent()) && draw.camera3D_Position.X <= draw.camPosMax)
                            state.choosingMoveToStartPos_ratio = 1.0f;
                        else
                            state.choosingMoveToStartPos_ratio = 0.0f;
                    }
                    else
                    {
                        // Lifting the zoom limit for unclamped lists must be followed by
                        // updateCamPosRange, or zoom ratios keep using the old range.
                        draw.camPosMax = DrawPerso.camPosMaxNoLimit;
                        draw.updateCamPosRange();
                        state.choosingMoveToStartPos_ratio = 1.0f;
                    }
                    break;
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    // Stops the speed timer and folds this answer's time into the averages and the
                    // speed total.
                    session.stopChoosing(gameTime);
                    // Tells the score screen to show this answer's time points.
                    menu.scoreScreen.NotifyShowTimePoints();
                    // The pin drop runs over 20 frames.
                    state.dropRedPinRatio = 0.0f;
                    state.dropRedPinNbFrames = 20;
                    // The aimed point is the globe angle now facing the camera.
                    locationChosen = view.getCurrent();
                    // Cleared so that a press from the previous phase does not skip this drop's
                    // animations.
                    userData.settings.skipAnim = false;

                    // The answer's angles in the same degrees-based form as locationChosen, used
                    // for the direction and the distance.
                    float latitudeToFind = locationToFind.getLatitudeAnglesDeg();
                    float longitudeToFind = LocationData.convertLongitudeToAnglesDeg(locationToFind);
                    // The direction is worked out from the unshifted chosen angle, before the 360
                    // degree adjustment below.
                    directionMoveToCorrect.computeMoveToCorrect(locationChosen, latitudeToFind, longitudeToFind);
                    // Places the user flag on the side it will hang during the fly-over, dropping
                    // from a height that depends on the zoom.
                    flags.initialiseMatrixUserFlag(directionMoveToCorrect, zoom.zoomRatioGlobal);
                    // The camera distance at the drop. UpdateStateMoveToCorrect eases from here to
                    // the final zoom.
                    state.camPosOnChoosing = draw.camera3D_Position.X;
                    // When the chosen point and the answer lie on either side of the antimeridian
                    // and are more than 180 degrees apart, the chosen longitude is moved by 360 so
                    // the SmoothStep in UpdateStateMoveToCorrect takes the short way. Example: a
                    // chosen longitude of 170 and an answer at -170 become -190 and -170, a 20
                    // degree move instead of 340.
                    if (Math.Sign(locationChosen.angleLong) != Math.Sign(longitudeToFind) && Math.Abs(longitudeToFind - locationChosen.angleLong) > 180f)
                    {
                        if (locationChosen.angleLong >= 0f)
                            locationChosen.angleLong -= 360f;
                        else
                            locationChosen.angleLong += 360f;
                    }

                    // Estimated miss distance in miles, from the answer's angles and the shifted
                    // chosen angles. It sets the fly-over length, the path colour and the final
                    // zoom.
                    state.distanceToCorrectEstimation = geo.Location.LocationData.estimateDistanceValueMiles(
                        geo.Location.LocationData.convertLatLongToAnglesDeg( locationToFind ), locationChosen );

                    // The fly-over lasts between 60 and 120 frames, scaled by the estimated
                    // distance over half the circumference. Example: 6220 miles out of 12440 gives
                    // 90 frames. A distance past half the circumference would pass 120, since Lerp
                    // does not clamp.
                    state.moveToCorrectNbFrames = (int)MathHelper.Lerp(State.moveToCorrectNbFrames_Min,
                        State.moveToCorrectNbFrames_Max, (float)state.distanceToCorrectEstimation / (ConstantCircumferenceMeanMiles / 2.0f));
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    // The flags and the path show again for the new fly-over.
                    state.is_moveToCorrectFinishing = false;
                    // The path colour reaches full red at 6000 miles. Larger misses are clamped to
                    // 1.
                    float distanceRatioToMaxForColor = (float)(state.distanceToCorrectEstimation / ConstantDistanceMaxMilesBeforeCheminIsRed);
                    distanceRatioToMaxForColor = MathHelper.Clamp(distanceRatioToMaxForColor, 0.0f, 1.0f);

                    float factor = 1.0f;
                    // The final zoom distance grows with the miss distance, capped at a full
                    // circumference. Example: 6220 miles gives 0.25 of the way from camPosMin to
                    // camPosMax.
                    if (state.distanceToCorrectEstimation < ConstantCircumferenceMeanMiles)
                        factor = (float)state.distanceToCorrectEstimation / ConstantCircumferenceMeanMiles;

                    // Camera distance at the end of the fly-over. Small misses end zoomed in and
                    // large ones end zoomed out.
                    state.moveFromChosenToCorrectLoc_finalPosX = MathHelper.Lerp(DrawPerso.camPosMin, draw.camPosMax, factor);
                    // Sizes and places the country flag for the zoom the fly-over will end at.
                    flags.initialiseMatrixCountryFlag(directionMoveToCorrect, zoom.zoomRatioGlobal, draw.camPosMax, draw.camPosRange);
                    // The distance flown is counted again from zero. Session.update reads it as
                    // the answer's accuracy.
                    state.distanceUpToThisFrame = 0.0f;
          
                    // The user flag was placed in view space on the previous state. Multiplying by
                    // the inverse world matrix pins it to the globe so it turns with the planet
                    // during the fly-over.
                    Matrix invertedMatrixWorld = Matrix.Invert(matrixWorld);
          
                    // Multiplies the user flag's start matrix by the inverse world matrix, so it
                    // stays on its spot as the globe turns.
                    flags.stickUserFlag(invertedMatrixWorld);
                    // Recomputes the user flag's matrix with its new base before the first frame
                    // of the fly-over.
                    flags.updateMatrixFlagUser(zoom.zoomRatioGlobal, state.dropRedPinRatio);
          
                    // -1 means the stare at the answer has not started. The first frame after the
                    // fly-over starts it.
                    state.timerStareAtCorrectLoc = -1;
          
                    state.moveToCorrectRatio = 0.0f;

                    // Puts the country flag at its starting offset before it starts to descend.
                    flags.updateMatrixFlagCountry(state.current, state.moveToCorrectRatio, zoom.zoomRatioGlobal);
          
                    // Clears the old path and picks its end colour from the miss distance and the
                    // skin.
                    chemin.reset(planets.isCurrentSkinDark(), distanceRatioToMaxForColor);
                    break;
        
                case State.StateType.END_SESSION:
                    // Ranks from 1 to nbScore fit in the table. getRank returns nbScore + 1 in
                    // trial mode, so trial sessions never queue a high score.
                    if (userData.highScores.getRank(false, session.currentListID, session.score.totalScoreSession) <= UserData.HighScores.HSList.nbScore)
                        state.HighScoreInTheseSessionsRemember(false, session.currentListID, session.score.totalScoreSession, session.score.averageAccuracy, session.score.averageSpeed);
                    // The challenge score is remembered only once the run is over. The list id
                    // passed is ignored for challenge lookups.
                    if (launchInfo.isChallenge && session.score.Gameover && userData.highScores.getRank(true, (geo.Location.LocationData.ListID)(Utils.Undefined.syst), session.score.totalScoreChallenge) <= UserData.HighScores.HSList.nbScore)
                        state.HighScoreInTheseSessionsRemember(true, session.currentListID, session.score.totalScoreChallenge, session.score.averageAccuracyChallenge, session.score.averageSpeedChallenge);
                    // The end screen shows the level number during a challenge, and the list name
                    // otherwise.
                    menu.endSessionScreen.Set(launchInfo.isChallenge ? locales.get("LEVEL") + " " + challengeMode.currentStepNumber : locData.CurrentListName(locales), session.score, launchInfo, session.currentListID, userData.highScores);
                    break;
                case State.StateType.NEW_HIGH_SCORE:
                    // The keyboard screen opens for name entry. Update waits until it reports
                    // Finished.
                    menu.keyboardScreen.InitializeKeyboardScreen();
                    break;
            }
        }

        /// <summary>
        /// Pairs a model with an alpha. DrawModel copies that alpha into every BasicEffect before
        /// drawing, which is how the skin crossfade and the translucent borders work.
        /// </summary>
        public class ModelAlpha
        {
            public Model model;
            public float Alpha;
            public ModelAlpha()
            {
                Alpha = 1.0f;
            }
        }

        /// <summary>
        /// A single object shared by menus, worker threads and nested classes. It gives them the
        /// game's state, audio, locales and gamer services without each holding GeoGame. Some of
        /// its methods, such as StartupLoadContent, LoadSettingsAndHighScores, LoadCountryFlag and
        /// the save methods, run on worker threads.
        /// </summary>
        public class CallBacks
        {
            public GeoGame game;
            /// <summary>
            /// Set when the marketplace is opened from the quit screen. UpdateTrial then waits for
            /// the Guide to close and checks whether the game was bought.
            /// </summary>
            public bool quitTrialShowMarketPlaceLaunched;
            /// <summary>
            /// When true, Draw leaves out the aiming sight.
            /// </summary>
            public bool ScreenshotMode;

            public CallBacks(GeoGame game)
            {
                this.game = game;
            }
            public void changeState(State.StateType newState, GameTime gameTime)
            {
                game.changeState(newState, gameTime);
            }

            /// <summary>
            /// Plays a click only on the frame a rising value crosses the threshold. Example: prev
            /// 0.95 and curr 1.0 with threshold 1 clicks. The next frame, prev 1.0 does not.
            /// </summary>
            public void AudioEventForFlagDrop(float prev, float curr, float threshold)
            {
                if (prev < threshold && curr >= threshold)
                    game.audio.playClick();
            }
            public void audioPlayMenuEnable()
            {
                game.audio.playMenuEnable();
            }
            public void audioPlayMenuDisable()
            {
                game.audio.playMenuDisable();
            }
    
            public bool AreNamesAvailable(LocationData.Location loc, geo.UI.QuestionScreen.Type type, bool isWorldHeritage)
            {
                if (isWorldHeritage)
                {
                    if (game.locales.getWorldHeritage(loc.unescoRank) == "TODO")
                        return false;
                }
                else
                {
                    if (game.locales.getLocationName(loc.name) == "TODO")
                        return false;
                }

                switch (type)
                {
                    case geo.UI.QuestionScreen.Type.NameCountry:
                        return game.locales.getLocationName(loc.country) != "TODO";
                    case geo.UI.QuestionScreen.Type.NameCountryContinent:
                        return game.locales.getLocationName(loc.country) != "TODO" && game.locales.getLocationName(loc.continent) != "TODO";
                    case geo.UI.QuestionScreen.Type.NameProvince:
                        return game.locales.getLocationName(loc.province) != "TODO";
                    default:
                        throw new Exception("type unknown " + type);
                }
            }
    
            /// <summary>
            /// The location list the current question is drawn from.
            /// </summary>
            public LocationData.ListID CurrentQuestionList { get { return game.locData.currentListID(); } }
    
            public void EventQuitTrial(GameTime gameTime)
            {
                // Starts the quit-trial screen and loads the picture for the current language. The
                // picture path ends in "nopurchase" when buying is not offered.
                game.state.QuitTrialTimer = Utils.launchTimer(gameTime, State.QuitTrialValueSec);
                // Builds a path such as quit.trial.<language code>.purchase. The no-purchase
                // picture replaces it once the offer has been made or when buying is not possible.
                string path = "quit.trial.";
                path += Localization.languageCode(game.locales.CurrentLang);
                path += ".";
                if (game.state.QuitTrialDontProposeSecondTime || ! UserCanPurchase)
                    path += "nopurchase";
                else
                    path += "purchase";
                // Loaded at the moment the quit screen starts. Draw lays it over texQuitTrial.
                game.UI.texPrice = Utils.Textures.LoadTex(game.Content, "textures/misc", Utils.Textures.TexSize.Independant, path);
            }
            public void RecordStartStop()
            {
            }

            /// <summary>
            /// Marks the launch, so UpdateTrial knows to act when the Guide closes, then opens the
            /// marketplace.
            /// </summary>
            public void QuitTrialShowMarketPlace()
            {
                quitTrialShowMarketPlaceLaunched = true;
                SafeShowMarketPlace();
            }
            /// <summary>
            /// Buying is offered only when the signed-in gamer may purchase. Any exception from the
            /// Guide is swallowed so the game goes on.
            /// </summary>
            public void SafeShowMarketPlace()
            {
                if (UserCanPurchase)
                {
                    // The marketplace opens for the pad that pressed a key on the splash.
                    PlayerIndex p = game.input.PlayerIndex;
                    try
                    {
                        Guide.ShowMarketplace(p);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            /// <summary>
            /// False with no pad, no signed-in gamer or no privileges, and false on any exception
            /// from the gamer services.
            /// </summary>
            public bool UserCanPurchase
            {
                get
                {
                    // Without a known pad there is no player index to look up a gamer with.
                    if (!game.input.PadIndexFound)
                        return false;
                    try
                    {
                        SignedInGamer gamer = Gamer.SignedInGamers[game.input.PlayerIndex];
                        if (gamer == null)
                            return false;
                        GamerPrivileges p = gamer.Privileges;
                        if (p == null)
                            return false;
                        return p.AllowPurchaseContent;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            public bool UserSettingsIsLoaded
            {
                // Becomes true after LoadFromDisk, whether or not a save file was found.
                get { return game.userData.settings.IsLoaded; }
            }
            /// <summary>
            /// The saved language must be set before this runs. -1 is the uninitialised value of
            /// Settings.lang.
            /// </summary>
            public void ChangeLanguage()
            {
                Localization.LangID userPrefferedLang = game.userData.settings.lang;
                if (userPrefferedLang == (Localization.LangID)(Utils.Undefined.syst))
                    throw new Exception("lang id == -1");
                // The Japanese font is set on the menus before the strings are resolved and
                // measured.
                if (userPrefferedLang == Localization.LangID.Japanese)
                    game.menu.SetFontJapanese();

                game.locales.setLang(userPrefferedLang);
                // The menus and the high-score list names are filled in with the new language's
                // strings.
                game.menu.resolveStrings(game.locales);
                game.userData.highScores.resolveStrings(game.locales);
                game.fonts.Lang = userPrefferedLang;
            }
            public bool IsLangJapanese
            {
                get { return game.locales.CurrentLang == Localization.LangID.Japanese; }
            }
            /// <summary>
            /// Exposes the loading progress to the loading thread and the intro. The setter
            /// replaces the whole progress object.
            /// </summary>
            public State.StatusContentLoad statusContentLoad
            {
                get { return game.state.statusContentLoad; }
                set { game.state.statusContentLoad = value; }
            }
            /// <summary>
            /// True only when a signed-in gamer with a profile picture exists for the current pad.
            /// Any exception counts as no picture.
            /// </summary>
            public bool GamerPicAvailable()
            {
                try
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[game.input.PlayerIndex];
                    if (gamer == null)
                        return false;
                    GamerProfile p = gamer.GetProfile();
                    if (p == null)
                        return false;
                    Texture2D pic = p.GamerPicture;
                    if (pic == null)
                        return false;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// Transparent pixels are replaced with white so the picture shows up clearly on the
            /// flag.
            /// </summary>
            public Texture2D GamerPic()
            {
                try
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[game.input.PlayerIndex];
                    if (gamer == null)
                        return null;
                    GamerProfile p = gamer.GetProfile();
                    if (p == null)
                        return null;
                    Texture2D pic = p.GamerPicture;
                    if (pic != null)
                        pic = Utils.Textures.ReplaceTransparencyWithColor(pic, game.draw.device.GraphicsDevice, Color.White);
                    return pic;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            public string GamerName
            {
                get
                {
                    try
                    {
                        SignedInGamer gamer = Gamer.SignedInGamers[game.input.PlayerIndex];
                        // An empty name when no gamer is signed in on this pad.
                        if (gamer == null)
                            return "";
                        return gamer.Gamertag;
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
            }
            /// <summary>
            /// A value of -1 changes only the presence mode and keeps the last presence value.
            /// </summary>
            public void UpdatePresence(GamerPresenceMode m, int value)
            {
                try
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[game.input.PlayerIndex];
                    if (gamer != null)
                    {
                        gamer.Presence.PresenceMode = m;
                        if (value != -1)
                            gamer.Presence.PresenceValue = value;
                    }
                }
                catch (Exception)
                {
                }
            }
            /// <summary>
            /// Changes only the mode and keeps the last presence value.
            /// </summary>
            public void UpdatePresence(GamerPresenceMode m)
            {
                UpdatePresence(m, -1);
            }
            /// <summary>
            /// Maps a high-score list to its question list. The challenge list has no question list
            /// and maps to the undefined value. Unknown ids throw.
            /// </summary>
            public LocationData.ListID HighScoreListID_to_QuestionListID(UserData.HighScores.HSList.ID highScoreListID)
            {
                switch (highScoreListID)
                {
                    case UserData.HighScores.HSList.ID.Africa:
                        return LocationData.ListID.AFRICA;
                    case UserData.HighScores.HSList.ID.Asia:
                        return LocationData.ListID.ASIA;
                    case UserData.HighScores.HSList.ID.Capitals:
                        return LocationData.ListID.CAPITALS;
                    case UserData.HighScores.HSList.ID.Challenge:
                        return (LocationData.ListID)(Utils.Undefined.syst);
                    case UserData.HighScores.HSList.ID.BigCities:
                        return LocationData.ListID.BIG_CITIES;
                    case UserData.HighScores.HSList.ID.Europe:
                        return LocationData.ListID.EUROPA;
                    case UserData.HighScores.HSList.ID.NorthAmerica:
                        return LocationData.ListID.NORTH_AMERICA;
                    case UserData.HighScores.HSList.ID.Oceania:
                        return LocationData.ListID.OCEANIA;
                    case UserData.HighScores.HSList.ID.SouthAmerica:
                        return LocationData.ListID.SOUTH_AMERICA;
                    case UserData.HighScores.HSList.ID.USA:
                        return LocationData.ListID.USA;
                    case UserData.HighScores.HSList.ID.WorldHeritage:
                        return LocationData.ListID.UNESCO;
                    default:
                        throw new Exception("high score id unknown " + highScoreListID);
                }
            }
            /// <summary>
            /// Receives the name of each loading step and does nothing with it.
            /// </summary>
            public void Trace(string s)
            {
            }

            /// <summary>
            /// The stage name is set before the step runs, so the splash shows what is loading
            /// right now.
            /// </summary>
            private void StartUpLoadStep(LoadingStatus status)
            {
                statusContentLoad.UpdateName(status);
                Trace(statusContentLoad.Name(game.languageSystem));
                game.LoadContentStepByStep(status);
            }

            /// <summary>
            /// Each Next moves the public load stage forward, which is what availableBorders,
            /// availableNight and availableAll check. Day texture, borders and night are published
            /// one by one so the globe can be shown while the rest loads.
            /// </summary>
            public void StartupLoadContent()
            {
                // POST_INIT_VARS runs first because every later step uses objects it builds.
                StartUpLoadStep(LoadingStatus.POST_INIT_VARS);
                // TEXTURE_MISC runs before UI, because the ScreenManager is given texBlank.
                StartUpLoadStep(LoadingStatus.TEXTURE_MISC);
                StartUpLoadStep(LoadingStatus.UI);
                StartUpLoadStep(LoadingStatus.TEXTURE_BACKGROUND);
                StartUpLoadStep(LoadingStatus.TEXTURE_DAY);
                // After the day skin, the stage moves from Init to BackgroundAndDay.
                statusContentLoad.Next();
                StartUpLoadStep(LoadingStatus.TEXTURE_BORDERS);
                // After the world borders, the stage is Borders, and Draw may now show the
                // borders.
                statusContentLoad.Next();
                StartUpLoadStep(LoadingStatus.TEXTURE_NIGHT);
                // After the night skin, the stage is Night, and the intro may now swap skins.
                statusContentLoad.Next();
                StartUpLoadStep(LoadingStatus.SHADER_EFFECTS);
                StartUpLoadStep(LoadingStatus.THREE_D_MODEL_FLAG);
                StartUpLoadStep(LoadingStatus.TEXTURE_BORDERS_USA);
                // The fourth Next reaches Done. This sets availableAll and clears the loading
                // message.
                statusContentLoad.Next();
            }
            /// <summary>
            /// Runs on a save thread. savingInProgress is set here and cleared by SavingFinished
            /// when the task's finish callback runs.
            /// </summary>
            public void SaveHighScores()
            {
                game.state.savingInProgress = true;
                game.userData.highScores.SaveToDrive();
            }
            /// <summary>
            /// Called from BackgroundLaunch's finish callback on the worker thread. The task id is
            /// not used.
            /// </summary>
            public void SavingFinished(int taskId)
            {
                game.state.savingInProgress = false;
            }
            public bool SavingInProgress { get { return game.state.savingInProgress; } }

            /// <summary>
            /// Leaves any session straight away. No score is recorded.
            /// </summary>
            public void CancelSession(GameTime gameTime)
            {
                game.changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
            }

            /// <summary>
            /// A trial shows the quit screen through EventQuitTrial, and State.Update turns that
            /// into the screen on the main thread. A full game exits at once.
            /// </summary>
            public void ExitProcedureStart()
            {
                if (Guide.IsTrialMode)
                {
                    game.state.EventQuitTrial = true;
                }
                else
                    ExitProcedureEnd( -1);
            }
            /// <summary>
            /// The task id is not used. It lets this match the finish-callback shape.
            /// </summary>
            public void ExitProcedureEnd(int taskId)
            {
                game.Exit();
            }
            public void backgroundLaunchSaveSettings()
            {
                // Saved on a worker thread. The launch is skipped if another save is running.
                game.backgroundLaunch.Launch(BackgroundLaunch.ID.SaveSettings);
            }
            public bool SettingsRequireSaving
            {
                get { return game.userData.settings.RequireSaving; }
                set { game.userData.settings.RequireSaving = value; }
            }
            /// <summary>
            /// Runs on a save thread. Like SaveHighScores, it sets savingInProgress, and
            /// SavingFinished clears it.
            /// </summary>
            public void SaveUserSettings()
            {
                game.state.savingInProgress = true;
                game.userData.settings.SaveToDrive();
            }
            public void LoadCountryFlag()
            {
                // Runs on the flag thread. changeState sets locationToFind before it launches this
                // load.
                game.flags.loadCountryFlagTexture(game.locationToFind.flagName, game.locationToFind.flagIndex);
            }

            private void LoadSettings()
            {
                // Reads the settings first, then fetches the gamer picture used on the user flag,
                // or null when there is none.
                game.userData.settings.LoadFromDisk();
                if (GamerPicAvailable())
                {
                    game.state.GamerPic = GamerPic();
                }
                else
                    game.state.GamerPic = null;
            }
            private void LoadHighScores()
            {
                game.userData.highScores.LoadFromDisk();
            }
            public void LoadSettingsAndHighScores()
            {
                // Settings load before high scores. Update waits for both before it opens the main
                // menu.
                LoadSettings();
                LoadHighScores();
            }
            public void debugMenuSwitchOnOff()
            {

            }
            /// <summary>
            /// No debug menu exists here, so this always reports it as inactive.
            /// </summary>
            public bool debugMenuIsActive()
            {
                return false;
            }
            public void debugMenuActivateChoice(GameTime gameTime)
            {

            }
            public void debugMenuUpdate(Input.Action action)
            {

            }
            public bool debugMenuAllowRepeat()
            {
                return false;
            }
            /// <summary>
            /// The fly-over progress from 0 to 1, for the menus.
            /// </summary>
            public float MoveToCorrectRatio
            {
                get { return game.state.moveToCorrectRatio; }
            }
            public string ListName(LocationData.ListID listID)
            {
                // Looks up the list's string id and translates it.
                return game.locales.get(game.locData.ListName_strID(listID));
            }
            /// <summary>
            /// Pause is not toggled between sessions or while the exit screen is up. The state and
            /// the pause menu always switch together.
            /// </summary>
            public void SwitchPause()
            {
                if (game.menu.IsExitScreenActive)
                    return;
                if (game.state.current ==  State.StateType.BETWEEN_SESSIONS)
                    return;
                game.state.isPaused = !game.state.isPaused;
                game.menu.SwitchPauseMenu();
            }
            public bool IsPaused { get { return game.state.isPaused; } }
            /// <summary>
            /// True while the skin crossfade is running.
            /// </summary>
            public bool isSkinSwitchOccuring { get { return game.planets.transitionRatio < 1.0f; } }
            /// <summary>
            /// The splash title stays on the intro only between sessions with no menu open, and on
            /// the splash itself.
            /// </summary>
            public bool IntroShouldDrawGameName
            {
                get
                {
                    switch(game.state.current)
                    {
                        case State.StateType.BETWEEN_SESSIONS:
                            return !game.menu.GlobalMenuSwitch;
                        case State.StateType.SPLASH_SCREEN:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            /// <summary>
            /// Ends the run of sessions. If any score was queued for the table, the name entry
            /// opens first. Otherwise the game goes straight back between sessions.
            /// </summary>
            public void EndSessions(GameTime gameTime)
            {
                if (game.state.AnyHighScoreInTheseSessions)
                {
                    game.menu.endSessionScreen.DisableIfNecessary();
                    game.changeState(State.StateType.NEW_HIGH_SCORE, gameTime);
                }
                else
                    game.changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
            }
    
            /// <summary>
            /// Leaves pause or closes any menu before the new session, then clears any high scores
            /// still waiting to be shown.
            /// </summary>
            public void NewSessions(GameTime gameTime, LaunchInfo launchInfo)
            {
                game.state.highScoreListToShow = (UserData.HighScores.HSList.ID)(Utils.Undefined.syst);
                if (game.state.isPaused)
                    SwitchPause();
                else if (game.menu.GlobalMenuSwitch)
                    game.menu.ExitMenu();
                game.state.HighScoresInTheseSessionsClear();
                // The new settings replace the old ones for the states that read launchInfo.
                game.launchInfo = launchInfo;

                if (!game.launchInfo.isChallenge)
                {
                    game.locData.switchList((int)launchInfo.listID);
                    // A pointsNeeded of -1 makes this a free session, with no level number.
                    game.session.reset(game.locData.CurrentClamp, -1, launchInfo.listID, -1);
                    game.menu.scoreScreen.Initialize(launchInfo.listID, false);
                    game.changeState(State.StateType.CHOOSING, gameTime);
                }
                else
                {
                    // Clears the challenge totals and goes back to step 0. START_LEVEL then loads
                    // the first level.
                    game.challengeMode.reset(game.session.score);
                    game.changeState(State.StateType.START_LEVEL, gameTime);
                }
            }
            /// <summary>
            /// The level's settings are read before Next moves the challenge on. LevelNumber is
            /// passed to session.reset and then increased.
            /// </summary>
            public void challengeLoadAndIncrement()
            {
                // ScoreMin is read before Next raises it, so this level uses its own target.
                game.launchInfo.PointsNeeded = game.challengeMode.ScoreMin;
                game.launchInfo.listID = game.challengeMode.Current;
                game.locData.switchList((int)game.launchInfo.listID);
                game.session.reset(game.locData.CurrentClamp, game.launchInfo.PointsNeeded, game.launchInfo.listID, game.launchInfo.LevelNumber);
                game.menu.scoreScreen.Initialize(game.launchInfo.listID, true);
                game.launchInfo.Borders = game.challengeMode.Borders;
                game.launchInfo.skinID = game.challengeMode.SkinID;

                game.challengeMode.Next();
                game.launchInfo.LevelNumber++;
            }
    
            /// <summary>
            /// A retry keeps the same target and list but starts the question count again.
            /// </summary>
            public void CustomGameRetry(GameTime gameTime)
            {
                game.session.reset(game.locData.CurrentClamp, game.launchInfo.PointsNeeded, game.launchInfo.listID, -1);
                game.changeState(State.StateType.CHOOSING, gameTime);
            }

            /// <summary>
            /// Decides whether the score and question info are drawn. Between sessions and on the
            /// splash they are hidden, and any open menu hides them in every state.
            /// </summary>
            public bool shouldGameInfoBeDrawn(GameTime gameTime)
            {
                if (game.menu.GlobalMenuSwitch)
                    return false;
                switch (game.state.current)
                {
                    // During the fly-over the info shows until the automatic zoom-out begins.
                    case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                        return !game.state.is_moveToCorrectFinishing;
                    case State.StateType.CHOOSING:
                        return game.isInputAllowed(gameTime);
                    case State.StateType.END_SESSION:
                        return true;
                    case State.StateType.SOLUTION_DROP_RED_PIN:
                        return true;
                    case State.StateType.START_LEVEL:
                        return true;
                    case State.StateType.NEW_HIGH_SCORE:
                        return true;
                }
                return false;
            }
            public bool isStateMoveToCorrect
            {
                get { return game.state.current == State.StateType.SOLUTION_MOVE_TO_CORRECT; }
            }
            public float moveToCorrectRatio
            {
                get { return game.state.moveToCorrectRatio; }
            }
            /// <summary>
            /// Path and flag code use this to learn which way the globe turns.
            /// </summary>
            public bool isDirectionToEast
            {
                get { return game.directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East; }
            }
            /// <summary>
            /// The menu's fade for gameplay items. The sight scales its alpha by it.
            /// </summary>
            public float gameplayItemsAlpha()
            {
                return game.menu.gameplayItemsAlpha();
            }
            /// <summary>
            /// The intro uses this to step to the next skin.
            /// </summary>
            public void debugSwitchSkin()
            {
                game.planets.debugSwitchSkin(game.background);
            }
            /// <summary>
            /// Losing a pad pauses play unless the game is between sessions or already paused.
            /// Reconnecting undoes only the pause that the disconnect made.
            /// </summary>
            public void EventPadDisconnect()
            {
                game.menu.padDisconnect.Enable();
                if (game.state.current != State.StateType.BETWEEN_SESSIONS && !game.state.isPaused)
                {
                    game.state.PauseActivatedBecauseOfPadDisconnect = true;
                    SwitchPause();
                }
            }
            public void EventPadReconnect()
            {
                // Always hides the disconnect message. Only a pause made by the disconnect is
                // undone.
                game.menu.padDisconnect.Disable();
                if (game.state.PauseActivatedBecauseOfPadDisconnect)
                {
                    game.state.PauseActivatedBecauseOfPadDisconnect = false;
                    SwitchPause();
                }
            }
            public string CurrentPlayerIndexString
            {
                get { return game.input.PlayerIndexString;}
            }
            /// <summary>
            /// Player index as a 1-based number. PlayerIndex.One gives "1".
            /// </summary>
            public string CurrentPlayerIndexNumber
            {
                get { return ((int)(game.input.PlayerIndex + 1)).ToString(); }
            }
            public bool IsPadConnected
            {
                // Kept up to date by Input through State.GamePadConnected.
                get { return game.state.GamePadConnected; }
            }
            public string unitsString
            {
                // The unit name as the enum spells it, Km or Miles.
                get { return game.userData.settings.units.ToString(); }
            }
            public State.StateType currentState
            {
                get { return game.state.current; }
            }
        } // end class Callbacks

        /// <summary>
        /// Converts between the rotation angles, in radians, and latitude/longitude in degrees.
        /// Latitude is rotateZ and longitude is rotateY.
        /// </summary>
        private class View
        {
            private GeoGame game;

            public View(GeoGame game)
            {
                this.game = game;
            }

            public void setCurrentViewLatLong(LocationData.LocationLatLong loc)
            {
                setCurrentViewAnglesDeg(LocationData.convertLatLongToAnglesDeg(loc));
            }
            /// <summary>
            /// The rotation is applied as a delta from the current angles, so clamp checks in
            /// Rotation can refuse part of it.
            /// </summary>
            public void setCurrentViewAnglesDeg(LocationData.LocationAnglesDeg locAnglesDeg)
            {
                float rotateZradiansCible = MathHelper.ToRadians(locAnglesDeg.angleLat);
                float rotateYradiansCible = MathHelper.ToRadians(locAnglesDeg.angleLong);

                // Rotation subtracts the value it is given, so the target minus the current angle
                // is negated. Example: current 0.2 and target 0.5 give -0.3, and 0.2 - (-0.3) =
                // 0.5.
                float rotateRightLeftValue = -(rotateYradiansCible - game.rotation.rotateYradians);
                float rotateUpDownValue = -(rotateZradiansCible - game.rotation.rotateZradians);

                // Latitude moves first, then longitude. Each step is checked against the clamp on
                // its own, so one may be applied while the other is refused.
                game.rotation.rotateUpDown(rotateUpDownValue);
                game.rotation.rotateRightLeft(rotateRightLeftValue);
            }
            /// <summary>
            /// Reads the angle now facing the camera, in degrees. The fly-in and the pin drop use
            /// it.
            /// </summary>
            public LocationData.LocationAnglesDeg getCurrent()
            {
                return new LocationData.LocationAnglesDeg(
                    MathHelper.ToDegrees(game.rotation.rotateZradians), 
                    MathHelper.ToDegrees(game.rotation.rotateYradians) );
            }
        } // end class view

        /// <summary>
        /// Scores one session. startChoosing and stopChoosing bracket the timed part of a question,
        /// update adds time and distance points each frame, and stopCountingAccuracy fixes the
        /// answer's distance and adds up the totals. reset starts each new session or challenge
        /// level.
        /// </summary>
        public class Session
        {
            /// <summary>
            /// Holds the current answer's points and the session and challenge totals and averages.
            /// Distances are in miles and times in milliseconds.
            /// </summary>
            public class Score
            {
                /// <summary>
                /// Miss distance at which accuracy points reach zero. Session.reset sets it from
                /// the list's clamp.
                /// </summary>
                public float maxMiles;
                /// <summary>
                /// Most speed points one answer can earn.
                /// </summary>
                public static int MaxPointsTime = 300;
                public static int MaxPointsAccuracy = 1000;
                /// <summary>
                /// 1000 * 1.5 = 1500, so a perfect answer earns more than the best graded answer.
                /// </summary>
                public static int PointsPerfect = MaxPointsAccuracy + (int)(MaxPointsAccuracy * 0.5f);
                /// <summary>
                /// Ceiling for the challenge total.
                /// </summary>
                public static int MaxMax = 999999999;
                /// <summary>
                /// Answers faster than this many milliseconds lose no speed points.
                /// </summary>
                public static float speedMinimumMillisec = 3000f;
                public static int MaxQuestions = ConstantMaxQuestionsDefault;
                private GeoGame.UserData userData;
                public double averageAccuracy;
                /// <summary>
                /// Miles flown from the pin to the answer for the current question.
                /// </summary>
                public double currentAccuracy;
                /// <summary>
                /// Smallest miss of the session. 0 means not set yet.
                /// </summary>
                public double bestAccuracy;
                public double worstAccuracy;
                public double averageAccuracyChallenge;
                public float averageSpeed;
                /// <summary>
                /// Milliseconds counted while answering the current question. The counting stops at
                /// 99.9 s.
                /// </summary>
                public float currentSpeed;
                public float bestSpeed;
                public float worstSpeed;
                public float averageSpeedChallenge;
                public int scoreSpeed;
                public int scoreAccuracy;
                public int totalScoreSpeed;
                public int totalScoreAccuracy;
                /// <summary>
                /// Points still needed to pass the challenge level. It is -1 in a free session.
                /// </summary>
                public int pointsNeeded;
                /// <summary>
                /// Accuracy total plus speed total for this session.
                /// </summary>
                public int totalScoreSession;
                /// <summary>
                /// Running total of a challenge across all its levels. ChallengeMode.reset sets it
                /// back to 0.
                /// </summary>
                public int totalScoreChallenge;
                public float final;

                public bool Gameover
                {
                    get
                    {
                        // Gameover compares the remaining target against the points of the
                        // question just answered only, because startChoosing has already
                        // subtracted every earlier question from pointsNeeded.
                        return pointsNeeded > scoreAccuracy + scoreSpeed;
                    }
                }

                public static float speedRatio(float speed)
                {
                    if (speed < speedMinimumMillisec)
                        return 0.0f;
                    // The ratio is clamped, so any answer slower than 3 s + 8 s = 11 s scores zero
                    // speed points.
                    return Utils.clampRatio((speed - speedMinimumMillisec) / ConstantTimeMaxMilliSecondsBeforeTimeIsRed);
                }
                /// <summary>
                /// Miss distance as a share of maxMiles. Example: 1500 miles with a maxMiles of
                /// 6000 gives 0.25, which is worth 750 accuracy points.
                /// </summary>
                public float accuracyRatio(double acc)
                {
                    return Utils.clampRatio((float)acc / maxMiles);
                }
                public string totalScoreSessionString
                {
                    // Whole points with spaces between digit groups.
                    get { return Utils.formatIntegerWithSpaces(totalScoreSession); }
                } 
                public string totalScoreChallengeString
                {
                    get { return Utils.formatIntegerWithSpaces(totalScoreChallenge); }
                }
                public string format(double distance)
                {
                    // A distance of exactly zero shows as an empty string, which is also how a
                    // list with no recorded answer appears.
                    if (distance == 0)
                        return "";
                    if (userData.settings.units == UserData.Settings.Units.Miles)
                        return Utils.formatIntegerWithSpaces((int)distance);
                    else if (userData.settings.units == UserData.Settings.Units.Km)
                        return Utils.formatIntegerWithSpaces((int)Utils.MileToKm(distance));
                    else
                        throw new Exception("unknown units " + userData.settings.units);
                }
                public string currentAccuracyString
                {
                    get { return format(currentAccuracy); }
                }
                public string bestAccuracyString
                {
                    get { return format(bestAccuracy); }
                }
                public string worstAccuracyString
                {
                    get { return format(worstAccuracy); }
                }
                public string averageAccuracyString
                {
                    get { return format(averageAccuracy); }
                }
                public string bestSpeedString
                {
                    // Milliseconds shown as seconds with one decimal. Example: 4200 gives "4.2".
                    get { return (bestSpeed / 1000.0f).ToString("0.0"); }
                }
                public string worstSpeedString
                {
                    get { return (worstSpeed / 1000.0f).ToString("0.0"); }
                }
                public string averageSpeedString
                {
                    get { return (averageSpeed / 1000.0f).ToString("0.0"); }
                }
                public Score(GeoGame.UserData userData)
                {
                    this.userData = userData;
                }
            }
            public Score score;
            /// <summary>
            /// How many questions startChoosing has begun since the last reset.
            /// </summary>
            private int currentQuestionNb;

            /// <summary>
            /// Real time in ms when the current question started. 0 means no question is being
            /// timed.
            /// </summary>
            private double timeOnChoose;
            /// <summary>
            /// True when reset was given a pointsNeeded other than -1.
            /// </summary>
            private bool isChallenge;
            /// <summary>
            /// List of the running session. END_SESSION uses it to find the high-score table.
            /// </summary>
            public geo.Location.LocationData.ListID currentListID;
            /// <summary>
            /// 1-based challenge level, used when the level's averages are folded into the
            /// challenge averages.
            /// </summary>
            private int levelNum;
            /// <summary>
            /// Descriptions of the questions asked so far, used to avoid repeats. reset replaces it
            /// with a new array.
            /// </summary>
            private geo.Location.LocationData.LocationDescription[] previousLocations;

            public bool isMaxQuestionsReached()
            {
                // The last question counts as done only once its timer has stopped. Example with
                // MaxQuestions 8: after the 8th startChoosing the counter is 8, but the session
                // only ends after stopChoosing has cleared timeOnChoose.
                return (currentQuestionNb > Score.MaxQuestions) ||
                    (currentQuestionNb == Score.MaxQuestions && ! isTimerRunning());
            }
            public bool isTimerRunning()
            {
                // A zero timestamp doubles as "not timing". startChoosing stores the real time in
                // milliseconds, which is only zero in the first instant of the run.
                return timeOnChoose != 0;
            }

            public static float coeffHeightLine = 1 / (3f * 10);

            public Session(GeoGame.UserData userData)
            {
                // The score keeps userData to format distances in the chosen units.
                score = new Score(userData);
                currentQuestionNb = 0;
            }

            public void reset(geo.Location.LocationData.ClampInfo clampInfo, int pointsNeeded, geo.Location.LocationData.ListID currentListID, int levelNum)
            {
                this.currentListID = currentListID;
                // A pointsNeeded of -1 marks a free session. Any other value, including 0, makes
                // this a challenge level.
                isChallenge = pointsNeeded != -1;
                if (isChallenge)
                    this.levelNum = levelNum;
                // The message is built before the counter is cleared, so it shows the old question
                // number until the first startChoosing.
                updateMessageQuestionNB();
                currentQuestionNb = 0;
                // 0 here means the timer is stopped.
                timeOnChoose = 0.0f;

                score.averageAccuracy = 0.0d;
                score.currentAccuracy = 0.0d;
                score.bestAccuracy = 0.0d;
                score.worstAccuracy = 0.0d;

                score.averageSpeed = 0.0f;
                score.currentSpeed = 0.0f;
                score.bestSpeed = 0.0f;
                score.worstSpeed = 0.0f;

                score.scoreAccuracy = 0;
                score.scoreSpeed = 0;

                score.totalScoreAccuracy = 0;
                score.totalScoreSpeed = 0;
                // The challenge totals and averages are not cleared here, so they carry over from
                // level to level. ChallengeMode.reset clears them.
                score.totalScoreSession = 0;

                score.pointsNeeded = pointsNeeded;

                float latitudeRatio = 1.0f;
                float longitudeRatio  = 1.0f;
                // With no clamp, all three ratios stay 1, so maxMiles is 6000.
                float difficultyRatio = 1.0f;
                if (clampInfo.isClamped)
                {
                    // For a clamped list, the allowed miss distance shrinks in proportion to the
                    // share of the globe the player can reach, then is multiplied by 6. Example: a
                    // 40 degree latitude span and a 60 degree longitude span, with a tolerance of
                    // 0, give (40/144) * (60/360) * 6 * 6000 = about 1667 miles.
                    latitudeRatio = (Math.Abs(Math.Min(clampInfo.latMax, Rotation.MaxRotationZDegres) - Math.Max(clampInfo.latMin, -Rotation.MaxRotationZDegres)) + 2 * LocationData.ClampInfo.Tolerance) / (2 * Rotation.MaxRotationZDegres);
                    longitudeRatio = (Math.Abs(clampInfo.longMin - clampInfo.longMax)+ 2 * LocationData.ClampInfo.Tolerance) / 360.0f;
                    // When the clamp lies outside the given longitude range, the reachable part is
                    // the complement of the span.
                    if (! clampInfo.isInsideLongitudeRange)
                        longitudeRatio = 1.0f - longitudeRatio;
                    difficultyRatio = 6.0f;
                }

                score.maxMiles = ConstantDistanceMaxMilesBeforeCheminIsRed * latitudeRatio * longitudeRatio * difficultyRatio;

                // A fresh array for each session. Slots are filled in the order the questions are
                // asked.
                previousLocations = new geo.Location.LocationData.LocationDescription[Score.MaxQuestions];
            }

            public void update(GameTime gameTime, State.StateType currentState, bool globalMenuSwitch, Localization locales, double currentDistance, bool isInputAllowed)
            {
                switch (currentState)
                {
                    case State.StateType.CHOOSING:
                        if (isTimerRunning() && !globalMenuSwitch && isInputAllowed)
                        {
                            // Only frames where input is allowed are counted, so the globe's
                            // fly-in and any open menu add no time.
                            score.currentSpeed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                            // Capped at 99.9 s.
                            score.currentSpeed = MathHelper.Clamp(score.currentSpeed, 0f, 99900f);
                            // No time penalty below 3 s. After that the 300 points fall linearly
                            // to zero over 8 s. Example: 7000 ms gives 300 * (1 - 4000/8000) =
                            // 150.
                            score.scoreSpeed = (int)(Score.MaxPointsTime * (1f - Score.speedRatio(score.currentSpeed)));
                        }
                        break;
                    case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                        // currentDistance is the running distance flown, so the accuracy shown
                        // rises as the camera travels.
                        score.currentAccuracy = currentDistance;
                        // Under 40 miles earns the perfect bonus of 1500 points. Otherwise points
                        // fall linearly from 1000 to 0 as the distance nears maxMiles.
                        if (isAccuracyLessThanThresholdForPerfect(score.currentAccuracy))
                            score.scoreAccuracy = Score.PointsPerfect;
                        else
                            score.scoreAccuracy = (int)(Score.MaxPointsAccuracy * (1f - score.accuracyRatio(score.currentAccuracy)));
                        break;
                }
            }

            /// <summary>
            /// Question counter text such as "3/8".
            /// </summary>
            public string messageQuestionNum = "";
            private void updateMessageQuestionNB()
            {
                messageQuestionNum = currentQuestionNb + "/" + Score.MaxQuestions;
            }
    
            public void startChoosing(GameTime gameTime, geo.Location.LocationData.LocationDescription locationToFindDescr)
            {
                // In challenge mode the points earned on the previous question are taken off the
                // level's remaining target when the next question starts, so pointsNeeded drifts
                // towards zero over the level. Example: a target of 6500 and a last answer worth
                // 1000 + 200 leaves 5300.
                if (isChallenge && score.pointsNeeded != 0)
                {
                    // Example: 200 remaining and a 500-point answer gives -300, which is clamped
                    // to 0.
                    score.pointsNeeded -= score.scoreAccuracy + score.scoreSpeed;
                    if (score.pointsNeeded < 0)
                        score.pointsNeeded = 0;
                }

                // Speed and accuracy start each question at their maximum and are lowered frame by
                // frame in update, so a question that ends before any frame is counted keeps full
                // marks.
                score.scoreSpeed = Score.MaxPointsTime;
                score.scoreAccuracy = Score.PointsPerfect;

                // Real time is stored. A value of 0 here would read as "not timing".
                timeOnChoose = gameTime.TotalRealTime.TotalMilliseconds;
                score.currentSpeed = 0.0f;

                // previousLocations has MaxQuestions slots and is written before the counter moves
                // on, so startChoosing must not be called more than MaxQuestions times between two
                // resets.
                previousLocations[this.currentQuestionNb] = locationToFindDescr;
                this.currentQuestionNb++;

                score.currentAccuracy = 0;

                updateMessageQuestionNB();
            }
            public void stopChoosing(GameTime gameTime) // called when drop red pin
            {
                // stopChoosing must follow a startChoosing, or the running mean below would divide
                // by zero.
                if (this.currentQuestionNb < 1)
                {
                    throw new Exception("Session.stopChoosing() : currentQuestionNb = " + currentQuestionNb);
                }

                // Running mean that needs no stored history. Example: a mean of 4000 ms over 2
                // questions and a 3rd answer of 7000 ms gives (4000*2 + 7000)/3 = 5000 ms.
                if (this.currentQuestionNb == 1)
                    score.averageSpeed = score.currentSpeed;
                else
                    score.averageSpeed = (score.averageSpeed * (this.currentQuestionNb - 1) + score.currentSpeed) / this.currentQuestionNb;

                // Zero means "not set yet", so a genuine 0 ms or 0 mile answer is replaced on the
                // next question.
                if (score.bestSpeed == 0 || score.bestSpeed > score.currentSpeed)
                    score.bestSpeed = score.currentSpeed;
                if (score.worstSpeed == 0 || score.worstSpeed < score.currentSpeed)
                    score.worstSpeed = score.currentSpeed;

                // Stops the timer. isMaxQuestionsReached then counts the last question as
                // answered.
                timeOnChoose = 0;
                // Adds the speed points fixed for this answer to the session's speed total.
                score.totalScoreSpeed += score.scoreSpeed;
            }
            public void stopCountingAccuracy()
            {
                // Like stopChoosing, this needs at least one question started.
                if (this.currentQuestionNb < 1)
                {
                    throw new Exception("Session.stopCountingAccuracy() : currentQuestionNb = " + currentQuestionNb);
                }

                // The same running mean as for speed, applied to the miss distance in miles.
                if (this.currentQuestionNb == 1)
                    score.averageAccuracy = score.currentAccuracy;
                else
                    score.averageAccuracy = (score.averageAccuracy * (this.currentQuestionNb - 1) + score.currentAccuracy) / this.currentQuestionNb;

                if (score.bestAccuracy == 0 || score.bestAccuracy > score.currentAccuracy)
                    score.bestAccuracy = score.currentAccuracy;
                if (score.worstAccuracy == 0 || score.worstAccuracy < score.currentAccuracy)
                    score.worstAccuracy = score.currentAccuracy;

                timeOnChoose = 0.0f;
                score.totalScoreAccuracy += score.scoreAccuracy;
                // The session total is recomputed from both running totals after each answer.
                score.totalScoreSession = score.totalScoreAccuracy + score.totalScoreSpeed;

                if (isChallenge)
                {
                    score.totalScoreChallenge += score.scoreAccuracy + score.scoreSpeed;
                    // Keeps the challenge total at or below MaxMax.
                    score.totalScoreChallenge = (int)MathHelper.Clamp(score.totalScoreChallenge, 0f,
                        Score.MaxMax);
                    if (this.currentQuestionNb == Score.MaxQuestions)
                    {
                        // Per-level averages are folded into the challenge averages only on the
                        // level's last question. levelNum is the 1-based level, so level 1 simply
                        // copies the session average.
                        score.averageAccuracyChallenge = (score.averageAccuracyChallenge * (levelNum - 1) + score.averageAccuracy) / levelNum;
                        score.averageSpeedChallenge = (score.averageSpeedChallenge * (levelNum - 1) + score.averageSpeed) / levelNum;
                    }
                }
            }
            public bool isAccuracyLessThanThresholdForPerfect(double a)
            {
                return a < GeoGame.ConstantDistancePerfectMiles;
            }

            public bool hasAlreadyBeenPlayed(geo.Location.LocationData.LocationDescription descr)
            {
                bool found = false;
                // Linear search over the questions asked so far. Scanning stops at
                // currentQuestionNb, so slots left from a longer earlier session are ignored.
                for (int i = 0; !found && i < currentQuestionNb; i++)
                {
                    found = LocationData.LocationDescription.Compare(descr, previousLocations[i]);
                }
                return found;
            }
        }

        /// <summary>
        /// Builds the fly-over path as a ribbon of triangles. reset clears it for each fly-over,
        /// update adds a row of three vertices per frame, and render draws the rows after moving
        /// them into world space.
        /// </summary>
        private class Chemin
        {
            /// <summary>
            /// Half-width of the ribbon in model units.
            /// </summary>
            public const float cheminWidth = 0.015f;
            /// <summary>
            /// Alpha at the ribbon's edges.
            /// </summary>
            public const float cheminAlphaOut = 0.1f;
            /// <summary>
            /// Alpha along its centre line, so the ribbon fades out towards its edges.
            /// </summary>
            public const float cheminAlphaIn = 0.8f;

            public static Color cheminColorMax = Color.Red;
            /// <summary>
            /// The path's end colour, set once per fly-over by reset from the miss distance.
            /// </summary>
            public Color cheminFinalColor;
            public Color cheminColorMin;

            public static PrimitiveType cheminPrimitiveType = PrimitiveType.TriangleList;
            public VertexDeclaration solutionPtrVertexDeclaration;
            public Effect cheminEffect;
            public List<VertexPositionColor> cheminPoints;
            public List<int> cheminIndices;
            public int cheminPrimitiveNumber;

            public Chemin()
            {
            }

            /// <summary>
            /// The path starts yellow, or green-yellow on the dark skin, and moves towards red in
            /// proportion to the miss distance.
            /// </summary>
            public void reset(bool isCurrentSkinDark, float distanceRatioToMaxForColor)
            {
                cheminColorMin = Color.Yellow;
                if (isCurrentSkinDark)
                    cheminColorMin = Color.GreenYellow;
                cheminPrimitiveNumber = 0;
                cheminPoints.Clear();
                cheminIndices.Clear();
                cheminFinalColor = Utils.LerpColor(cheminColorMin, cheminColorMax, distanceRatioToMaxForColor);
            }

            public void update(float moveToCorrectRatio, DirectionDeplacement directionMoveToCorrect, Matrix matrixWorld)
            {
                // The colour eases from the start colour to the end colour over the fly-over.
                // Early rows stay yellow and the last rows carry the full miss colour.
                Color colorInter = Utils.LerpColor(cheminColorMin, cheminFinalColor, moveToCorrectRatio);
                // The path width fades in over the first 15% of the fly-over and out over the last
                // 15%, and is zero within 1% of either end. Example: a ratio of 0.08 gives
                // (0.08-0.01)/0.14 = 0.5.
                float ratiowidth = 1.0f;
                if (moveToCorrectRatio > 0.01f && moveToCorrectRatio < 0.15f)
                    ratiowidth = (moveToCorrectRatio - 0.01f) / 0.14f;
                else if (moveToCorrectRatio > 0.85f && moveToCorrectRatio < 0.99f)
                    ratiowidth = (1.0f - moveToCorrectRatio - 0.01f) / 0.14f;
                else if (moveToCorrectRatio <= 0.01f || moveToCorrectRatio >= 0.99f)
                    ratiowidth = 0.0f;
                float addWidth = GeoGame.Chemin.cheminWidth;

                // The width offset is set against the direction of travel, so the three points
                // form a strip crossing the path.
                Vector3 additionalVector3 = Vector3.Zero;
                additionalVector3.X = 0;
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East)
                    additionalVector3.Y = -1.0f;
                else
                    additionalVector3.Y = 1.0f;
                if (directionMoveToCorrect.directionLat == DirectionDeplacement.NS.North)
                    additionalVector3.Z = -1.0f;
                else
                    additionalVector3.Z = 1.0f;
                // The offset points diagonally across the path. Normalising makes the half-width
                // exactly 0.015 whatever the direction.
                additionalVector3 = Vector3.Normalize(additionalVector3) * addWidth;

                // One point just above the globe surface, facing the camera, is mapped back into
                // globe space with the inverse world matrix. This way each frame adds a point
                // where the globe's view centre was.
                Vector3 vectorNewPt = new Vector3(GeoGame.Planets.rayonModelWorld + 0.01f, 0, 0);
                Vector3 v0 = vectorNewPt, v1 = vectorNewPt, v2 = vectorNewPt;
                v0 = v0 - additionalVector3;
                v2 = v2 + additionalVector3;
                v0 = Vector3.Transform(v0, Matrix.Invert(matrixWorld));
                v2 = Vector3.Transform(v2, Matrix.Invert(matrixWorld));
                v1 = Vector3.Transform(v1, Matrix.Invert(matrixWorld));

                // The two edge points get alpha 0.1 and the middle point gets 0.8, each scaled by
                // the width fade.
                cheminPoints.Add(new VertexPositionColor(v0, new Color(colorInter, cheminAlphaOut * ratiowidth)));
                cheminPoints.Add(new VertexPositionColor(v1, new Color(colorInter, cheminAlphaIn * ratiowidth)));
                cheminPoints.Add(new VertexPositionColor(v2, new Color(colorInter, cheminAlphaOut * ratiowidth)));
          
                // Each new row of three points is stitched to the previous row with four
                // triangles. The first row only draws once a second row exists.
                if (cheminPoints.Count >= 6)
                {
                    // With a as the first point of the previous row and d as the first point of
                    // the new row, the four triangles are (a,d,b), (d,e,b), (b,e,c) and (e,f,c).
                    // Together they make two quads between the rows.
                    cheminIndices.Add(cheminPoints.Count - 6);
                    cheminIndices.Add(cheminPoints.Count - 3);
                    cheminIndices.Add(cheminPoints.Count - 5);

                    cheminIndices.Add(cheminPoints.Count - 3);
                    cheminIndices.Add(cheminPoints.Count - 2);
                    cheminIndices.Add(cheminPoints.Count - 5);

                    cheminIndices.Add(cheminPoints.Count - 5);
                    cheminIndices.Add(cheminPoints.Count - 2);
                    cheminIndices.Add(cheminPoints.Count - 4);

                    cheminIndices.Add(cheminPoints.Count - 2);
                    cheminIndices.Add(cheminPoints.Count - 1);
                    cheminIndices.Add(cheminPoints.Count - 4);
                }
                // Four triangles for each pair of rows. Example: 3 rows (9 points) gives (3 - 1) *
                // 4 = 8 triangles.
                if (cheminPoints.Count >= 6)
                    cheminPrimitiveNumber = (cheminPoints.Count / 3 - 1) * 4;
            }
            private VertexPositionColor[] getCheminPointsTransformed(Matrix matrixWorld)
            {
                VertexPositionColor[] cheminPointsArray = cheminPoints.ToArray();
                for (int i = 0; i < cheminPointsArray.Length; i++)
                {
                    // Points are stored in globe space and moved to world space each draw, so the
                    // path turns with the planet.
                    cheminPointsArray[i].Position = Vector3.Transform(cheminPointsArray[i].Position, matrixWorld);
                }
                return cheminPointsArray;
            }
            public void render(GraphicsDevice device, Matrix cameraViewMatrix, Matrix cameraProjectionMatrix, Matrix matrixWorld)
            {
                // Nothing is drawn until the second row exists.
                if (cheminPrimitiveNumber >= 1)
                {
                    Effect effect = cheminEffect;
                    // Only view times projection is passed, because the vertices are moved into
                    // world space on the CPU beforehand.
                    effect.Parameters["WorldViewProj"].SetValue(cameraViewMatrix * cameraProjectionMatrix);
                    effect.Begin();
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();

                        device.VertexDeclaration = solutionPtrVertexDeclaration;
                        // The points are moved into world space again for each pass, from the list
                        // in globe space.
                        VertexPositionColor[] cheminPointsArray = getCheminPointsTransformed(matrixWorld);
                        device.DrawUserIndexedPrimitives(cheminPrimitiveType, cheminPointsArray, 0, cheminPoints.Count, cheminIndices.ToArray(), 0, cheminPrimitiveNumber);

                        pass.End();
                    }
                    effect.End();
                }
            }
        } // end class chemin


        /// <summary>
        /// Owns the graphics device, the SpriteBatch and the camera. The camera sits on the +X axis
        /// at distance camera3D_Position.X and looks at the globe's centre. Zoom moves that
        /// distance, and updateMatrixView rebuilds the view from it.
        /// </summary>
        public class DrawPerso
        {
            /// <summary>
            /// Vertical field of view used for the globe's projection.
            /// </summary>
            private const float fieldOfViewDeg = 45;
            public GraphicsDeviceManager device;

            public SpriteBatch spriteBatch;
            public static SpriteSortMode spriteSort = SpriteSortMode.Immediate;
            public Lighting lighting;

            /// <summary>
            /// Camera distance when fully zoomed out with no list limit.
            /// </summary>
            public static float camPosMaxNoLimit = 14.0f;
            /// <summary>
            /// Camera distance when fully zoomed in. The globe's radius is 5.
            /// </summary>
            public static float camPosMin = 7.0f;
            public static float camPosLowSens = camPosMin;
            /// <summary>
            /// Camera distances run from 7 when fully zoomed in to 14 when fully zoomed out.
            /// Automatic zoom-outs stop at 10.
            /// </summary>
            public static float camPosXAfterZoomOut = camPosMaxNoLimit - 4.0f;

            /// <summary>
            /// The camera always looks at the origin, where the globe's centre is.
            /// </summary>
            private static Vector3 camera3D_LookAt = Vector3.Zero;

            /// <summary>
            /// Screen position of the splash message, centred on this point.
            /// </summary>
            public Vector2 LoadingStatusPos;
            public Matrix cameraViewMatrix;
            public Matrix cameraProjectionMatrix = Matrix.Identity;
            /// <summary>
            /// Outer camera limit for the current list. Unclamped lists set it to 14, and
            /// updateCamPosRange must follow any change to it.
            /// </summary>
            public float camPosMax;
            /// <summary>
            /// camPosMax minus camPosMin, used for zoomRatio and for the country flag's placement.
            /// </summary>
            public float camPosRange;
            /// <summary>
            /// Only X is used. It is the camera's distance from the globe's centre.
            /// </summary>
            public Vector3 camera3D_Position;
            private Matrix viewProjMatrixForRoundLine = Matrix.Identity;

            /// <summary>
            /// The cull mode saved by changeCullMode for restoreCullMode to put back.
            /// </summary>
            private CullMode previousCullMode;
            private bool hasCullModeChanged;

            private static int prefferedW = 1280;

            public Utils.Textures.TexSize TexSizeHdOrSd
            {
                get 
                {
                    // HD textures are used when the viewport is at least 1280 wide, and SD
                    // otherwise.
                    if (device.GraphicsDevice.Viewport.Width >= prefferedW)
                        return Utils.Textures.TexSize.HD;
                    else
                        return Utils.Textures.TexSize.SD;
                }
            }

            public DrawPerso(GeoGame game)
            {
                device = new GraphicsDeviceManager(game);
                // The display's aspect ratio sets the back buffer height below.
                float screenAspectRatio = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.AspectRatio;

                lighting = new Lighting();
        
                device.PreferredBackBufferWidth = prefferedW;
                // The back buffer is 1280 wide, with its height taken from the desktop aspect
                // ratio. Example: 16:9 gives 720.
                device.PreferredBackBufferHeight = (int)(prefferedW * (1.0f / screenAspectRatio));

                // Asks for multisampling to smooth the globe's edges.
                device.PreferMultiSampling = true;
            }

            public void Initialize()
            {
                spriteBatch = new SpriteBatch(device.GraphicsDevice);
                spriteBatch.Name = "GeoGame";
                // Centred horizontally at 91% of the height. Example: 1280x720 gives (640, 655).
                LoadingStatusPos = new Vector2(
                    (int)(device.GraphicsDevice.Viewport.Width * 0.5f),
                    (int)(device.GraphicsDevice.Viewport.Height * 0.91f));
            }

            public void InitializePost()
            {
                // Near plane 0.1 and far plane 10000, with the viewport's aspect ratio.
                cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fieldOfViewDeg),
                    device.GraphicsDevice.Viewport.AspectRatio, 0.1f, 10000);

                camPosMax = camPosMaxNoLimit;
                // The camera starts fully zoomed out on +X. The point of the globe nearest the
                // camera is therefore on +X, which is where Chemin places its new vertices.
                camera3D_Position = new Vector3(camPosMax, 0, 0);
                cameraViewMatrix = Matrix.CreateLookAt(
                    camera3D_Position, camera3D_LookAt, Vector3.Up);

                updateCamPosRange();
            }

            /// <summary>
            /// Must be called after each change to camera3D_Position. Zoom.updateVariablesOnZoom
            /// does this.
            /// </summary>
            public void updateMatrixView()
            {
                cameraViewMatrix = Matrix.CreateLookAt(
                    camera3D_Position, camera3D_LookAt, Vector3.Up);
            }
            public void updateCamPosRange()
            {
                // Example: camPosMax 14 and camPosMin 7 give a range of 7.
                camPosRange = camPosMax - camPosMin;
            }

            public void prepareFor3D()
            {
                // Wrap addressing lets the globe textures tile across their seam.
                device.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                device.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
                device.GraphicsDevice.RenderState.DepthBufferEnable = true;
            }
      
            /// <summary>
            /// Draws each mesh with its BasicEffects. A lit model either uses light 1 with the
            /// shared colours, or, with isColorCustom, light 1 tinted with the given colour. An
            /// unlit model gets default lighting.
            /// </summary>
            public static void DrawModel(ModelAlpha model, Matrix transform, 
                bool hasLighting, bool isColorCustom, Color color, bool thisModelIsFormatDirectX,
                Matrix cameraViewMatrix, Matrix cameraProjectionMatrix,
                Vector3 lightingDirection)
            {
                foreach (ModelMesh mesh in model.model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        if (hasLighting)
                        {
                            if (!isColorCustom)
                            {
                                effect.DirectionalLight0.Enabled = false;
                                effect.DirectionalLight2.Enabled = false;
                                effect.DirectionalLight1.Enabled = true;
                                effect.DirectionalLight1.DiffuseColor = Lighting.DiffuseColor;
                                effect.DirectionalLight1.SpecularColor = Lighting.SpecularColor;
                                effect.DirectionalLight1.Direction = lightingDirection;
                                effect.LightingEnabled = true;
                            }
                            else
                            {
                                effect.DirectionalLight0.Enabled = false;
                                effect.DirectionalLight0.DiffuseColor = Vector3.One;
                                effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(-1, 0, 0));
                                effect.DirectionalLight0.SpecularColor = Vector3.One;

                                effect.DirectionalLight1.Enabled = true;
                                effect.DirectionalLight1.DiffuseColor = color.ToVector3();
                                effect.DirectionalLight1.Direction = lightingDirection;
                                effect.DirectionalLight1.SpecularColor = color.ToVector3();
                                effect.LightingEnabled = true;
                            }
                        }
                        else
                            effect.EnableDefaultLighting();

                        effect.World = transform;
                        effect.Projection = cameraProjectionMatrix;
                        effect.View = cameraViewMatrix;

                        effect.Alpha = model.Alpha;
                        if (hasLighting)
                        {
                            if (isColorCustom)
                            {
                                // A custom colour's own alpha multiplies the model's alpha.
                                // Example: model alpha 0.5 and color.A 128 give about 0.25.
                                if (color.A != 255)
                                    effect.Alpha *= color.A / 255.0f;
                            }
                        }
                    }

                    mesh.Draw();
                }
            }
      
            /// <summary>
            /// Builds a pixel-space view and projection once, framing the whole viewport at a 45
            /// degree field of view. Identity means not built yet.
            /// </summary>
            public Matrix ViewProjMatrixForRoundLine
            {
                get
                {
                    if (viewProjMatrixForRoundLine == Matrix.Identity)
                    {
                        int width = device.GraphicsDevice.Viewport.Width;
                        int height = device.GraphicsDevice.Viewport.Height;

                        float FOV = 45.0f;
                        float halfAngle = FOV * 0.5f;

                        Vector3 pos = new Vector3(width * 0.5f, height * 0.5f, 0);
                        Vector3 lookAt = new Vector3(0, 1, 0);

                        // Distance at which a 45 degree view spans the whole width. Example: a
                        // width of 1280 gives 640 / tan(22.5°), about 1545.
                        float distanceFromScreen = pos.X / (float)Math.Tan(MathHelper.ToRadians(halfAngle));
                        Vector3 posView = pos + new Vector3(0, 0, distanceFromScreen);

                        Matrix matrixView = Matrix.CreateLookAt(posView, pos, lookAt);

                        if (cameraProjectionMatrix == Matrix.Identity)
                            throw new Exception("too early, cameraProj is not set");
                        // The near plane is exactly the viewport size at that distance, so one
                        // unit on the screen plane maps to one pixel.
                        Matrix matrixProj = Matrix.CreatePerspective(
                            device.GraphicsDevice.Viewport.Width, device.GraphicsDevice.Viewport.Height, distanceFromScreen, distanceFromScreen + 10);

                        viewProjMatrixForRoundLine = matrixView * matrixProj;
                    }

                    return viewProjMatrixForRoundLine;
                }
            }

            /// <summary>
            /// Calls must come in pairs: every restore must follow a change.
            /// </summary>
            public void restoreCullMode()
            {
                if (!hasCullModeChanged)
                    throw new Exception("restore but cull mode has not changed");

                device.GraphicsDevice.RenderState.CullMode = previousCullMode;
                hasCullModeChanged = false;
            }

            /// <summary>
            /// Saves the cull mode in place before changing it. A second change before a restore
            /// overwrites the saved mode, so only one change can be undone.
            /// </summary>
            public void changeCullMode(CullMode newCullMode)
            {
                previousCullMode = device.GraphicsDevice.RenderState.CullMode;
                device.GraphicsDevice.RenderState.CullMode = newCullMode;
                hasCullModeChanged = true;
            }
        } // end class drawperso


        /// <summary>
        /// Draws the starfield behind the globe as four pieces of one texture.
        /// updateBackgroundTexture picks the pieces from the globe's rotation, so the backdrop
        /// scrolls as the globe turns, and render draws them with an alpha that depends on the
        /// skin.
        /// </summary>
        public class Background
        {
            public Texture2D backgroundOriginal;
            /// <summary>
            /// Alpha for the current skin: 0.4 on the dark skin and 0.75 on the light one.
            /// </summary>
            private float backgroundAlpha;
            /// <summary>
            /// Longitude rotation as a share of a full turn, in [0, 1).
            /// </summary>
            private float backgroundRatioRotateY;
            private float backgroundRatioRotateZ;

            /// <summary>
            /// Lets the background be switched off. It starts on.
            /// </summary>
            private bool optionsBackGroundActif;

            private int WIDTH;
            private int HEIGHT;

            /// <summary>
            /// Screen rectangles for the four pieces, set by updateBackgroundTexture.
            /// </summary>
            private Rectangle destGB;
            private Rectangle destGH;
            private Rectangle destDB;
            private Rectangle destDH;

            /// <summary>
            /// Texture rectangles for the same four pieces.
            /// </summary>
            private Rectangle srcGB;
            private Rectangle srcGH;
            private Rectangle srcDB;
            private Rectangle srcDH;

            public Background()
            {

            }

            public void initialise(bool isSkinDark, int WIDTH, int HEIGHT)
            {
                this.WIDTH = WIDTH;
                this.HEIGHT = HEIGHT;
                backgroundAlpha = backgroundAlphaOf(isSkinDark);
                optionsBackGroundActif = true;
            }

            public void setAlpha(bool isSkinDark)
            {
                backgroundAlpha = backgroundAlphaOf(isSkinDark);
            }

            public void switchOnOff()
            {
                optionsBackGroundActif = !optionsBackGroundActif;
            }

            public void render(SpriteBatch batch, 
                float transitionSkinRatio, bool isPreviousSkinDark)
            {
                if (!optionsBackGroundActif)
                    return;

                float alpha = 1.0f;
                // During a skin crossfade the alpha moves from the old skin's value to the new
                // one. Example: night to day at 0.5 gives 0.4 + 0.5 * 0.35 = 0.575.
                if (transitionSkinRatio != 1.0f)
                    alpha = MathHelper.Lerp(backgroundAlphaOf(isPreviousSkinDark), backgroundAlpha, transitionSkinRatio);
                else
                    alpha = backgroundAlpha;
                Color backgroundColor = new Color(Color.White, alpha);
                // The same four pieces are drawn every frame until the next rotation change
                // recomputes them.
                batch.Draw(backgroundOriginal, destGB, srcGB, backgroundColor);
                batch.Draw(backgroundOriginal, destGH, srcGH, backgroundColor);
                batch.Draw(backgroundOriginal, destDB, srcDB, backgroundColor);
                batch.Draw(backgroundOriginal, destDH, srcDH, backgroundColor);
            }

            private static float backgroundAlphaOf(bool isSkinDark)
            {
                if (isSkinDark)
                    return 0.4f;
                else
                    return 0.75f;
            }

            /// <summary>
            /// The background is scrolled by cutting it into four pieces at the point given by the
            /// rotation, as a share of a full turn. Example: a longitude rotation of π/2 gives
            /// 0.25, so the cut falls a quarter of the way across.
            /// </summary>
            public void updateBackgroundTexture(float rotateYradians, float rotateZradians)
            {
                // The wrapped angle is moved into [0, 2π) so the ratio stays within [0, 1).
                backgroundRatioRotateY = Utils.WrapAngleRad(rotateYradians);
                if (backgroundRatioRotateY < 0)
                    backgroundRatioRotateY += (float)(2.0 * Math.PI);

                backgroundRatioRotateY /= (float)(2.0 * Math.PI);

                backgroundRatioRotateZ = Utils.WrapAngleRad(rotateZradians);
                if (backgroundRatioRotateZ < 0)
                    backgroundRatioRotateZ += (float)(2.0 * Math.PI);

                backgroundRatioRotateZ /= (float)(2.0 * Math.PI);

                //découpe originale
                Rectangle drawableGB;
                Rectangle drawableGH;

                //placement destination
                Rectangle destB;
                Rectangle destH;

                Rectangle texOriginalDimension = new Rectangle(0, 0, backgroundOriginal.Width, backgroundOriginal.Height);

                Rectangle rOriginal = new Rectangle(0, 0, WIDTH, HEIGHT);

                // Horizontal cut. The texture is split at ratio × texture width and the screen at
                // (1 - ratio) × screen width. Example: ratio 0.25, a 2048-wide texture and a
                // 1280-wide screen give a source cut at 512 and a first screen piece 960 wide.
                int tailleAvantDecoupeGB = (int)(texOriginalDimension.Width * backgroundRatioRotateY);
                int tailleAvantDecoupeDB = WIDTH - (int)(rOriginal.Width * backgroundRatioRotateY);

                // The same vertical split, from the latitude ratio.
                int tailleAvantDecoupeT = (int)(texOriginalDimension.Height * backgroundRatioRotateZ);
                int tailleAvantDecoupeD = HEIGHT - (int)(rOriginal.Height * backgroundRatioRotateZ);

                // The part of the texture right of the cut fills the left part of the screen.
                drawableGB = new Rectangle(
                    texOriginalDimension.X + tailleAvantDecoupeGB, 
                    texOriginalDimension.Y,
                    texOriginalDimension.Width - tailleAvantDecoupeGB,
                    texOriginalDimension.Height);
                destB = new Rectangle(0, 0, tailleAvantDecoupeDB, HEIGHT);

                Rectangle tempr;
                Rectangle dest;

                // The top of that slice goes to the bottom of the screen, below ratioZ × height.
                tempr = drawableGB;
                tempr.Height = tempr.Height - tailleAvantDecoupeT;
                dest = destB;
                dest.Y = HEIGHT - tailleAvantDecoupeD;
                dest.Height = tailleAvantDecoupeD;
                destGB = dest;
                srcGB = tempr;

                // The bottom of the slice goes to the top of the screen, so the image wraps
                // vertically.
                tempr = drawableGB;
                tempr.Y = tempr.Y + (drawableGB.Height - tailleAvantDecoupeT);
                tempr.Height = tailleAvantDecoupeT;
                dest = destB;
                dest.Height = dest.Height - tailleAvantDecoupeD;
                destGH = dest;
                srcGH = tempr;

                // The part of the texture left of the cut fills the remaining right part of the
                // screen.
                drawableGH = new Rectangle(
                    texOriginalDimension.X, 
                    texOriginalDimension.Y,
                    tailleAvantDecoupeGB, 
                    texOriginalDimension.Height);
                destH = new Rectangle(tailleAvantDecoupeDB, texOriginalDimension.Y, WIDTH - tailleAvantDecoupeDB, HEIGHT);

                // The same vertical wrap as above, for the right-hand piece.
                tempr = drawableGH;
                tempr.Height = tempr.Height - tailleAvantDecoupeT;
                dest = destH;
                dest.Y = HEIGHT - tailleAvantDecoupeD;
                dest.Height = tailleAvantDecoupeD;
                destDB = dest;
                srcDB = tempr;

                tempr = drawableGH;
                tempr.Y = tempr.Y + (drawableGH.Height - tailleAvantDecoupeT);
                tempr.Height = tailleAvantDecoupeT;
                dest = destH;
                dest.Height = dest.Height - tailleAvantDecoupeD;
                destDH = dest;
                srcDH = tempr;
            }


        } // end class background

        /// <summary>
        /// Plays the opening sequence and hands its title over to the intro. Update moves through
        /// the stages by real time and by whether loading is done, render draws the pieces with
        /// their current alphas, and the game reads HasAlmostEnded and HasCompletelyEnded to decide
        /// what else to draw.
        /// </summary>
        public class SplashScreen
        {
            /// <summary>
            /// FirstPart shows the opening text, SecondPart shows the title, Done fades the black
            /// background and moves the title, and Finished means the title has faded out as well.
            /// </summary>
            private enum State
            {
                FirstPart,
                SecondPart,
                Done,
                Finished
            }

            private State state;
            /// <summary>
            /// Text line under the splash. Draw sets both its string and its drawer.
            /// </summary>
            public Utils.StringWithDrawer Message;
      
            private float alphaFirstPart;
            private float alphaSecondPart;
            /// <summary>
            /// Starts opaque, so HasAlmostEnded is false until the background starts fading.
            /// </summary>
            private float alphaBackground = 1.0f;
            private float alphaPresents;
            public float AlphaSecondPart { get { return alphaSecondPart; } }
            public bool started;

            /// <summary>
            /// Seconds of real time before the first part starts fading out.
            /// </summary>
            private static int StareAtMyNameSeconds = 10;
            /// <summary>
            /// Seconds before the second line of the first part starts fading in.
            /// </summary>
            private static float WaitBeforePresentsSeconds = 2.5f;
            /// <summary>
            /// The title part ends no earlier than 14 seconds of real time.
            /// </summary>
            private static int StareAtGameNameSeconds = StareAtMyNameSeconds + 4;
            
            /// <summary>
            /// Every splash fade takes 10 frames, except the title's final fade-out.
            /// </summary>
            private static int transitionBetweenPartsNbFrames = 10;

            private float ratioMoveLogoForIntro;
            /// <summary>
            /// The title slides into its intro place over 120 frames.
            /// </summary>
            private static int ratioMoveLogoForIntroNbFrames = 120;
            /// <summary>
            /// Height, as a share of the screen, used to place the title's intro position.
            /// </summary>
            private static float ratioYForIntro = 0.82f;
            /// <summary>
            /// The title shrinks to 75% of its splash size.
            /// </summary>
            private static float ratioSizeForIntro = 0.75f;

            private Texture2D texBlack;
            private Texture2D texMyName;
            private Texture2D texPresents;
            private Texture2D texGameName;

            private Rectangle rectBackground;
            private Rectangle rectMyName;
            private Rectangle rectGameName;
            private Rectangle rectPresents;

            private Rectangle posGameNameStart;
            private Rectangle posGameNameEnd = Rectangle.Empty;
    
            private GeoGame.CallBacks callBacks;

            public bool HasEnded { get { return state == State.Done || state == State.Finished; } }
            public bool HasAlmostEnded { get { return alphaBackground < 1.0f; } }
            public bool HasCompletelyEnded { get { return state == State.Finished; } }
            public bool isSecondSplashScreenReady { get { return state == State.SecondPart && alphaSecondPart == 1.0f; } }

            public SplashScreen(CallBacks callBacks)
            {
                this.callBacks = callBacks;
                Message = new Utils.StringWithDrawer();
            }

            public bool FinishedSecondPart(GameTime gameTime)
            {
                return gameTime.TotalRealTime.TotalSeconds > StareAtGameNameSeconds;
            }
            public bool FinishedFirstPart(GameTime gameTime)
            {
                return gameTime.TotalRealTime.TotalSeconds > StareAtMyNameSeconds;
            }

            public void Initialize(int WIDTH, int HEIGHT, Texture2D blackTexture, Texture2D mynameTex, Texture2D presentsTex, Texture2D gameNameTex)
            {
                texGameName = gameNameTex;
                texMyName = mynameTex;
                texBlack = blackTexture;
                texPresents = presentsTex;

                rectBackground = new Rectangle(0, 0, WIDTH, HEIGHT);
        
                // The first picture is two thirds of the screen height, and its width follows its
                // aspect ratio.
                int myNameHeight = HEIGHT * 2 / 3;
                int myNameWidth = Utils.Textures.WidthFromHeightAndRatio(texMyName, myNameHeight);
        
                rectMyName = new Rectangle(
                    WIDTH / 2 - myNameWidth / 2,
                    HEIGHT / 2 - myNameHeight / 2,
                    myNameWidth, myNameHeight);

                // 20% of the width, centred, just below the first picture.
                rectPresents.Width = (int)(WIDTH * 0.2f);
                rectPresents.Height = Utils.Textures.HeightFromWidthAndRatio(texPresents, rectPresents.Width);
                rectPresents.X = WIDTH / 2 - rectPresents.Width / 2;
                rectPresents.Y = rectMyName.Y + rectMyName.Height;

                rectGameName = new Rectangle();
                // The title is three quarters of the width, centred. That position is where its
                // slide starts.
                rectGameName.Width = WIDTH * 3 / 4;
                rectGameName.Height = Utils.Textures.HeightFromWidthAndRatio(texGameName, rectGameName.Width);
                rectGameName.X = WIDTH / 2 - rectGameName.Width / 2;
                rectGameName.Y = HEIGHT / 2 - rectGameName.Height / 2;
                posGameNameStart = rectGameName;
                // The end rectangle is 75% of the start size and centred horizontally.
                posGameNameEnd.Height = (int)(ratioSizeForIntro * rectGameName.Height);
                posGameNameEnd.Width = (int)(ratioSizeForIntro * rectGameName.Width);
                posGameNameEnd.X = WIDTH / 2 - posGameNameEnd.Width / 2;
                posGameNameEnd.Y = (int)(HEIGHT * ratioYForIntro) - rectGameName.Height / 2;
            }

            public void render(GameTime gameTime, SpriteBatch batch, SpriteFont font, Vector2 loadingPos, bool isLoadingFinished)
            {
                if (!started)
                    started = true;

                Color colorMyName = new Color(Color.White, alphaFirstPart);
                Color colorGameName = new Color(Color.White, alphaSecondPart);
                Color colorBackground = new Color(Color.White, alphaBackground);
                Color colorPresents = new Color(Color.White, alphaPresents);

                // StartUp loading in progress pulsing effect
                Color loadingColorPulsing = isLoadingFinished
                    ? new Color(Color.White, alphaSecondPart * 0.75f)
                    : Utils.ColorWhitePulsing(gameTime, 0.6f, 0.8f);
                // After loading, the message size swings by ±4% on a sine of game time.
                float messageScale = !isLoadingFinished
                    ? 1.0f
                    : 1.0f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 5.0) * 0.04f;

                // From Done on, only the title is drawn, so the scene behind shows through.
                if (state == State.FirstPart || state == State.SecondPart)
                {
                    batch.Draw(texBlack, rectBackground, colorBackground);
                    batch.Draw(texMyName, rectMyName, colorMyName);
                    batch.Draw(texPresents, rectPresents, colorPresents);
                    batch.Draw(texGameName, rectGameName, colorGameName);
                }
                else
                {
                    batch.Draw(texGameName, rectGameName, colorGameName);
                }

                if (Message.drawer == null)
                    throw new Exception("Message.drawer == null");
                Message.drawer.Draw(Message.s,
                    new Vector2(
                    loadingPos.X - Message.drawer.MeasureString(Message.s).X / 2,
                    loadingPos.Y), loadingColorPulsing, 0.0f, Vector2.Zero, messageScale, SpriteEffects.None, 0.0f);
            }
      
            /// <summary>
            /// Splash stages: the author name fades in, with "presents" after 2.5 s. At 10 s both
            /// fade out, then the game name shows until loading is done and 14 s have passed. The
            /// black background then fades and the title slides into its intro place.
            /// </summary>
            public void Update(bool StartupLoadFinished, GameTime gameTime)
            {
                switch (state)
                {
                    case State.FirstPart:

                        // Fades the first picture in. After 2.5 s the second line fades in too.
                        if (gameTime.TotalRealTime.TotalSeconds < StareAtMyNameSeconds) // wait for it..
                        {
                            alphaFirstPart = Utils.incrementRatio(alphaFirstPart, transitionBetweenPartsNbFrames);
                            if (gameTime.TotalRealTime.TotalSeconds > WaitBeforePresentsSeconds) 
                            {
                                alphaPresents = Utils.incrementRatio(alphaPresents, transitionBetweenPartsNbFrames);
                            }                
                        }

                        else
                        {
                            alphaFirstPart = Utils.decrementRatio(alphaFirstPart, transitionBetweenPartsNbFrames);
                            alphaPresents = Utils.decrementRatio(alphaPresents, transitionBetweenPartsNbFrames);
                            // The title part begins only once both first-part pictures have faded
                            // out completely.
                            if (alphaFirstPart == 0 && alphaPresents == 0)
                                state = State.SecondPart;
                        }
                        break;
                    case State.SecondPart:
                        // The title stays on, and fades in if needed, until loading is done and 14
                        // s have passed.
                        if (! StartupLoadFinished || ! FinishedSecondPart(gameTime))
                            alphaSecondPart = Utils.incrementRatio(alphaSecondPart, transitionBetweenPartsNbFrames);

                        else
                        {
                            alphaBackground = Utils.decrementRatio(alphaBackground, transitionBetweenPartsNbFrames);
                            if (alphaBackground == 0)
                                state = State.Done;
                        }
                        break;
                    case State.Done:
                        // The background keeps fading here, which covers the case where
                        // ForceEndSecondPart jumped straight to Done.
                        alphaBackground = Utils.decrementRatio(alphaBackground, transitionBetweenPartsNbFrames);
                        if (ratioMoveLogoForIntro < 1.0f)
                        {
                            ratioMoveLogoForIntro = Utils.incrementRatio(ratioMoveLogoForIntro, ratioMoveLogoForIntroNbFrames);
                            // Eases the title's rectangle from its splash position to its intro
                            // position.
                            rectGameName = Utils.SmoothStep(posGameNameStart, posGameNameEnd, ratioMoveLogoForIntro);
                        }
                        // The title stays on the intro screen while the menu is closed. Otherwise
                        // it fades out and the splash ends for good.
                        if (callBacks.IntroShouldDrawGameName)
                        {
                            if (alphaSecondPart != 1.0f)
                                alphaSecondPart = Utils.incrementRatio(alphaSecondPart, transitionBetweenPartsNbFrames);

                        }
                        else
                        {
                            // The final fade-out of the title takes 20 frames.
                            alphaSecondPart = Utils.decrementRatio(alphaSecondPart, 20);
                            if (alphaSecondPart == 0)
                                state = State.Finished;
                        }
                        break;
                }
            }

            /// <summary>
            /// Jumps straight to Done. The background and the title then fade through the Done
            /// case.
            /// </summary>
            public void ForceEndSecondPart()
            {
                state = State.Done;
            }
      
        } // end class SplashScreen

        /// <summary>
        /// The sun direction for the lit planet models. Direction stays zero until the intro first
        /// sets it.
        /// </summary>
        public class Lighting
        {
            /// <summary>
            /// Direction the intro's light ends up at.
            /// </summary>
            public static Vector3 DirectionFinal = Vector3.Normalize(new Vector3(-2, -1, -1));
            public static Vector3 DiffuseColor = Vector3.One * 1.0f;
            public static Vector3 SpecularColor = Vector3.One * 0.25f;

            public Vector3 Direction = Vector3.Zero;

            public Lighting()
            {

            }

            /// <summary>
            /// Called each frame by the intro as it eases the light.
            /// </summary>
            public void Update(Vector3 newDir)
            {
                Direction = newDir;
            }
        } // end class lighting

        /// <summary>
        /// Moves the camera along X between the list's limit and camPosMin, and derives two zoom
        /// ratios from it. Both ratios are 0 when fully out and 1 when fully in. Each zoom change
        /// also sets the stick sensitivity.
        /// </summary>
        public class Zoom
        {
            private GeoGame.DrawPerso draw;
            private GeoGame.Background background;
            private GeoGame.State state;

            /// <summary>
            /// Zoom ratio against the unlimited range 7 to 14. The flag scales and the sensitivity
            /// use it.
            /// </summary>
            public float zoomRatioGlobal;

            public float variableSensitivitySpeed = highSensSpeed;
            private static float highSensSpeed = 0.04f;
            private static float lowSensSpeed = 0.002f;
            private static float speedRange = highSensSpeed - lowSensSpeed;
            /// <summary>
            /// Zoom ratio against the list's own range, camPosMax to camPosMin.
            /// </summary>
            public float zoomRatio = 1.0f;
            /// <summary>
            /// Camera distance per frame at full trigger. A digital press moves half of it.
            /// </summary>
            private static float zoomDigitalOffset = 0.3f;

            public Zoom(GeoGame.DrawPerso draw, GeoGame.Background background, GeoGame.State state)
            {
                this.state = state;
                this.draw = draw;
                this.background = background;
            }

            // input analog
            public void handleZoomWithDirectRatio(float trigger)
            {
                // Trigger 0 puts the camera at camPosMax and 1 at camPosMin. Example: camPosMax 14
                // and a trigger of 0.5 give 10.5.
                draw.camera3D_Position.X = MathHelper.Lerp(draw.camPosMax, DrawPerso.camPosMin, trigger);
                // The full trigger range maps onto the camera range and turns the rotation speed
                // down at the same rate.
                variableSensitivitySpeed = highSensSpeed - speedRange * trigger;
                updateVariablesOnZoom();
            }

            public void zoomIn(float offset)// called by input
            {
                // Stops at camPosMin instead of passing it.
                if (draw.camera3D_Position.X - offset < DrawPerso.camPosMin)
                    draw.camera3D_Position.X = DrawPerso.camPosMin;
                else
                    draw.camera3D_Position.X -= offset;
                updateVariablesOnZoom();
            }
            public void zoomOut(float offset)// called by input
            {
                // Stops at the list's camPosMax instead of passing it.
                if (draw.camera3D_Position.X + offset > draw.camPosMax)
                    draw.camera3D_Position.X = draw.camPosMax;
                else
                    draw.camera3D_Position.X += offset;
                updateVariablesOnZoom();
            }
            public void updateVariablesOnZoom()
            {
                updateZoomRatio();
                draw.updateMatrixView();
                updateVariableSensitivitySpeed();
            }

            public void handleZoomAnalog(float triggerRight, float triggerLeft)
            {
                // Right trigger zooms in and left zooms out. Pressing both together cancels out.
                zoomIn(triggerRight * zoomDigitalOffset);
                zoomOut(triggerLeft * zoomDigitalOffset);
                updateVariableSensitivitySpeed();
            }
      
            public void updateZoomRatio()
            {
                this.zoomRatio = computeZoomRatioForPosX(draw.camera3D_Position.X);
                // zoomRatioGlobal is measured against the unrestricted camera range, while
                // zoomRatio uses the list's current range. The two differ when a clamp lowers
                // camPosMax.
                this.zoomRatioGlobal = (DrawPerso.camPosMaxNoLimit - draw.camera3D_Position.X) 
                    / (DrawPerso.camPosMaxNoLimit - DrawPerso.camPosMin);
            }
      
            public float computeZoomRatioForPosX(float posX)
            {
                // Example: camPosMax 14, a range of 7 and a position of 10.5 give 0.5.
                return (draw.camPosMax - posX) / draw.camPosRange;
            }
            public static float computePosXForZoomRatio(float zoomR, float camPosMax, float camPosRange)
            {
                // The inverse of computeZoomRatioForPosX for a given range.
                return camPosMax - (zoomR * camPosRange);
            }

            // input digital
            public void handleZoomDigital(Input.Action actionCode)
            {
                // Digital zoom works only while choosing.
                if (state.current != State.StateType.CHOOSING)
                    return;
                if (actionCode == Input.Action.ZOOM_IN)
                    zoomIn(zoomDigitalOffset * 0.5f);
                else if (actionCode == Input.Action.ZOOM_OUT)
                    zoomOut(zoomDigitalOffset * 0.5f);
                updateVariableSensitivitySpeed();
            }

            public void updateVariableSensitivitySpeed()
            {
                // Rotation speed goes from 0.04 when fully zoomed out to 0.002 when fully zoomed
                // in, so stick control feels the same at any zoom.
                variableSensitivitySpeed = MathHelper.Lerp(highSensSpeed, lowSensSpeed, (DrawPerso.camPosMaxNoLimit - draw.camera3D_Position.X) / (DrawPerso.camPosMaxNoLimit - DrawPerso.camPosMin));
            }
        } // end class zoom

        /// <summary>
        /// Holds the globe's two rotation angles, rotateY for longitude and rotateZ for latitude.
        /// It applies changes from the sticks, the D-pad, the view and the intro, and each accepted
        /// change rebuilds the game's dependent matrices.
        /// </summary>
        public class Rotation
        {
            /// <summary>
            /// Latitude never goes past ±72 degrees.
            /// </summary>
            public static float MaxRotationZDegres = 72;
            public float rotateYradians = 0;
            public float rotateZradians = 0;
            /// <summary>
            /// Base step in radians for a digital rotation.
            /// </summary>
            public static float rotationDigitalOffset = 0.01f;
            private GeoGame game;

            public Rotation(GeoGame game)
            {
                this.game = game;
            }
            public void updateRelevantVars()
            {
                game.updateVariablesOnRotationOrZoom();
            }

            /// <summary>
            /// The new angle is wrapped into [-π, π] and kept only if the list's clamp allows it. A
            /// refused step is dropped, not shortened.
            /// </summary>
            public void rotateRightLeft(float value)
            {
                if (value != 0)
                {
                    float rotateYCandidate = rotateYradians - value;
                    // Example: 3.1 minus -0.1 gives 3.2, which is past π, so it becomes 3.2 - 2π,
                    // about -3.08.
                    if (rotateYCandidate < -Math.PI) // wrap angle
                        rotateYCandidate += (float)(2.0 * Math.PI);
                    else if (rotateYCandidate > Math.PI) // wrap angle
                        rotateYCandidate -= (float)(2.0 * Math.PI);
                    if (game.locData.isInsideClamp(rotateZradians, rotateYCandidate))
                    {
                        rotateYradians = rotateYCandidate;
                        game.updateVariablesOnRotationOrZoom();
                    }
                }
            }

            /// <summary>
            /// Latitude is capped at ±72 degrees before the clamp check.
            /// </summary>
            public void rotateUpDown(float value)
            {
                if (value != 0)
                {
                    float rotateZCandidate = rotateZradians - value;
                    if (MathHelper.ToDegrees(rotateZCandidate) >= MaxRotationZDegres)
                        rotateZCandidate = MathHelper.ToRadians(MaxRotationZDegres);
                    else if (MathHelper.ToDegrees(rotateZCandidate) <= -MaxRotationZDegres)
                        rotateZCandidate = -MathHelper.ToRadians(MaxRotationZDegres);
                    if (game.locData.isInsideClamp(rotateZCandidate, rotateYradians))
                    {
                        rotateZradians = rotateZCandidate;
                        game.updateVariablesOnRotationOrZoom();
                    }
                }
            }

            // input analog
            public void handleRotationAnalog(Vector2 stickLeft, Vector2 stickRight)
            {
                // Only the left stick turns the globe.
                rotateWithVectorAndSpeed(stickLeft, game.zoom.variableSensitivitySpeed);
            }

            public void rotateWithVectorAndSpeed(Vector2 values, float speed)
            {
                // Example: full left stick X, a speed of 0.04 and a ratio of 1 move 0.04 radians
                // in one call.
                rotateRightLeft(values.X * speed * game.userData.settings.speedRatio());
                rotateUpDown(values.Y * speed * game.userData.settings.speedRatio());
            }

            // input digital
            public void handleRotationDigital(Input.Action actionCode)
            {
                // Digital presses move 40 times the analog step for the same zoom and sensitivity.
                float speed = 40 * game.zoom.variableSensitivitySpeed * game.userData.settings.speedRatio();
                switch (actionCode)
                {
                    case Input.Action.ROTATE_DIGITAL_UP:
                        rotateUpDown(rotationDigitalOffset * speed);
                        break;
                    case Input.Action.ROTATE_DIGITAL_DOWN:
                        rotateUpDown(-rotationDigitalOffset * speed);
                        break;
                    case Input.Action.ROTATE_DIGITAL_LEFT:
                        rotateRightLeft(-rotationDigitalOffset * speed);
                        break;
                    case Input.Action.ROTATE_DIGITAL_RIGHT:
                        rotateRightLeft(rotationDigitalOffset * speed);
                        break;
                }
                // Rebuilds the matrices once more after the press, even if the clamp refused it.
                game.updateVariablesOnRotationOrZoom();
            }

            public void rotateDigitalUp()
            {
                // A fixed 0.01 radian step, not scaled by zoom or sensitivity.
                rotateUpDown(rotationDigitalOffset);
            }
            public void rotateDigitalDown()
            {
                rotateUpDown(-rotationDigitalOffset);
            }
            public void rotateDigitalLeft()
            {
                rotateRightLeft(-rotationDigitalOffset);
            }
            public void rotateDigitalRight()
            {
                rotateRightLeft(rotationDigitalOffset);
            }

            /// <summary>
            /// Sets the angles directly, with no clamp check and no matrix rebuild. The caller must
            /// rebuild the matrices afterwards, as InitializePost does.
            /// </summary>
            public void setRotationWithoutTransition(LocationData.LocationAnglesDeg locAnglesDeg)
            {
                rotateZradians = MathHelper.ToRadians(locAnglesDeg.angleLat);
                rotateYradians = MathHelper.ToRadians(locAnglesDeg.angleLong);
            }
      
        } // end class rotation

        /// <summary>
        /// Places and draws the two flags, the user's pin and the answer's country flag. Each flag
        /// has a start matrix set when its state begins, a per-frame matrix that lowers it along a
        /// drop vector, and an animated cloth drawn with its texture. Country textures load on a
        /// worker thread into per-flag content managers.
        /// </summary>
        private class Flags
        {
            /// <summary>
            /// Height-to-width ratio of a flag texture. It flattens the flag model's second axis.
            /// </summary>
            private const float textureFlagRatioHW = 0.66625f;
            private const float flagScaleMin = 0.5f;
            private const float flagScaleMax = 1.5f;
            /// <summary>
            /// Turns a flag 90 degrees when it hangs on the other side of its pole.
            /// </summary>
            private static Matrix matrixFlagRotationForRight = Matrix.CreateRotationZ(MathHelper.PiOver2);

            /// <summary>
            /// Moves the cloth along the flag's Y to the other side of the pole.
            /// </summary>
            private static Matrix matrixFlagOtherSide = Matrix.CreateTranslation(0, 1.5f, 0);
            /// <summary>
            /// Direction the flags fall from, 35 units long before it is scaled for the zoom.
            /// </summary>
            private static Vector3 vectorDropFlagLeft = Vector3.Normalize(new Vector3(0.1f, 1, 0.8f)) * 35;
            private static Matrix flagScaleOn2ndDimMatrix = Matrix.CreateScale(1, textureFlagRatioHW, 1);

            private GeoGame game;
            /// <summary>
            /// Number of flag slots, one per flag in the location data.
            /// </summary>
            private int nbDifferentFlags;
            private Matrix matrixFlagCountry;
            private Matrix matrixFlagCountryStart;

            private Matrix flagLeftMatrixBase;
            private Matrix flagRightMatrixBase;
            private Matrix matrixFlagUserStart;
            private Matrix matrixFlagUser;
            private Model model;
            private float Alpha;
            public AnimationFlag animationFlagUser;
            public AnimationFlag animationFlagCountry;

            private Texture2D userFlagTexture;
            /// <summary>
            /// Slot of the loaded country texture, or -1 before the first load.
            /// </summary>
            private int textureCurrentIndex;
            /// <summary>
            /// One texture and its ContentManager for each flag slot, created on first use.
            /// </summary>
            private TextureWithLoader[] countryTextureList;

            private Vector3 vectorDropFlagCountry;
            private Vector3 vectorDropFlagUser;

            private float flagScale;
      
            public Flags(GeoGame game, int nbDifferentFlags)
            {
                this.game = game;
                resetMatrixBase();
                this.nbDifferentFlags = nbDifferentFlags;
                countryTextureList = new TextureWithLoader[nbDifferentFlags];
                textureCurrentIndex = -1;
            }
            /// <summary>
            /// Any failure, including the -1 index before the first load, falls back to the blank
            /// texture.
            /// </summary>
            public Texture2D getCurrentTextureCountry()
            {
                try
                {
                    return countryTextureList[textureCurrentIndex].tex;
                }
                catch (Exception)
                {
                    return game.UI.texBlank;
                }
            }

            public void loadModel(Model m)
            {
                this.model = m;
                Alpha = 1.0f;
            }
      
            public void stickUserFlag(Matrix stickToWorld)
            {
                // Right-multiplying by the inverse world matrix turns the start matrix from view
                // space into globe space.
                matrixFlagUserStart *= stickToWorld;
            }
      
            /// <summary>
            /// Each flag index keeps its own content manager. The previous flag's manager is
            /// unloaded before switching, so only the current texture stays loaded. Asking again
            /// for the flag already loaded does nothing.
            /// </summary>
            public void loadCountryFlagTexture(string path, int flagIndex)
            {
                if (textureCurrentIndex == flagIndex)
                    return;
                if (textureCurrentIndex != -1)
                    disposeCountryFlagTexture();

                textureCurrentIndex = flagIndex;
        
                if (countryTextureList[textureCurrentIndex] == null)
                    countryTextureList[textureCurrentIndex] = new TextureWithLoader(game, path);
                else
                    countryTextureList[textureCurrentIndex].reload(path);
                // A texture already disposed right after loading stops the game at this point.
                if (countryTextureList[textureCurrentIndex].tex.IsDisposed)
                    throw new Exception("loadCountryFlagTexture() : isDisposed after Load");
            }
            private void disposeCountryFlagTexture()
            {
                try
                {
                    // Errors while unloading are ignored, and the new flag loads anyway.
                    countryTextureList[textureCurrentIndex].loader.Unload();
                }
                catch (Exception)
                {
                }
            }

            public void loadUserFlagTexture(Texture2D t)
            {
                userFlagTexture = t;
            }

            public void loadAnimations()
            {
                animationFlagUser = new AnimationFlag(game);
                animationFlagCountry = new AnimationFlag(game);
            }
      
            public void resetMatrixBase() // when skin change
            {
                // Stands the flag up on the globe's surface. It is rotated upright and moved out
                // to the globe's radius on +X.
                Matrix matrixPredefRotation = // rotate on contact of planet and flag
                    Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateRotationY(MathHelper.Pi);
                Matrix matrixPredefLeftRight = Matrix.CreateTranslation(new Vector3(Planets.rayonModelWorld, 0, 0));
                flagLeftMatrixBase = Matrix.Identity * matrixPredefRotation * matrixPredefLeftRight;
                // The left and right bases are the same. The side comes from the render flags and
                // the drop vectors.
                flagRightMatrixBase = flagLeftMatrixBase;
            }
      
            public void initialiseMatrixUserFlag(DirectionDeplacement directionMoveToCorrect, float zoomRatioGlobal)
            {
                Matrix matrixSceneStart = flagRightMatrixBase;
                // The user flag uses the left base when the fly-over goes west.
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                    matrixSceneStart = flagLeftMatrixBase;
                matrixFlagUserStart = matrixSceneStart * flagScaleOn2ndDimMatrix;

                // The user flag drops from higher when the camera is far away. Example: fully
                // zoomed out gives 0.15 of the drop vector, fully zoomed in gives 0.05.
                float offsetInit = MathHelper.Lerp(0.05f, 0.15f, 1.0f - zoomRatioGlobal);
          
                Vector3 vectorDropFlagUser = vectorDropFlagLeft * offsetInit;
                // Heading west flips the drop's Z, so the flag falls from the other side.
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                    this.vectorDropFlagUser = new Vector3(
                        vectorDropFlagUser.X, vectorDropFlagUser.Y, vectorDropFlagUser.Z * -1);
                else
                    this.vectorDropFlagUser = vectorDropFlagUser;

                matrixFlagUser = matrixFlagUserStart;
            }
            private float computeFlagScaleWithZoomRatio(float zoomR)
            {
                // Example: fully zoomed out gives 1.7, fully in gives 0.52, and halfway gives
                // about 1.11.
                return MathHelper.Lerp(1.7f, 0.52f, zoomR);
            }
            public void initialiseMatrixCountryFlag(DirectionDeplacement directionMoveToCorrect,
                float zoomRatioGlobal, float camPosMax, float camPosRange)
            {
                // The country flag is sized for the zoom the fly-over will end at, not for the
                // current zoom.
                flagScale = computeFlagScaleWithZoomRatio(game.zoom.computeZoomRatioForPosX(game.state.moveFromChosenToCorrectLoc_finalPosX));
          
                Matrix matrixFlagCountryLoc = (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East) 
                    ? flagLeftMatrixBase : flagRightMatrixBase;
                // The country flag sits 0.2 further out along X than the user flag.
                matrixFlagCountryLoc *= Matrix.CreateTranslation(0.2f, 0, 0);
                matrixFlagCountryStart = matrixFlagCountryLoc * flagScaleOn2ndDimMatrix;

                float finalZoomRatio = (camPosMax - game.state.moveFromChosenToCorrectLoc_finalPosX) / camPosRange;
                // The country flag falls from further away when the fly-over ends zoomed out: 1.2
                // of the drop vector fully out and 0.35 fully in.
                float offsetInit = MathHelper.Lerp(0.35f, 1.2f, 1.0f - finalZoomRatio);

                Vector3 vectorDropFlagCountry = vectorDropFlagLeft * offsetInit;
                // The country flag's drop side is the opposite of the user flag's for the same
                // direction.
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                    this.vectorDropFlagCountry = vectorDropFlagCountry;
                else
                    this.vectorDropFlagCountry = new Vector3(
                        vectorDropFlagCountry.X, vectorDropFlagCountry.Y, vectorDropFlagCountry.Z * -1);
            }
            public void updateMatrixFlagCountry(GeoGame.State.StateType getCurrentState, float moveToCorrectRatio, float zoomRatioGlobal)
            {
                if (getCurrentState != GeoGame.State.StateType.SOLUTION_MOVE_TO_CORRECT)
                    return;
                // The flag starts offset by the drop vector and lands as the ratio reaches 1.
                matrixFlagCountry = 
                    Matrix.CreateScale(computeFlagScaleWithZoomRatio(zoomRatioGlobal)) * 
                    matrixFlagCountryStart *
                    Matrix.CreateTranslation(vectorDropFlagCountry * (1.0f - moveToCorrectRatio));
            }
            public void updateMatrixFlagUser(float zoomRatioGlobal, float dropRedPinRatio)
            {
                // As dropRedPinRatio reaches 1 the translation goes to zero and the flag rests on
                // its spot.
                matrixFlagUser =
                    Matrix.CreateScale(computeFlagScaleWithZoomRatio(zoomRatioGlobal)) *
                    matrixFlagUserStart * 
                    Matrix.CreateTranslation(vectorDropFlagUser * (1.0f - dropRedPinRatio));
            }
      
            public enum FlagUserOrCountry
            {
                User,
                Country
            }

            public void render(FlagUserOrCountry whichFlag, bool shouldApplyMatrix, Matrix matrixWorld,
                DirectionDeplacement directionMoveToCorrect,
                Matrix cameraViewMatrix, Matrix cameraProjectionMatrix, Texture2D userFlagOverride)
            {
                Texture2D countryTex = null;
        
                if (whichFlag == FlagUserOrCountry.Country)
                {
                    countryTex = getCurrentTextureCountry();
                    if (countryTex.IsDisposed)
                        throw new Exception("flag texture is Disposed :(");
                }
                Matrix matrixFlag =
                    (whichFlag == FlagUserOrCountry.User) ? matrixFlagUser 
                    : matrixFlagCountry;
          
                // Flags stuck to the globe get the world matrix here. The user flag during the
                // drop does not.
                if (shouldApplyMatrix)
                    matrixFlag *= matrixWorld;

                Matrix matrixOtherSide = Matrix.Identity;
                Texture2D texture = null;
          
                // The cloth goes on the far side of the pole for a country flag heading east, or a
                // user flag heading west.
                if (whichFlag == FlagUserOrCountry.Country)
                {
                    if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East)
                        matrixOtherSide = matrixFlagOtherSide * matrixFlag;
                    else
                        matrixOtherSide = matrixFlag;
                }
                else
                {
                    if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                        matrixOtherSide = matrixFlagOtherSide * matrixFlag;
                    else
                        matrixOtherSide = matrixFlag;
                }

                if (whichFlag == FlagUserOrCountry.Country)
                    texture = getCurrentTextureCountry();
                else
                    texture = (userFlagOverride != null) ? userFlagOverride : userFlagTexture;


                if (whichFlag == FlagUserOrCountry.User)
                    animationFlagUser.render(matrixOtherSide, texture, cameraViewMatrix, cameraProjectionMatrix);
                if (whichFlag == FlagUserOrCountry.Country)
                    animationFlagCountry.render(matrixOtherSide, texture, cameraViewMatrix, cameraProjectionMatrix);

                // On the night skin the flag pole is lit dark grey.
                Vector3 lighting = Lighting.DiffuseColor;
                if (game.planets.isCurrentSkinDark())
                    lighting = Color.DarkGray.ToVector3();

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.LightingEnabled = true;
                        effect.DirectionalLight0.Enabled = false;
                        effect.DirectionalLight2.Enabled = false;
                        effect.DirectionalLight1.Enabled = true;
                        effect.DirectionalLight1.DiffuseColor = lighting;
                        effect.DirectionalLight1.SpecularColor = Lighting.SpecularColor;
                        // Light comes from +X, the camera's side.
                        effect.DirectionalLight1.Direction = new Vector3(1, 0, 0);

                        // The flag model is turned 90 degrees when it hangs on the right, so it
                        // faces away from the direction of travel.
                        if ((directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West
                            && whichFlag == FlagUserOrCountry.Country) ||
                            (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East
                            && whichFlag == FlagUserOrCountry.User))
                            effect.World = matrixFlagRotationForRight * matrixFlag;
                        else
                            effect.World = matrixFlag;

                        effect.View = cameraViewMatrix;
                        effect.Projection = cameraProjectionMatrix;
                        effect.Alpha = Alpha;
                    }

                    // Draw the current mesh, using the effects set above.
                    mesh.Draw();
                }
            }
            /// <summary>
            /// Gives each flag its own ContentManager, so unloading one flag frees only its
            /// texture.
            /// </summary>
            class TextureWithLoader
            {
                public Texture2D tex;
                public ContentManager loader;

                public TextureWithLoader(GeoGame game, string path)
                {
                    loader = new ContentManager(game.Services, GeoGame.loadingContentRootDirName);
                    tex = Utils.Textures.LoadTex(loader, "textures/flags", Utils.Textures.TexSize.Independant, path);
                }
                public void reload(string path)
                {
                    tex = Utils.Textures.LoadTex(loader, "textures/flags", Utils.Textures.TexSize.Independant, path);
                }
            }
        } // end class Flags

        /// <summary>
        /// Holds the UI textures, the sight's rectangle and colour, and the frame-rate readouts.
        /// </summary>
        public class UIclass
        {
            /// <summary>
            /// Alpha of the sight, before the menu's fade is applied.
            /// </summary>
            private const float sightAlpha = 0.66f;
            /// <summary>
            /// Frames per average-FPS block.
            /// </summary>
            private static int FPSinterval = 60;
            private static Color sightColorForDarkSkin = Color.LightGreen;
            private static Color sightColorForLightSkin = Color.White;

            public Texture2D texMyNameSplashScreen;
            public Texture2D texBlack;
            public Texture2D texPresents;
            public Texture2D texGameNameBig;
            public Texture2D texMyNameHorizontal;
            public Texture2D texBlank;
            public Texture2D texSight;
            public Texture2D texQuitTrial;
            public Texture2D texPrice;

            public float sightSize;
            public Rectangle sightOverlay;
            public Color sightColor;

            private GeoGame.CallBacks callBacks;

            private double FPSTotalMillisecInInterval;
            private string FPS_instantanous = "";
            private string FPS_average = "";
            private string FPS_worst = "";
            /// <summary>
            /// Lowest frame rate seen since the last reset.
            /// </summary>
            private float FPS_worst_value = 120.0f;

            public string FPSstring
            {
                get
                {
                    return "FPS  " + FPS_instantanous + Utils.newLine
                        + "avg  " + FPS_average + Utils.newLine
                        + "wrst " + FPS_worst;
                }
            }

            public UIclass(GeoGame.CallBacks callBacks)
            {
                this.callBacks = callBacks;
            }

            public void FPSresetWorst()
            {
                // After a reset, only frames slower than 60 FPS change the worst value.
                FPS_worst_value = 60.0f;
            }

            public void updateFPS(int currentFrame, GameTime gameTime)
            {
                // Frame rate from the real time since the last frame. The average is taken over
                // blocks of 60 frames.
                float fps = (float)(1000.0d / gameTime.ElapsedRealTime.TotalMilliseconds);
                // Example: a frame of 16.67 ms gives "60.0".
                FPS_instantanous = fps.ToString("0.0");
                if (fps < FPS_worst_value)
                {
                    FPS_worst_value = fps;
                    FPS_worst = FPS_worst_value.ToString("0.0");
                }
                FPSTotalMillisecInInterval += gameTime.ElapsedRealTime.TotalMilliseconds;
                if (currentFrame % FPSinterval == FPSinterval - 1)
                {
                    // Example: 60 frames taking 1200 ms in all give 1000 * 60 / 1200 = "50.0".
                    FPS_average = (1000 * FPSinterval / FPSTotalMillisecInInterval).ToString("0.0");
                    FPSTotalMillisecInInterval = 0.0d;
                }
            }

            public void InitializePost(int width, int height)
            {
                // The sight is a tenth of the width, rounded up to an even number so it centres on
                // whole pixels.
                sightSize = width / 10;
                if (sightSize % 2.0f != 0.0f)
                    sightSize++;
                sightOverlay = new Rectangle(
                    (int)(width / 2 - sightSize / 2.0f),
                    (int)(height / 2 - sightSize / 2.0f),
                    (int)sightSize, (int)sightSize);
            }

            public void UpdateSight(bool isCurrentSkinDark, bool isPreviousSkinDark, float transitionSkinRatio)
            {
                updateSightColor(isCurrentSkinDark, isPreviousSkinDark, transitionSkinRatio);
            }

            public void resetSightAlpha()
            {
                sightColor.A = 0;
            }

            private void updateSightColor(bool isCurrentSkinDark, bool isPreviousSkinDark, float transitionSkinRatio)
            {
                // Once the crossfade is done, the colour is light green on the dark skin and white
                // on the light one.
                if (transitionSkinRatio == 1.0f)
                {
                    if (isCurrentSkinDark)
                        sightColor = new Color(sightColorForDarkSkin, sightAlpha);
                    else
                        sightColor = new Color(sightColorForLightSkin, sightAlpha);
                }
                else if (isPreviousSkinDark)
                {
                    // During a fade the colour blends between the two. Example: night to day at
                    // 0.5 is halfway from light green to white.
                    if (isCurrentSkinDark)
                        sightColor = new Color(sightColorForDarkSkin, sightAlpha);
                    else
                        sightColor = new Color(Utils.LerpColor(sightColorForDarkSkin, sightColorForLightSkin, transitionSkinRatio), sightAlpha);
                }
                else if (isCurrentSkinDark)
                    sightColor = new Color(Utils.LerpColor(sightColorForLightSkin, sightColorForDarkSkin, transitionSkinRatio), sightAlpha);
                else
                    sightColor = new Color(sightColorForLightSkin, sightAlpha);

                // The sight's alpha is scaled by the menu's gameplay-item alpha after the colour
                // is chosen.
                sightColor.A = (byte)(callBacks.gameplayItemsAlpha() * sightColor.A);
            }
        } // end class UIclass

        /// <summary>
        /// Records which way the globe turns to go from the aimed point to the answer. The flags'
        /// sides, the drop vectors and the path's width offset are all chosen from it.
        /// </summary>
        public class DirectionDeplacement
        {
            public NS directionLat;
            public EW directionLongi;

            public DirectionDeplacement()
            {

            }
            public enum NS
            {
                North,
                South
            }
            public enum EW
            {
                East,
                West
            }

            /// <summary>
            /// Works out which way the globe turns to reach the answer. When the two longitudes
            /// have different signs, the short way is across 0 if they are less than 180 degrees
            /// apart, and across the antimeridian otherwise.
            /// </summary>
            public void computeMoveToCorrect(LocationData.LocationAnglesDeg locationChosen, float latitudeToFind,
                float longitudeToFind)
            {
                // An answer with a higher latitude gives South, and any other gives North.
                if (latitudeToFind > locationChosen.angleLat)
                    directionLat = NS.South;
                else
                    directionLat = NS.North;

                // Longitude 0 counts as the same sign. Example: chosen 20 and answer 40 give West,
                // because the answer's longitude is higher.
                if (Math.Sign(longitudeToFind) == Math.Sign(locationChosen.angleLong) || locationChosen.angleLong == 0)
                {
                    if (longitudeToFind > locationChosen.angleLong)
                        directionLongi = EW.West;
                    else
                        directionLongi = EW.East;
                }
      
                else
                {
                    // Example: chosen 20 and answer -30 are 50 apart, so the chosen longitude
                    // being positive gives East. Chosen 170 and answer -170 are 340 apart, which
                    // gives West.
                    if (Math.Abs(longitudeToFind - locationChosen.angleLong) < 180)
                    {
                        if (locationChosen.angleLong < 0)
                            directionLongi = EW.West;
                        else
                            directionLongi = EW.East;
                    }
                    else
                    {
                        if (locationChosen.angleLong < 0)
                            directionLongi = EW.East;
                        else
                            directionLongi = EW.West;
                    }
                }
            }

        } // end class directions



        /// <summary>
        /// Holds the player's settings and high-score tables. Both are built in Initialize and read
        /// from or written to the drive through LoadSave on worker threads.
        /// </summary>
        public class UserData
        {
            /// <summary>
            /// Holds the options, with defaults from Initialize. LoadFromDisk replaces them from
            /// the save. Each change sets RequireSaving so the menu knows to save.
            /// </summary>
            public class Settings
            {
                /// <summary>
                /// Set by any change and cleared after a save.
                /// </summary>
                public bool RequireSaving;
                private bool isLoaded;
                public bool IsLoaded { get { return isLoaded; } }

                private Utils.LoadSave loadSaveManager;
                private CallBacks gameCallBacks;

                private static int defaultColorIndex = 0;

                /// <summary>
                /// Nine border colours. The menu cycles through them by index.
                /// </summary>
                private static Color[] bordersColorList = { Color.Red, Color.Blue, Color.White, Color.Yellow, Color.Green,
                Color.Magenta, Color.Maroon, Color.Black, Color.WhiteSmoke};
                /// <summary>
                /// Red, the colour at index 0, used before the settings have loaded.
                /// </summary>
                public static Color DefaultColor = bordersColorList[defaultColorIndex];
                public enum Units
                {
                    Km,
                    Miles
                }
                public Units units;
                /// <summary>
                /// Sensitivity step from 1 to 9. 5 means normal speed.
                /// </summary>
                public int speedRatioInt;
                public bool optionBordersActive;
                /// <summary>
                /// Set by a skip press during the pin drop or the fly-over, and cleared by the game
                /// flow. It is not saved.
                /// </summary>
                public bool skipAnim;
                public bool optionsFlagAnimActif;
                private int bordersColorIndex;
                /// <summary>
                /// Undefined until Initialize copies in the system language. ChangeLanguage throws
                /// if it is still undefined.
                /// </summary>
                public Localization.LangID lang = (Localization.LangID)(Utils.Undefined.syst);

                public enum ID
                {
                    Sensitivity,
                    BordersColor,
                    BordersActivate,
                    Lang
                }
                [Serializable]
                public struct SaveData
                {
                    public int Sensitivity;
                    public Units Units;
                    public int BordersColorIndex;
                    public bool BordersActive;
                    public Localization.LangID lang;
                }
                /// <summary>
                /// The language is not part of the saved settings.
                /// </summary>
                public void SaveToDrive()
                {
                    // Only sensitivity, units, border colour and border on/off are written.
                    SaveData dat = new SaveData();
                    dat.Sensitivity = speedRatioInt;
                    dat.Units = units;
                    dat.BordersColorIndex = bordersColorIndex;
                    dat.BordersActive = optionBordersActive;
                    loadSaveManager.SaveSettings(dat);
                    RequireSaving = false;
                }

                public void LoadFactorySettings()
                {
                    LoadFactorySettings(Localization.defaultLang);
                }
                public void LoadFactorySettings(Localization.LangID defaultLang)
                {
                    // Factory values: sensitivity 5, miles, red borders and borders on.
                    speedRatioInt = 5;
                    units = Units.Miles;
                    bordersColorIndex = defaultColorIndex;
                    optionBordersActive = true;
                    isLoaded = true;
                }


                /// <summary>
                /// Any failure to read the settings falls back to factory settings. isLoaded is set
                /// in every case, so the border colour fades from the default to the user's choice.
                /// </summary>
                public void LoadFromDisk()
                {
                    try
                    {
                        SaveData data = loadSaveManager.LoadSettings<SaveData>();
                        speedRatioInt = data.Sensitivity;
                        units = data.Units;
                        bordersColorIndex = data.BordersColorIndex;
                        optionBordersActive = data.BordersActive;
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        LoadFactorySettings();
                    }
                    catch (Utils.LoadSave.DeviceNotAvailableException)
                    {
                        LoadFactorySettings();
                    }
                    catch (System.Xml.XmlException)
                    {
                        LoadFactorySettings();
                    }
                    catch (Exception e)
                    {
                        // Unexpected errors are written to the console before the factory settings
                        // are used.
                        Console.WriteLine(e);
                        LoadFactorySettings();
                    }
                    isLoaded = true;
                }

                public void Initialize(Utils.LoadSave loadSaveManager, CallBacks gameCallBacks, Localization.LangID languageSystem)
                {
                    // Defaults used until LoadFromDisk runs. The language comes from the OS.
                    skipAnim = false;
                    speedRatioInt = 5;
                    optionsFlagAnimActif = true;
                    optionBordersActive = true;
                    bordersColorIndex = defaultColorIndex;
                    units = Units.Miles;
                    this.loadSaveManager = loadSaveManager;
                    this.gameCallBacks = gameCallBacks;
                    lang = languageSystem;
                    RequireSaving = false;
                }

                public string speedRatioString()
                {
                    // Example: 5 gives "100%" and 1 gives "20%".
                    return (speedRatio() * 100).ToString("00") + "%";
                }
                /// <summary>
                /// Sensitivity stays within 1 to 9. A press beyond the limit is refused and does
                /// not mark the settings for saving.
                /// </summary>
                public bool speedRatioModify(bool isPlus)
                {
                    if (isPlus)
                        speedRatioInt++;
                    else
                        speedRatioInt--;

                    if (speedRatioInt < 1 || speedRatioInt > 9)
                    {
                        // Example: 9 plus one is 10, which is clamped back to 9 and returns false.
                        speedRatioInt = (int)MathHelper.Clamp(speedRatioInt, 1, 9);
                        return false;
                    }
                    RequireSaving = true;
                    return true;
                }
                public float speedRatio()
                {
                    // Maps 1 to 9 onto 0.2 to 1.8 of base speed. The default of 5 gives 1.0.
                    return MathHelper.Lerp(0, 1.8f, speedRatioInt / 9.0f);
                }

                public void switchBordersActiveCallBack(object sender, EventArgs e)
                {
                    switchBordersActive();
                }
                public void switchBordersActive()
                {
                    optionBordersActive = !optionBordersActive;
                    RequireSaving = true;
                }

                public void switchBordersColor(bool isPlus)
                {
                    // The border colour cycles in both directions with wrap-around.
                    if (isPlus)
                        bordersColorIndex = (bordersColorIndex + 1) % bordersColorList.Length;
                    else
                    {
                        // Example: stepping back from index 0 wraps to index 8.
                        bordersColorIndex--;
                        if (bordersColorIndex == -1)
                            bordersColorIndex = bordersColorList.Length - 1;
                    }
                    RequireSaving = true;
                }
                public void switchBordersColorCallBack(object sender, EventArgs e)
                {
                    switchBordersColor(true);
                }
                public Color currentBordersColor()
                {
                    return bordersColorList[bordersColorIndex];
                }

                public void switchUnits()
                {
                    RequireSaving = true;
                    // Toggles between the two units and marks the settings for saving.
                    if (units == Units.Km)
                        units = Units.Miles;
                    else if (units == Units.Miles)
                        units = Units.Km;
                    else
                        throw new Exception("not supported " + units);
                }
                public void switchUnitsCallBack(object sender, EventArgs e)
                {
                    switchUnits();
                }

                public void setPrefferedLang(Localization.LangID id)
                {
                }
            } // end class settings

            public Settings settings;

            /// <summary>
            /// Keeps one table of up to five scores per list, plus the challenge table. The tables
            /// are indexed by HSList.ID and saved together in one XML file.
            /// </summary>
            public class HighScores
            {
                [Serializable]
                public struct SaveData
                {
                    /// <summary>
                    /// One entry for each table, in HSList.ID order.
                    /// </summary>
                    public SaveDataOneList[] lists;
                }

                [Serializable]
                public struct SaveDataOneList
                {
                    public HSList.ID id;
                    public HSList.Score[] scores;
                }

                private GeoGame.CallBacks gameCallBacks;

                /// <summary>
                /// 11, counted from the HSList.ID enum.
                /// </summary>
                public static int nbLists = countLists();
                public static string filename = "HighScores.xml";

                public class HSList
                {
                    /// <summary>
                    /// Entries kept in each table.
                    /// </summary>
                    public static int nbScore = 5;

                    /// <summary>
                    /// The order sets the table index and the order in the save file. Challenge
                    /// must stay first, because countLists starts there.
                    /// </summary>
                    public enum ID
                    {
                        Challenge,
                        Capitals,
                        BigCities,
                        USA,
                        WorldHeritage,
                        Europe,
                        Asia,
                        Africa,
                        Oceania,
                        NorthAmerica,
                        SouthAmerica
                    }
                    public ID id;
                    public List<Score> scores;
                    /// <summary>
                    /// Starts as a string id and becomes the translated name after resolveStrings.
                    /// </summary>
                    public string ListName;

                    public string filename { get { return id.ToString() + ".xml"; } }

                    /// <summary>
                    /// Lists are saved as a fixed-size array. Empty slots are filled with score -1
                    /// and removed again on load.
                    /// </summary>
                    public Score[] scoresAsFullArray()
                    {
                        Score[] returnVal = new Score[nbScore];
                        for (int i = 0; i < nbScore; i++)
                        {
                            if (i < scores.Count)
                                returnVal[i] = new Score(scores[i].score, scores[i].averageAccuracyMiles, scores[i].averageSpeedMilliSec,
                                    scores[i].playerName);
                            else
                                returnVal[i] = new Score(-1, 0, 0.0f, "");
                        }
                        return returnVal;
                    }

                    /// <summary>
                    /// Reads exactly nbScore entries and skips the -1 placeholders. A shorter array
                    /// throws, which LoadFromDisk catches.
                    /// </summary>
                    public void Load(Score[] scoresAsFullArray)
                    {
                        scores.Clear();
                        for (int i = 0; i < nbScore; i++)
                        {
                            if (scoresAsFullArray[i].score != -1)
                                scores.Add(scoresAsFullArray[i]);
                        }
                    }

                    /// <summary>
                    /// The rank is 1-based, and equal scores rank after existing ones. Example:
                    /// with scores 900 and 500, a score of 500 ranks 3rd.
                    /// </summary>
                    public int getRank(int score)
                    {
                        int nb = scores.Count;
                        int rank = 1;
                        // Walks down while the entries are at least as high as the score.
                        for (; rank - 1 < nb && scores[rank - 1].score >= score; rank++)
                        {
                        }
                        return rank;
                    }

                    /// <summary>
                    /// Inserted before the first lower score, so ties keep their earlier order. The
                    /// list is then cut back to nbScore.
                    /// </summary>
                    public void addNew(int score, double averageAccuracyMiles, float averageSpeedMilliSec, string name)
                    {
                        bool inserted = false;
                        // Example: with 900 and 500, a new 700 goes in at index 1. A new 500 is
                        // added after the existing 500.
                        for (int count = scores.Count, rank = 0; !inserted && rank < count; rank++)
                        {
                            if (score > scores[rank].score)
                            {
                                scores.Insert(rank, new Score(score, averageAccuracyMiles, averageSpeedMilliSec, name));
                                inserted = true;
                            }
                        }
                        if (!inserted)
                            scores.Add(new Score(score, averageAccuracyMiles, averageSpeedMilliSec, name));

                        // Drops the lowest entries, so at most nbScore remain.
                        while (scores.Count > nbScore)
                            scores.RemoveAt(scores.Count - 1);
                    }
                    public HSList(ID id, string ListName)
                    {
                        this.id = id;
                        scores = new List<Score>();
                        this.ListName = ListName;
                    }


                    public class Score
                    {
                        public string playerName;
                        public int score;
                        public double averageAccuracyMiles;
                        public float averageSpeedMilliSec;
                        /// <summary>
                        /// The parameterless form is an empty slot with score -1.
                        /// </summary>
                        public Score()
                        {
                            playerName = "";
                            score = -1;
                            averageAccuracyMiles = -1;
                            averageSpeedMilliSec = -1;
                        }
                        public Score(int score, double averageAccuracyMiles, float averageSpeedMilliSec, string name)
                        {
                            this.score = score;
                            this.averageAccuracyMiles = averageAccuracyMiles;
                            this.averageSpeedMilliSec = averageSpeedMilliSec;
                            this.playerName = name;
                        }
                    }

                }

                /// <summary>
                /// Indexed by (int)HSList.ID.
                /// </summary>
                private HSList[] lists;
                private Utils.LoadSave loadSaveManager;

                public List<HSList.Score> Get(HSList.ID id)
                {
                    return lists[(int)id].scores;
                }
                public string ListName(HSList.ID id)
                {
                    return lists[(int)id].ListName;
                }
                /// <summary>
                /// Save errors are swallowed. The caller cannot tell whether high scores reached
                /// the drive.
                /// </summary>
                public void SaveToDrive()
                {
                    SaveData data = new SaveData();
                    // Every table is written, with empty slots padded to five.
                    data.lists = new SaveDataOneList[nbLists];
                    for (int i = 0; i < nbLists; i++)
                    {
                        data.lists[i] = new SaveDataOneList();
                        data.lists[i].id = (HSList.ID)i;
                        data.lists[i].scores = lists[i].scoresAsFullArray();
                    }
                    try
                    {
                        loadSaveManager.Save(data, filename);
                    }
                    catch (Utils.LoadSave.DeviceNotAvailableException)
                    {

                    }
                    catch (Exception)
                    {

                    }
                }
                /// <summary>
                /// Any load error keeps the lists as they are. data.lists is read by position, so
                /// the order of HSList.ID must match the saved file.
                /// </summary>
                public void LoadFromDisk()
                {
                    try
                    {
                        SaveData data = loadSaveManager.Load<SaveData>(filename);
                        for (int i = 0; i < nbLists; i++)
                        {
                            lists[i].Load(data.lists[i].scores);
                        }
                    }
                    catch (System.IO.FileNotFoundException)
                    {

                    }
                    catch (Utils.LoadSave.DeviceNotAvailableException)
                    {

                    }
                    catch (System.Xml.XmlException)
                    {

                    }
                    catch (Exception)
                    {

                    }
                }
                public HighScores(LocationData locData, Localization locales,
                    Utils.LoadSave loadSaveManager, GeoGame.CallBacks gameCallBacks)
                {
                    this.loadSaveManager = loadSaveManager;
                    this.gameCallBacks = gameCallBacks;
                    lists = new HSList[nbLists];
                    // The challenge table is named by the "CHALLENGE" string id. Each other table
                    // takes its list's string id from locData.
                    for (int i = 0; i < nbLists; i++)
                        lists[i] = new HSList((HSList.ID)i,
                            isChallenge((HSList.ID)i) ? "CHALLENGE" :
                            locData.ListName_strID(notChallengeListIndex((HSList.ID)i)));
                }

                public void resolveStrings(Localization locales)
                {
                    foreach (HSList l in lists)
                    {
                        // Replaces each stored name with its translation.
                        l.ListName = locales.get(l.ListName);
                    }
                }

                private static bool isChallenge(HSList.ID id)
                {
                    return id == HSList.ID.Challenge;
                }
                private static LocationData.ListID notChallengeListIndex(HSList.ID id)
                {
                    switch (id)
                    {
                        case HSList.ID.Africa:
                            return LocationData.ListID.AFRICA;
                        case HSList.ID.Asia:
                            return LocationData.ListID.ASIA;
                        case HSList.ID.BigCities:
                            return LocationData.ListID.BIG_CITIES;
                        case HSList.ID.Capitals:
                            return LocationData.ListID.CAPITALS;
                        case HSList.ID.Europe:
                            return LocationData.ListID.EUROPA;
                        case HSList.ID.NorthAmerica:
                            return LocationData.ListID.NORTH_AMERICA;
                        case HSList.ID.Oceania:
                            return LocationData.ListID.OCEANIA;
                        case HSList.ID.SouthAmerica:
                            return LocationData.ListID.SOUTH_AMERICA;
                        case HSList.ID.WorldHeritage:
                            return LocationData.ListID.UNESCO;
                        case HSList.ID.USA:
                            return LocationData.ListID.USA;
                        default:
                            throw new Exception("high score list id unknown : " + id);
                    }
                }

                public int getRank(bool isChallenge, LocationData.ListID notChallengeListID, int score)
                {
                    // In trial mode every score ranks beyond the table, so nothing is queued.
                    if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                        return UserData.HighScores.HSList.nbScore + 1;
                    HSList.ID hsListID = findHSList(isChallenge, notChallengeListID);
                    return lists[(int)hsListID].getRank(score);
                }
                public void addNew(bool isChallenge, LocationData.ListID notChallengeListID, int score,
                    double averageAccuracyMiles, float averageSpeedMilliSec, string name)
                {
                    HSList.ID hsListID = findHSList(isChallenge, notChallengeListID);
                    lists[(int)hsListID].addNew(score, averageAccuracyMiles, averageSpeedMilliSec, name);
                }

                /// <summary>
                /// The challenge flag wins over the list id. Any other list without a table throws.
                /// </summary>
                public static HSList.ID findHSList(bool isChallenge, LocationData.ListID notChallengeListID)
                {
                    if (isChallenge)
                        return HSList.ID.Challenge;

                    switch (notChallengeListID)
                    {
                        case LocationData.ListID.AFRICA:
                            return HSList.ID.Africa;
                        case LocationData.ListID.ASIA:
                            return HSList.ID.Asia;
                        case LocationData.ListID.BIG_CITIES:
                            return HSList.ID.BigCities;
                        case LocationData.ListID.CAPITALS:
                            return HSList.ID.Capitals;
                        case LocationData.ListID.EUROPA:
                            return HSList.ID.Europe;
                        case LocationData.ListID.NORTH_AMERICA:
                            return HSList.ID.NorthAmerica;
                        case LocationData.ListID.OCEANIA:
                            return HSList.ID.Oceania;
                        case LocationData.ListID.SOUTH_AMERICA:
                            return HSList.ID.SouthAmerica;
                        case LocationData.ListID.UNESCO:
                            return HSList.ID.WorldHeritage;
                        case LocationData.ListID.USA:
                            return HSList.ID.USA;
                        default:
                            throw new Exception("find high score list, unknown id for " + isChallenge + " / " + notChallengeListID);
                    }
                }

                /// <summary>
                /// Counts enum members by walking from the first value until one is undefined. This
                /// relies on the values being contiguous and starting at 0.
                /// </summary>
                private static int countLists()
                {
                    HSList.ID i = HSList.ID.Challenge;
                    while (Enum.IsDefined(typeof(HSList.ID), i))
                        i++;
                    return (int)i;
                }

            } // end class high scores

            public HighScores highScores;

            /// <summary>
            /// Creates the settings first, then the high-score tables, which need locData for their
            /// names.
            /// </summary>
            public void Initialize(Utils.LoadSave loadSaveManager, LocationData locData, Localization locales, GeoGame.CallBacks gameCallBacks, Localization.LangID languageSystem)
            {
                settings = new Settings();
                settings.Initialize(loadSaveManager, gameCallBacks, languageSystem);
                highScores = new HighScores(locData, locales, loadSaveManager, gameCallBacks);
            }

        } // end class userdata
        /// <summary>
        /// Loads the sprite fonts for the display size, plus a Japanese bitmap font when the system
        /// language is Japanese, and builds the string drawers the menus use.
        /// </summary>
        public class Fonts
        {
            private static string fontDir = "Fonts/";
            private SpriteFont BD;
            private SpriteFont BD_MENU;
            private SpriteFont BD_BIG;
            private SpriteFont BD_QUESTION;
            private BitmapFont JAP;
            private ContentManager Content;

            public Utils.StringDrawer StringDrawerNotLocalized;
            public Utils.StringDrawer StringDrawerLocalized;

            /// <summary>
            /// Language of the text being drawn. ChangeLanguage updates it.
            /// </summary>
            private Localization.LangID lang = Localization.defaultLang;
            public Localization.LangID Lang
            {
                set { lang = value; }
            }

            public SpriteFont UI
            {
                get { return BD; }
            }
            public SpriteFont UI_QUESTION
            {
                get { return BD_QUESTION; }
            }
            public SpriteFont UI_MENU
            {
                get { return BD_MENU; }
            }
            public SpriteFont UI_BIG
            {
                get { return BD_BIG; }
            }
            public BitmapFont UI_JAP
            {
                get { return JAP; }
            }

            public void LoadJap(int DisplayAdaptaterWidth)
            {
                string size = "";
                // A display narrower than 1000 pixels gets the smaller bitmap font.
                if (DisplayAdaptaterWidth < 1000)
                    size = "japSD";
                else
                    size = "jap";            
                // The Japanese bitmap font is read from the title folder by path, not through the
                // content pipeline.
                JAP = new BitmapFont(Content, StorageContainer.TitleLocation + "/Content/" + fontDir + "bitmap/" + size + ".xml");
            }

            public void Load(ContentManager Content, int DisplayAdaptaterWidth,
                    SpriteBatch batch, Localization.LangID languageSystem, GraphicsDevice device)
            {
                this.Content = Content;
                // Displays narrower than 1000 pixels use the SD fonts, including a separate
                // question font.
                if (DisplayAdaptaterWidth < 1000)
                {
                    BD = Content.Load<SpriteFont>(fontDir + "BD_SD");
                    BD.LineSpacing = (int)(BD.LineSpacing * 1.0f);
                    BD_MENU = Content.Load<SpriteFont>(fontDir + "BD_SD_MENU");
                    // The menu font's line spacing is widened by half.
                    BD_MENU.LineSpacing = (int)(BD_MENU.LineSpacing * 1.5f);
                    BD_QUESTION = Content.Load<SpriteFont>(fontDir + "BD_SD_QUESTION");
                    BD_QUESTION.LineSpacing = (int)(BD_QUESTION.LineSpacing * 1.0f);
                }
                else
                {
                    BD = Content.Load<SpriteFont>(fontDir + "BD_HD");
                    BD.LineSpacing = (int)(BD.LineSpacing * 1.0f);
                    BD_MENU = Content.Load<SpriteFont>(fontDir + "BD_HD_MENU");
                    BD_MENU.LineSpacing = (int)(BD_MENU.LineSpacing * 1.5f);
                    // On HD the question font is the same as the main font.
                    BD_QUESTION = BD;
                }

                if (languageSystem == Localization.LangID.Japanese)
                    LoadJap(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width);

                StringDrawerNotLocalized = new Utils.StringDrawer();
                StringDrawerNotLocalized.Reset(BD, batch);
                // Localised text uses the Japanese bitmap font only for a Japanese system.
                // Otherwise both drawers are the same object.
                if (languageSystem == Localization.LangID.Japanese)
                {
                    StringDrawerLocalized = new Utils.StringDrawer();
                    StringDrawerLocalized.Reset(UI_JAP, device, batch);
                }
                else
                    StringDrawerLocalized = StringDrawerNotLocalized;

                // The big font is loaded for every display size.
                BD_BIG = Content.Load<SpriteFont>(fontDir + "BD_BIG");
            }

        } // end class fonts

        /// <summary>
        /// Draws the globe with its skins and borders. setSkin starts a 60-frame crossfade that
        /// update advances and render blends, and update also blends the border colour between the
        /// night white and the player's colour.
        /// </summary>
        public class Planets
        {
            /// <summary>
            /// Day is 0 and Night is 1, the same order as namesList and the models array.
            /// </summary>
            public enum SkinID
            {
                Day,
                Night
            }

            private UserData.Settings userDataSettings;
            private Lighting lighting;

            public Borders borders;
            public static string NameSummer = "world.topography.summer";
            public static string NameNight = "world.night";

            /// <summary>
            /// Fade from the default border colour to the player's colour after the settings load.
            /// It is 0 before the fade, 1 after, and it never restarts.
            /// </summary>
            private float transitionBordersSetUserColor = 0;
            private static int transitionBordersSetUserColorNbFrames = 30;

            public class Borders
            {
                public ModelAlpha model;
                public ModelAlpha modelUSAFedStates;
                public Color color;
                /// <summary>
                /// Borders are drawn at half alpha.
                /// </summary>
                public static float Alpha = 0.5f;
                public static Color ColorNight = Color.White;

                private static float debugOffsetBorders_Y = MathHelper.ToRadians(-0.15f);
                private static float debugOffsetBorders_Z = 0;
                /// <summary>
                /// The border mesh is scaled slightly larger and turned slightly, so it sits just
                /// outside the planet surface.
                /// </summary>
                public static Matrix matrixDecalage =
                    Matrix.CreateScale(1.0001f)
                    * Matrix.CreateRotationY(debugOffsetBorders_Y) * Matrix.CreateRotationZ(debugOffsetBorders_Z);

                public void load(ContentManager Content)
                {
                    this.model.model = Content.Load<Model>("world.borders.only.fat");
                }
                public void loadUSAFedStates(ContentManager Content)
                {
                    this.modelUSAFedStates.model = Content.Load<Model>("world.borders.us.fedstates");
                }
            }
            /// <summary>
            /// One model per skin, indexed by SkinID. A slot stays null until its loading step
            /// runs.
            /// </summary>
            private GeoGame.ModelAlpha[] models;
            private static int transitionNbFrames = 60;
            /// <summary>
            /// Radius of the globe model. Flags and the path are placed on this radius.
            /// </summary>
            public static float rayonModelWorld = 5f;
            public static string[] namesList = {NameSummer, NameNight};
            public static int skinsNumber = namesList.Length;

            public int current;
            public int previous;
            /// <summary>
            /// 1 when no crossfade is running. setSkin sets it to 0.
            /// </summary>
            public float transitionRatio;

            public Planets(UserData.Settings userDataSettings, Lighting lighting)
            {
                this.userDataSettings = userDataSettings;
                this.lighting = lighting;
                // Starts on the day skin with no fade running.
                current = 0;
                previous = 0;
                transitionRatio = 1;
                models = new GeoGame.ModelAlpha[skinsNumber];
                borders = new Borders();
                borders.model = new ModelAlpha();
                borders.modelUSAFedStates = new ModelAlpha();
                borders.model.Alpha = Borders.Alpha;
                borders.modelUSAFedStates.Alpha = Borders.Alpha;
            }

            public void loadSkinWithName(Microsoft.Xna.Framework.Game game, ContentManager Content, string skinName)
            {
                SkinID id = getSkinIdWithName(skinName);
                models[(int)id] = new ModelAlpha();
                // The model name is taken from namesList for the resolved id.
                models[(int)id].model = Content.Load<Model>(namesList[(int)id]);
            }

            public static string SkinIDName(SkinID id, Localization locales)
            {
                switch (id)
                {
                    case SkinID.Day:
                        return locales.get("DAY");
                    case SkinID.Night:
                        return locales.get("NIGHT");
                    default:
                        throw new Exception("SkinIDName not found " + id);
                }
            }

            private static SkinID getSkinIdWithName(string skinName)
            {
                if (skinName == NameSummer)
                    return SkinID.Day;
                if (skinName == NameNight)
                    return SkinID.Night;
                throw new Exception("unknown skin name " + skinName);
            }

            /// <summary>
            /// Any index can be passed. Switching starts a 60-frame crossfade from the previous
            /// skin and updates the background alpha.
            /// </summary>
            public void debugSwitchSkin(int skinIndex, Background background)
            {
                if (skinIndex > skinsNumber)
                    throw new Exception("switchSkin(" + skinIndex + ")");
                // Choosing the skin already shown does nothing.
                if (current != skinIndex)
                {
                    previous = current;
                    current = skinIndex;
                    transitionRatio = 0;
                    background.setAlpha(isCurrentSkinDark());
                }
            }
            public void setSkin(SkinID id, Background background)
            {
                debugSwitchSkin((int)id, background);
            }
            public void debugSwitchSkin(Background background)
            {
                debugSwitchSkin((current + 1) % skinsNumber, background);
            }

            /// <summary>
            /// The night skin counts as dark.
            /// </summary>
            public bool isCurrentSkinDark()
            {
                return (namesList[current] == NameNight);
            }
            public bool isPreviousSkinDark()
            {
                return (namesList[previous] == NameNight);
            }
      
            public void render(Matrix world, Matrix cameraViewMatrix, Matrix cameraProjectionMatrix,
                bool AreBordersForbidden, LocationData.ListID currentList)
            {
                // With no fade running, only the current skin is drawn.
                if (transitionRatio == 1)
                {
                    DrawPerso.DrawModel(models[current], world, true, false, Color.Black, true, cameraViewMatrix, cameraProjectionMatrix, lighting.Direction);
                }
                else
                {
                    // The new skin fades in over the first half of the transition, and the old
                    // skin fades out over the second half, so the globe is never see-through.
                    // Example: at a ratio of 0.75 the new skin is fully shown and the old one is
                    // halfway out.
                    float currentRatio = MathHelper.Clamp(transitionRatio * 2.0f, 0, 1);
                    float previousRatio;
                    if (transitionRatio > 0.5f)
                        previousRatio = (transitionRatio - 0.5f)*2;
                    else
                        previousRatio = 0;
                    models[previous].Alpha = MathHelper.SmoothStep(1.0f, 0.0f, previousRatio);
                    models[current].Alpha = MathHelper.SmoothStep(0.0f, 1.0f, currentRatio);
                    DrawPerso.DrawModel(models[previous], world, true, false, Color.Black, true, cameraViewMatrix, cameraProjectionMatrix, lighting.Direction);
                    DrawPerso.DrawModel(models[current], world, true, false, Color.Black, true, cameraViewMatrix, cameraProjectionMatrix, lighting.Direction);
                }
                if (userDataSettings.optionBordersActive && !AreBordersForbidden)
                {
                    ModelAlpha modelTemp;
                    Matrix matrixTemp;
                    // The USA list uses the state-border mesh with no offset. Every other list
                    // uses the world borders.
                    switch (currentList)
                    {
                        case geo.Location.LocationData.ListID.USA:
                            modelTemp = borders.modelUSAFedStates;
                            matrixTemp = world;
                            break;
                        default:
                            modelTemp = borders.model;
                            matrixTemp = world * Borders.matrixDecalage;
                            break;
                    }
          
                    // The night skin always has white borders. The day skin uses the colour update
                    // blends in.
                    Color bordersColor = isCurrentSkinDark() ? Borders.ColorNight : borders.color;
                    // Until settings are loaded the borders use the default colour. Afterwards
                    // they fade to the user's colour over 30 frames.
                    if (!userDataSettings.IsLoaded || transitionBordersSetUserColor < 1.0f)
                    {
                        Color bordersColorTransition;
                        if (this.transitionRatio == 1.0f)
                            bordersColorTransition = isCurrentSkinDark() ? Borders.ColorNight : UserData.Settings.DefaultColor;
                        else
                            bordersColorTransition = Utils.LerpColor(
                                Borders.ColorNight,
                                UserData.Settings.DefaultColor,
                                isCurrentSkinDark() ? 1.0f - this.transitionRatio : this.transitionRatio);
                        if (!userDataSettings.IsLoaded)
                            bordersColor = bordersColorTransition;
                        else
                        {
                            transitionBordersSetUserColor = Utils.incrementRatio(transitionBordersSetUserColor, transitionBordersSetUserColorNbFrames);
                            bordersColor = Utils.LerpColor(
                                bordersColorTransition,
                                bordersColor,
                                transitionBordersSetUserColor);
                        }
                    }
                    DrawPerso.DrawModel(modelTemp, matrixTemp, true, true, bordersColor, true, cameraViewMatrix, cameraProjectionMatrix, lighting.Direction);
                }
            }

            public void update(GameTime gameTime)
            {
                if (transitionRatio != 1.0f)
                {
                    // The fade advances one step per frame over 60 frames.
                    transitionRatio = Utils.incrementRatio(transitionRatio, transitionNbFrames);

                    float ratio;
                    // Example: day to night at 0.25 gives a ratio of 0.75, so the borders are
                    // still three quarters of the way to the player's colour.
                    if (isPreviousSkinDark())
                    {
                        if (isCurrentSkinDark())
                            ratio = 0.0f;
                        else
                            ratio = this.transitionRatio;
                    }
                    else if (isCurrentSkinDark())
                        ratio = 1.0f - this.transitionRatio;
                    else
                        ratio = 1.0f;
                    borders.color = Utils.LerpColor(Borders.ColorNight, userDataSettings.currentBordersColor(), ratio);
                }
                else
                {
                    if (isCurrentSkinDark())
                        borders.color = Borders.ColorNight;
                    else
                        borders.color = userDataSettings.currentBordersColor();
                }
            }
        } // end class Planets

        /// <summary>
        /// Spins the globe on the title screen. It turns slowly in longitude, swings in latitude
        /// and zooms with it, and fades the light to its final direction. It runs from
        /// EnableIfNecessary until CHOOSING disables it.
        /// </summary>
        public class Intro
        {
            /// <summary>
            /// The intro's latitude swing stays within ±50 degrees.
            /// </summary>
            private const float AngleMaxLati = 50.0f;

            private GeoGame.DrawPerso draw;
            private GeoGame.Zoom zoom;
            private GeoGame.Rotation rotation;
            private GeoGame.CallBacks callBacks;

            /// <summary>
            /// The intro starts facing longitude 30 degrees.
            /// </summary>
            private static float startPosLongi = 30.0f;
            /// <summary>
            /// The intro's camera ranges from 10 at the equator down to 8.35 at the edge of the
            /// swing.
            /// </summary>
            private static float camPosMax = DrawPerso.camPosMaxNoLimit - 4.0f;
            private static float camPosRange = (camPosMax - DrawPerso.camPosMin) * 0.55f;
            /// <summary>
            /// The light takes 300 frames to reach its final direction.
            /// </summary>
            private static int lightingNbFrames = 300;
            private static Vector3 lightingStartDir = Vector3.Normalize(new Vector3(0.4f, 0, 1));

            private enum State
            {
                NotStarted,
                Started,
                Finished
            }
            /// <summary>
            /// Starts as NotStarted, the first enum value.
            /// </summary>
            private State state;
            /// <summary>
            /// Frame counter for the latitude swing and the skin swaps. It starts at 1.
            /// </summary>
            private int i;

      
            float lightingRatio;
      
            public Intro(GeoGame game)
            {
                this.callBacks = game.callBacks;
                this.draw = game.draw;
                this.zoom = game.zoom;
                this.rotation = game.rotation;
                i = 1;
        
                lightingRatio = 0;
        
                // Sets the starting view directly. InitializePost rebuilds the matrices
                // afterwards.
                game.rotation.setRotationWithoutTransition(new LocationData.LocationAnglesDeg(0, startPosLongi));
            }

            public void DisableIfNecessary()
            {
                if (state == State.Started)
                    state = State.Finished;
            }
      
            /// <summary>
            /// The intro starts only once. DisableIfNecessary ends its motion, but the lighting
            /// keeps fading towards its final direction.
            /// </summary>
            public void EnableIfNecessary(GameTime gameTime)
            {
                if (state == State.NotStarted)
                {
                    state = State.Started;
                    Update(gameTime);
                }
            }

            public void Update(GameTime gameTime)
            {
                if (state == State.Started || state == State.Finished)
                {
                    if (lightingRatio != 1.0f)
                    {
                        lightingRatio = Utils.incrementRatio(lightingRatio, lightingNbFrames);
                        draw.lighting.Update(Utils.SmoothStepVector3(lightingStartDir, Lighting.DirectionFinal, lightingRatio));
                    }
                }
                if (state != State.Started)
                    return;

                // Turns 0.0008 radians per frame through the clamp check.
                rotation.rotateRightLeft(Rotation.rotationDigitalOffset * 0.08f);

                // The intro slowly spins the globe and swings the latitude between ±50 degrees,
                // zooming in as it nears the poles.
                rotation.rotateZradians = -(float)Math.Cos(MathHelper.ToRadians(i * 0.04f % 360.0f)) * MathHelper.ToRadians(AngleMaxLati);
                rotation.updateRelevantVars();
                // The zoom ratio is |latitude| / 50. At 50 degrees the camera is at 10 - 1.65 =
                // 8.35, and at the equator at 10.
                draw.camera3D_Position.X = GeoGame.Zoom.computePosXForZoomRatio(MathHelper.ToDegrees(Math.Abs(rotation.rotateZradians)) / AngleMaxLati, camPosMax, camPosRange);
                zoom.updateVariablesOnZoom();

                i++;

                // Once the night skin is loaded, the intro swaps skins every 900 frames.
                if (callBacks.statusContentLoad.availableNight && i % 900 == 0)
                {
                    callBacks.debugSwitchSkin();
                }
            }
        } // end class Intro

        /// <summary>
        /// Settings of one session or challenge level. The skin, the list and the borders are read
        /// when drawing the globe and when checking whether input is allowed.
        /// </summary>
        public class LaunchInfo
        {
            public Planets.SkinID skinID;
            public LocationData.ListID listID;
            /// <summary>
            /// Only a challenge uses this. Free sessions never hide the borders.
            /// </summary>
            public bool Borders = true;
            public bool isChallenge;
            public int PointsNeeded;
            public int LevelNumber;

            public LaunchInfo(bool isChallenge, Planets.SkinID skin, LocationData.ListID listID, int levelNumber)
            {
                skinID = skin;
                this.listID = listID;
                this.isChallenge = isChallenge;
                this.LevelNumber = levelNumber;
            }

            public bool AreBordersForbidden
            {
                get
                {
                    if (!isChallenge)
                        return false;
                    return !Borders;
                }
            }
        }

        /// <summary>
        /// Steps a challenge through the ten lists. Each level raises the points target and changes
        /// the skin, and the borders toggle after each round.
        /// </summary>
        public class ChallengeMode
        {
            /// <summary>
            /// Target for the first level.
            /// </summary>
            private static int ScoreMinInitial = 6500;
            private static int ScoreMinIncrement = 400;

            public static geo.Location.LocationData.ListID[] Steps =
            {
                geo.Location.LocationData.ListID.CAPITALS,
                geo.Location.LocationData.ListID.BIG_CITIES,
                geo.Location.LocationData.ListID.USA,
                geo.Location.LocationData.ListID.UNESCO,
                geo.Location.LocationData.ListID.EUROPA,
                geo.Location.LocationData.ListID.ASIA,
                geo.Location.LocationData.ListID.AFRICA,
                geo.Location.LocationData.ListID.NORTH_AMERICA,
                geo.Location.LocationData.ListID.SOUTH_AMERICA,
                geo.Location.LocationData.ListID.OCEANIA
            };
            /// <summary>
            /// Index into Steps, wrapped by Current. It is also the number shown on the level
            /// screen.
            /// </summary>
            public int currentStepNumber = 0;

            public int ScoreMin;
            public bool Borders;
            public Planets.SkinID SkinID;
            /// <summary>
            /// Starts a new challenge and clears its totals and averages in the shared score.
            /// </summary>
            public void reset(Session.Score score)
            {
                score.totalScoreChallenge = 0;
                score.averageAccuracyChallenge = 0.0d;
                score.averageSpeedChallenge = 0.0f;
                currentStepNumber = 0;
                ScoreMin = ScoreMinInitial;
                SkinID = Planets.SkinID.Day;
                Borders = true;
            }
            /// <summary>
            /// Each level raises the target by 400 and alternates day and night. After every full
            /// round of 10 lists, the borders toggle. With an even step count the skin would repeat
            /// a round's pattern, so it is held for one level to shift it.
            /// </summary>
            public void Next()
            {
                currentStepNumber++;
                // Example: the targets run 6500, 6900, 7300 and so on.
                ScoreMin += ScoreMinIncrement;
                Planets.SkinID previousSkinID = SkinID;
                // Moves to the next skin and wraps back to Day after Night.
                SkinID = SkinID + 1;
                if (! Enum.IsDefined(typeof(Planets.SkinID), SkinID))
                    SkinID = Planets.SkinID.Day;

                // Steps has 10 entries, so the borders change on levels 10, 20 and so on.
                if (currentStepNumber % Steps.Count() == 0)
                {
                    Borders = !Borders;
                    if (Steps.Count() % 2 == 0)
                        SkinID = previousSkinID;
                }
            }
            public LocationData.ListID Current
            {
                get
                {
                    // After the tenth level, the lists start again from the first.
                    return Steps[currentStepNumber % Steps.Length];
                }
            }
        }

        /// <summary>
        /// Runs loads and saves on their own managed threads, one thread per id. A finished flag
        /// per id is false while its task runs. The worker's finish callback sets it back to true
        /// and stops the thread, and the main thread polls isFinished.
        /// </summary>
        public class BackgroundLaunch
        {
            public enum ID
            {
                /// <summary>
                /// The enum order matches the finished-flag array.
                /// </summary>
                LoadSettingsAndHighScores,
                LoadCountryFlag,
                SaveSettings,
                SaveHighScores,
                StartupLoadContent
            }

            private Utils.Threading.ManagedThread ThreadLoadSettingsAndHighScores;
            private Utils.Threading.ManagedThread ThreadLoadCountryFlag;

            private Utils.Threading.ManagedThread ThreadSaveSettings;
            private Utils.Threading.ManagedThread ThreadSaveHighScores;

            private Utils.Threading.ManagedThread ThreadStartupLoadContent;

            private int nbItems;
            private GeoGame.CallBacks gameCallBacks;

            /// <summary>
            /// One flag per ID. True means idle or done.
            /// </summary>
            private bool[] finisedStates;

            public bool isFinished(ID id)
            {
                // Read on the main thread and written by the worker's finish callback.
                return finisedStates[(int)id];
            }

            /// <summary>
            /// A flag load that is still running is stopped so the new question's flag can start at
            /// once. Every other id is ignored while its task is still running.
            /// </summary>
            public void Launch(ID id)
            {
                if (id == ID.LoadCountryFlag && !finisedStates[(int)id])
                {
                    ThreadLoadCountryFlag.KillImmediately();
                    finisedStates[(int)id] = true;
                }

                if (!finisedStates[(int)id])
                    return;
                // Cleared before the thread starts, so isFinished reads false until the task's
                // callback runs.
                finisedStates[(int)id] = false;

                switch (id)
                {
                    case ID.LoadSettingsAndHighScores:
                        ThreadLoadSettingsAndHighScores = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.Normal);
                        ThreadLoadSettingsAndHighScores.AddTask(new Utils.Threading.ThreadTask(
                            gameCallBacks.LoadSettingsAndHighScores,
                            callBackFinished_KillOnFinish, (int)id));
                        break;
                    case ID.LoadCountryFlag:
                        // The flag load runs above normal priority, so the texture is ready by the
                        // end of the fly-over.
                        ThreadLoadCountryFlag = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.AboveNormal);
                        ThreadLoadCountryFlag.AddTask(new Utils.Threading.ThreadTask(
                            gameCallBacks.LoadCountryFlag,
                            callBackFinished_KillOnFinish, (int)id));
                        break;
                    case ID.SaveSettings:
                        // A save is skipped while another save is in progress. Its finished flag
                        // is set back, so that id can be launched again.
                        if (!gameCallBacks.SavingInProgress)
                        {
                            ThreadSaveSettings = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.Normal);
                            ThreadSaveSettings.AddTask(new Utils.Threading.ThreadTask(
                                gameCallBacks.SaveUserSettings,
                                callBackFinished_NotifyEndSaving_KillOnFinish, (int)id));
                        }
                        else
                            finisedStates[(int)id] = true;
                        break;
                    case ID.SaveHighScores:
                        if (!gameCallBacks.SavingInProgress)
                        {
                            ThreadSaveHighScores = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.Normal);
                            ThreadSaveHighScores.AddTask(new Utils.Threading.ThreadTask(
                                gameCallBacks.SaveHighScores,
                                callBackFinished_NotifyEndSaving_KillOnFinish, (int)id));
                        }
                        else
                            finisedStates[(int)id] = true;
                        break;
                    case ID.StartupLoadContent:
                        // Startup loading runs at the highest priority.
                        ThreadStartupLoadContent = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.Highest);
                        ThreadStartupLoadContent.AddTask(new Utils.Threading.ThreadTask(
                            gameCallBacks.StartupLoadContent,
                            callBackFinished_KillOnFinish, (int)id));
                        break;
                    default:
                        throw new Exception("todo : implement Launch id " + id);
                }
            }

            public BackgroundLaunch(GeoGame.CallBacks gameCallBacks)
            {
                this.gameCallBacks = gameCallBacks;

                nbItems = 0;
                int i = 0;
                // Counts the contiguous enum members from 0 so there is one finished flag per id.
                // All start as finished, which means "free to launch".
                while (Enum.IsDefined(typeof(ID), (ID)(i++)))
                    nbItems++;

                finisedStates = new bool[nbItems];
                for (int j = 0; j < nbItems; j++)
                    finisedStates[j] = true;
            }

            private void KillAll()
            {
                for (ID id = ID.LoadSettingsAndHighScores;
                    Enum.IsDefined(typeof(ID), id); id++)
                {
                    if (id != ID.StartupLoadContent)
                        Kill(id);
                }
            }

            /// <summary>
            /// Runs on the worker when its task ends. It marks the id finished and stops its
            /// thread.
            /// </summary>
            private void callBackFinished_KillOnFinish(int taskId)
            {
                if (!Enum.IsDefined(typeof(ID), (ID)taskId))
                    throw new Exception("big problem, taskId is not correct " + taskId);
                finisedStates[taskId] = true;
                Kill((ID)taskId);
            }
            /// <summary>
            /// Clears savingInProgress before marking the id finished.
            /// </summary>
            private void callBackFinished_NotifyEndSaving_KillOnFinish(int taskId)
            {
                gameCallBacks.SavingFinished(taskId);
                callBackFinished_KillOnFinish(taskId);
            }

            private void Kill(ID id)
            {
                // inAnotherThread is false here, so every case calls Kill and never
                // KillImmediately.
                bool inAnotherThread = false;
                switch (id)
                {
                    case ID.LoadSettingsAndHighScores:
                        if (inAnotherThread)
                            ThreadLoadSettingsAndHighScores.KillImmediately();
                        else
                            ThreadLoadSettingsAndHighScores.Kill();
                        break;
                    case ID.LoadCountryFlag:
                        if (inAnotherThread)
                            ThreadLoadCountryFlag.KillImmediately();
                        else
                            ThreadLoadCountryFlag.Kill();
                        break;
                    case ID.SaveSettings:
                        if (inAnotherThread)
                            ThreadSaveSettings.KillImmediately();
                        else
                            ThreadSaveSettings.Kill();
                        break;
                    case ID.SaveHighScores:
                        if (inAnotherThread)
                            ThreadSaveHighScores.KillImmediately();
                        else
                            ThreadSaveHighScores.Kill();
                        break;
                    case ID.StartupLoadContent:
                        if (inAnotherThread)
                            ThreadStartupLoadContent.KillImmediately();
                        else
                            ThreadStartupLoadContent.Kill();
                        break;
                    default:
                        throw new Exception("todo : implement kill thread id " + id);
                }
            }
        } // end class BackgroundLaunch

        /// <summary>
        /// Loads three sounds and plays them at fixed volumes with no pitch or pan change.
        /// </summary>
        public class GeoAudio
        {
            private const string contentDir = "audio/";
            private const string nameTada = "tada";
            private const string nameClick = "click";
            private const string nameClickReverse = "click-reverse";
            private SoundEffect tada;
            private SoundEffect click;
            private SoundEffect clickReverse;

            public void Initialize(ContentManager content)
            {
                tada = content.Load<SoundEffect>(contentDir + nameTada);
                click = content.Load<SoundEffect>(contentDir + nameClick);
                clickReverse = content.Load<SoundEffect>(contentDir + nameClickReverse);
            }
            public void playMenuEnable()
            {
                // Opening a menu uses the same click as the flag drop.
                playClick();
            }
            public void playMenuDisable()
            {
                // Closing a menu plays the reversed click at a quarter of full volume.
                clickReverse.Play(0.25f, 0, 0);
            }
      
            public void playTada()
            {
                // The perfect-answer sound plays at 0.15 volume.
                tada.Play(0.15f, 0, 0);
            }
            public void playClick()
            {
                click.Play(0.25f, 0, 0);
            }
        } // end class geoAudio

        /// <summary>
        /// The numeric value of each member is the step number shown while loading. POST_INIT_VARS
        /// is 1 and TEXTURE_BORDERS_USA is 10, matching the order of StartupLoadContent.
        /// </summary>
        public enum LoadingStatus
        {
            NONE,
            POST_INIT_VARS,
            TEXTURE_MISC,
            UI,
            TEXTURE_BACKGROUND,
            TEXTURE_DAY,
            TEXTURE_BORDERS,
            TEXTURE_NIGHT,
            SHADER_EFFECTS,
            THREE_D_MODEL_FLAG,
            TEXTURE_BORDERS_USA,
            TEST_LOCATION_DATA,
            DONE
        }

        /// <summary>
        /// All the shared game state: the current StateType, the animation ratios and timers for
        /// each phase, the pause and trial flags, the loading progress and the queue of high scores
        /// waiting for a name.
        /// </summary>
        public class State
        {
            /// <summary>
            /// -1 means no quit screen. Otherwise it holds the timer started by EventQuitTrial.
            /// </summary>
            public float QuitTrialTimer = -1.0f;
            public static int QuitTrialValueSec = 8;
            /// <summary>
            /// Stare time before the fly-over, passed to Utils.launchTimer.
            /// </summary>
            public static float timerStareAtChosenLocVALUE = 0.5f;
            /// <summary>
            /// Stare time at the answer after the fly-over, also passed to Utils.launchTimer.
            /// </summary>
            public static int timerStareAtCorrectLocVALUE = 4;
            /// <summary>
            /// Frames for the automatic zoom-out after an answer.
            /// </summary>
            public static int zoomOutAutoNbFrames = 60;

            /// <summary>
            /// Longest fly-over, in frames, before the distance scaling.
            /// </summary>
            public static int moveToCorrectNbFrames_Max = 120;
            public static int moveToCorrectNbFrames_Min = 60;
    
            /// <summary>
            /// Frames the fly-in to a clamped list's start area takes.
            /// </summary>
            public static int choosingMoveToStartPos_NbFrames = 120;

            public StatusContentLoad statusContentLoad = new StatusContentLoad();
            /// <summary>
            /// Set once the four-minute trial offer has been shown, so it is not shown again.
            /// </summary>
            public bool MarketPlaceCalled = false;
            /// <summary>
            /// Set only by the automatic pause on losing focus. Regaining focus undoes that pause
            /// alone.
            /// </summary>
            public bool PauseActivatedBecauseOfNotVisible = false;
            public bool PauseActivatedBecauseOfPadDisconnect = false;
            private Texture2D gamerPic;
            public Texture2D GamerPic {get {return gamerPic;} set {gamerPic = value;}}

            /// <summary>
            /// Raised to ask for the quit screen. State.Update turns it into the screen.
            /// </summary>
            public bool EventQuitTrial;
            /// <summary>
            /// Set when the trial offer was closed without buying. UpdateTrial then starts the
            /// exit.
            /// </summary>
            public bool QuitTrialWithTimeOut;
            public bool QuitTrialDontProposeSecondTime;
      
            /// <summary>
            /// Set by the save tasks and cleared by SavingFinished.
            /// </summary>
            public bool savingInProgress;

            public bool isPaused;

            public State.StateType current;

            private CallBacks callBacks;

            /// <summary>
            /// Timer for the stare after the drop. -1 means not started.
            /// </summary>
            public double timerStareAtChosenLoc;
            /// <summary>
            /// Timer for the stare at the answer. -1 means the first frame after the fly-over has
            /// not run yet.
            /// </summary>
            public double timerStareAtCorrectLoc;

            /// <summary>
            /// 0 to 1 over the pin drop. It drives the user flag's fall.
            /// </summary>
            public float dropRedPinRatio;
            public int dropRedPinNbFrames;

            public float camPosOnChoosing;

            public float zoomOutAutoRatio;

            /// <summary>
            /// 0 to 1 over the fly-over to the answer.
            /// </summary>
            public float moveToCorrectRatio;
            /// <summary>
            /// Frames for this fly-over, from 60 to 120 according to the miss distance.
            /// </summary>
            public int moveToCorrectNbFrames;

            /// <summary>
            /// Camera distance the fly-over ends at.
            /// </summary>
            public float moveFromChosenToCorrectLoc_finalPosX;
            /// <summary>
            /// Estimated miss in miles, set when the pin drops.
            /// </summary>
            public double distanceToCorrectEstimation;
            public float distanceUpToThisFrame;// global distance                
            /// <summary>
            /// Camera distance when the fly-over ended, where the zoom-out starts.
            /// </summary>
            public float camPosXOnSolution;

            /// <summary>
            /// 1 means the fly-in is done or not needed. 0 starts a new fly-in.
            /// </summary>
            public float choosingMoveToStartPos_ratio;
            public LocationData.LocationAnglesDeg choosingMoveToStartPos_beginning;
            public LocationData.LocationAnglesDeg choosingMoveToStartPos_end;
            public float choosingMoveToStartPos_beginning_posX;

            /// <summary>
            /// True during the zoom-out after the stare. It hides the flags, the path and the game
            /// info.
            /// </summary>
            public bool is_moveToCorrectFinishing;

            /// <summary>
            /// Changes go through changeState, which sets the new value before doing the per-state
            /// setup.
            /// </summary>
            public enum StateType
            {
                SPLASH_SCREEN,
                BETWEEN_SESSIONS,
                CHOOSING,
                SOLUTION_DROP_RED_PIN,
                SOLUTION_MOVE_TO_CORRECT,
                END_SESSION,
                NEW_HIGH_SCORE,
                START_LEVEL,
            }

            private bool gamePadIsConnected;
            public bool GamePadConnected
            {
                get
                {
                    return gamePadIsConnected;
                }
                // Reports a disconnect on a true-to-false change and a reconnect on any change to
                // true.
                set
                {
                    if (gamePadIsConnected && !value)
                        callBacks.EventPadDisconnect();
                    if (!gamePadIsConnected)
                        if (value)
                            callBacks.EventPadReconnect();
                    gamePadIsConnected = value;
                }
            }

            public class StatusContentLoad
            {
                /// <summary>
                /// Only moves forward: Init, BackgroundAndDay, Borders, Night, Done.
                /// </summary>
                public enum ID
                {
                    Init,
                    BackgroundAndDay,
                    Borders,
                    Night,
                    Done
                }
                private ID Id;
                public ID id { get { return Id; } }
                /// <summary>
                /// Step whose message the splash is showing.
                /// </summary>
                private LoadingStatus name;
                private ID PreviousId;
                public ID previousId { get { return PreviousId; } }

                /// <summary>
                /// The load stages only move forward. Night and Done both go to Done and clear the
                /// loading message.
                /// </summary>
                public void Next()
                {
                    PreviousId = Id;
                    switch (Id)
                    {
                        case ID.Init:
                            Id = ID.BackgroundAndDay;
                            break;
                        case ID.BackgroundAndDay: // texture load states
                            Id = ID.Borders;
                            break;
                        case ID.Borders:
                            Id = ID.Night;
                            break;
                        case ID.Night:
                        case ID.Done:
                            Id = ID.Done;
                            UpdateName(LoadingStatus.DONE);
                            break;
                    }
                }
                public void UpdateName(LoadingStatus status)
                {
                    name = status;
                }
                public string Name(Localization.LangID lang)
                {
                    if (name == LoadingStatus.DONE)
                        return "";

                    // The loading step number comes from LoadingStatus's numeric value, shown out
                    // of 10.
                    string nbItemsLoaded = ((int)name) + " / 10";
          
                    switch (lang)
                    {
                        case Localization.LangID.French:
                            return "CHARGEMENT " + nbItemsLoaded;
                        case Localization.LangID.German:
                            return "LÄDT " + nbItemsLoaded;
                        case Localization.LangID.Japanese:
                            return "読み込み中 " + nbItemsLoaded;
                        case Localization.LangID.Spanish:
                            return "CARGANDO " + nbItemsLoaded;
                        case Localization.LangID.English:
                            {
                                string returnVal = "LOADING ";
                                switch (name)
                                {
                                    case LoadingStatus.NONE:
                                    case LoadingStatus.DONE:
                                        return "";
                                    case LoadingStatus.POST_INIT_VARS:
                                        returnVal += "Systems ";
                                        break;
                                    case LoadingStatus.UI:
                                        returnVal += "UI ";
                                        break;
                                    case LoadingStatus.TEXTURE_BACKGROUND:
                                        returnVal += "Background ";
                                        break;
                                    case LoadingStatus.TEXTURE_DAY:
                                        returnVal += "Photos Day ";
                                        break;
                                    case LoadingStatus.TEXTURE_BORDERS:
                                        returnVal += "Borders World ";
                                        break;
                                    case LoadingStatus.TEXTURE_NIGHT:
                                        returnVal += "Photos Night ";
                                        break;
                                    case LoadingStatus.SHADER_EFFECTS:
                                        returnVal += "Shader Effects ";
                                        break;
                                    case LoadingStatus.THREE_D_MODEL_FLAG:
                                        returnVal += "Flags ";
                                        break;
                                    case LoadingStatus.TEXTURE_MISC:
                                        returnVal += "Small Textures ";
                                        break;
                                    case LoadingStatus.TEXTURE_BORDERS_USA:
                                        returnVal += "Borders USA ";
                                        break;
                                    case LoadingStatus.TEST_LOCATION_DATA:
                                        returnVal += "Location Data ";
                                        break;
                                    default:
                                        throw new Exception("loading status unknown : " + name);
                                }
                                return returnVal + nbItemsLoaded;
                            }
                        default:
                            throw new Exception("lang unknown : " + lang);
                    }
                }
                /// <summary>
                /// True once the background and day skin steps have run.
                /// </summary>
                public bool availableBackgroundAndDay { get { return id >= ID.BackgroundAndDay; } }
                public bool availableBorders { get { return id >= ID.Borders; } }
                public bool availableNight { get { return id >= ID.Night; } }
                /// <summary>
                /// True only after the last Next. Until then Update and Draw show only the splash.
                /// </summary>
                public bool availableAll { get { return id == ID.Done; } }
            }
            /// <summary>
            /// Scores from this run of sessions that rank in their table, waiting for the player's
            /// name.
            /// </summary>
            public List<HighScoreInTheseSessions> highScoresInTheseSessions = new List<HighScoreInTheseSessions>();
            /// <summary>
            /// The table the main menu opens on next, or the undefined value when there is none.
            /// </summary>
            public UserData.HighScores.HSList.ID highScoreListToShow;
            public class HighScoreInTheseSessions
            {
                public bool isChallenge;
                public LocationData.ListID notChallengeListID;
                public int score;
                public double averageAccuracyMiles;
                public float averageSpeedMilliSec;
                public HighScoreInTheseSessions(LocationData.ListID notChallengeListID, int score, double averageAccuracyMiles, float averageSpeedMilliSec)
                {
                    this.isChallenge = false;
                    this.notChallengeListID = notChallengeListID;
                    this.score = score;
                    this.averageAccuracyMiles = averageAccuracyMiles;
                    this.averageSpeedMilliSec = averageSpeedMilliSec;
                }
                /// <summary>
                /// The challenge form stores the undefined list id, which findHSList ignores for
                /// challenge lookups.
                /// </summary>
                public HighScoreInTheseSessions(int score, double averageAccuracyMiles, float averageSpeedMilliSec)
                {
                    this.isChallenge = true;
                    this.notChallengeListID = (LocationData.ListID)(Utils.Undefined.syst);
                    this.score = score;
                    this.averageAccuracyMiles = averageAccuracyMiles;
                    this.averageSpeedMilliSec = averageSpeedMilliSec;
                }
            }
            public void HighScoresInTheseSessionsClear()
            {
                highScoresInTheseSessions.Clear();
            }
            public void HighScoreInTheseSessionsRemember(bool isChallenge, LocationData.ListID notChallengeListID, int score, double averageAccuracyMiles, float averageSpeedMilliSec)
            {
                // Picks the constructor by isChallenge, so challenge entries always carry the
                // undefined list id.
                highScoresInTheseSessions.Add(isChallenge ? new HighScoreInTheseSessions(score, averageAccuracyMiles, averageSpeedMilliSec) :
                    new HighScoreInTheseSessions(notChallengeListID, score, averageAccuracyMiles, averageSpeedMilliSec));                
            }
            /// <summary>
            /// True when at least one score is waiting for a name.
            /// </summary>
            public bool AnyHighScoreInTheseSessions { get { return highScoresInTheseSessions.Count != 0; } }

            public void Initialize()
            {
                this.current = State.StateType.SPLASH_SCREEN;
                // The stare timer starts as not running.
                timerStareAtChosenLoc = -1;
                isPaused = false;
                savingInProgress = false;
            }

            public State(CallBacks callBacks)
            {
                // Keeps the callbacks for the pad events and the quit screen.
                this.callBacks = callBacks;
            }

            public void Update(GameTime gameTime)
            {
                // The quit-trial request is raised from other threads and callbacks, and turned
                // into the quit screen here on the game's update pass, where a GameTime is
                // available.
                if (EventQuitTrial)
                {
                    EventQuitTrial = false;
                    callBacks.EventQuitTrial(gameTime);
                }
            }
        } // end state
    } // end class GeoGame
}
