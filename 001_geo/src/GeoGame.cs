/*
 * Runs a globe-guessing game on XNA. The player turns and zooms a 3D earth to put a sight over a
 * named place. The game then drops a flag, flies the camera to the true location while drawing a
 * path, and scores both speed and distance. GeoGame owns every subsystem as a nested class and
 * drives them through a State.StateType machine: Update advances it each frame, and only
 * changeState switches it, doing each state's one-off setup. Startup content loads on a background
 * thread in the order set by CallBacks.StartupLoadContent, and Update and Draw check
 * State.StatusContentLoad to decide how much they may touch. CallBacks lets screens, threads and
 * input reach game state, while Session, UserData and ChallengeMode hold scoring, saved data and
 * level progression.
 */
using geo;
using geo.Location;
using geo.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace geo
{
    /// <summary>
    /// Top-level game object. Nested classes keep a reference either to it or to its CallBacks and
    /// read its fields directly. The order in which Initialize and InitializePost create those
    /// fields therefore decides which members are safe to use at each point of startup.
    /// </summary>
    public class GeoGame : Game
    {
        //static members.
        static string GameName = "Globe Clicker";
        /// <summary>
        /// Fixed orientation applied first in UpdateMatrixWorld: -90° about X, then 90° about Y.
        /// The player's longitude and latitude turns are multiplied in after it.
        /// </summary>
        public static Matrix matrixBase = Matrix.Identity * Matrix.CreateRotationX(MathHelper.ToRadians(-90f)) * Matrix.CreateRotationY(MathHelper.ToRadians(90f));
        /// <summary>
        /// Root folder for Content loads. Each flag's private ContentManager also gets it, so
        /// per-flag loaders resolve the same relative paths as the shared Content.
        /// </summary>
        public static string loadingContentRootDirName = "Content\\";

        // const
        public static float ConstantDistanceMaxMilesBeforeCheminIsRed = 6000f;
        /// <summary>
        /// Answer time span over which the speed ratio climbs from 0 to 1. Score.speedRatio starts
        /// this span only after the speedMinimumMillisec grace period.
        /// </summary>
        public static float ConstantTimeMaxMilliSecondsBeforeTimeIsRed = 8000f;
        /// <summary>
        /// Mean earth circumference in miles. Divided by 360 it turns degrees into miles, about
        /// 69.1 miles per degree. changeState also divides by it to scale the camera distance after
        /// an answer.
        /// </summary>
        static float ConstantCircumferenceMeanMiles = 24880.615f;
        /// <summary>
        /// Answers closer than this many miles count as perfect and get Score.PointsPerfect instead
        /// of the sliding accuracy scale.
        /// </summary>
        public static double ConstantDistancePerfectMiles = 40d;
        /// <summary>
        /// Default number of questions per session. Session.Score.MaxQuestions is initialised from
        /// it.
        /// </summary>
        public static int ConstantMaxQuestionsDefault = 8;

        /// <summary>
        /// Pairs a loaded Model with the opacity that DrawModel copies into every BasicEffect
        /// before drawing. Planets lowers and raises Alpha during skin cross-fades.
        /// </summary>
        public class ModelAlpha
        {
            public float Alpha;
            public Model model;
            public ModelAlpha()
            {
                // Fully opaque until a transition changes it.
                Alpha = 1f;
            }
        }

        /// <summary>
        /// Facade handed to nested objects, menus and background threads so they can read or change
        /// game state without holding GeoGame itself. Several members are run by BackgroundLaunch
        /// worker threads rather than the main loop.
        /// </summary>
        public class CallBacks
        {
            public GeoGame game;
            public CallBacks(GeoGame game)
            {
                this.game = game;
            }

            /// <summary>
            /// Exposes the StatusContentLoad instance held in State. Names and steps set here by
            /// the startup thread are therefore the ones the splash screen draws on the main
            /// thread.
            /// </summary>
            public State.StatusContentLoad statusContentLoad
            {
                get
                {
                    return game.state.statusContentLoad;
                }
                set
                {
                    game.state.statusContentLoad = value;
                }
            }
            /// <summary>
            /// Maps a high score list to the question list it is played from. The challenge list
            /// has no single question list, so it returns -1 cast to ListID. Any value without a
            /// case throws.
            /// </summary>
            public geo.Location.LocationData.ListID HighScoreListID_to_QuestionListID(UserData.HighScores.HSList.ID highScoreListID)
            {
                switch (highScoreListID)
                {
                    case UserData.HighScores.HSList.ID.Africa: return geo.Location.LocationData.ListID.AFRICA;
                    case UserData.HighScores.HSList.ID.Asia: return geo.Location.LocationData.ListID.ASIA;
                    case UserData.HighScores.HSList.ID.Capitals: return geo.Location.LocationData.ListID.CAPITALS;
                    case UserData.HighScores.HSList.ID.Challenge: return (geo.Location.LocationData.ListID)(-1);
                    case UserData.HighScores.HSList.ID.BigCities: return geo.Location.LocationData.ListID.BIG_CITIES;
                    case UserData.HighScores.HSList.ID.Europe: return geo.Location.LocationData.ListID.EUROPA;
                    case UserData.HighScores.HSList.ID.NorthAmerica: return geo.Location.LocationData.ListID.NORTH_AMERICA;
                    case UserData.HighScores.HSList.ID.Oceania: return geo.Location.LocationData.ListID.OCEANIA;
                    case UserData.HighScores.HSList.ID.SouthAmerica: return geo.Location.LocationData.ListID.SOUTH_AMERICA;
                    case UserData.HighScores.HSList.ID.USA: return geo.Location.LocationData.ListID.USA;
                    case UserData.HighScores.HSList.ID.WorldHeritage: return geo.Location.LocationData.ListID.UNESCO;
                }
                // Reached only for a value outside the enum, such as an ID cast from a bad
                // integer.
                throw new System.Exception("high score id unknown " + highScoreListID);
            }

            public void Trace(string s)
            {
            }

            /// <summary>
            /// Runs on the StartupLoadContent background thread. Each step sets its name for the
            /// splash screen, then loads. POST_INIT_VARS must come first because it creates the
            /// objects that later steps fill. Next is called four times, after the day texture,
            /// nation borders, night texture and USA borders. This moves the status Init →
            /// BackgroundAndDay → Borders → Night → Done, which is what Update, Draw and Input wait
            /// on.
            /// </summary>
            public void StartupLoadContent()
            {
                statusContentLoad.name = "Init Systems";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.POST_INIT_VARS);

                // Loads the blank and sight textures. The UI step below builds the menu from
                // texBlank, so this step has to run before it.
                statusContentLoad.name = "Load Small Textures";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.TEXTURE_MISC);

                statusContentLoad.name = "Load UI";
                Trace(statusContentLoad.name);
                // Creates the ScreenManager. Update reads menu as soon as
                // availableBackgroundAndDay is true, and that status is reached only after the
                // next two steps, so the menu exists by then.
                game.LoadContentStepByStep(LoadingStatus.UI);

                statusContentLoad.name = "Load Background";
                Trace(statusContentLoad.name);
                // Loads the background image and immediately computes its rectangles from the
                // current rotation. Background.render draws only those rectangles, so they must
                // exist before the first frame that draws it.
                game.LoadContentStepByStep(LoadingStatus.TEXTURE_BACKGROUND);

                statusContentLoad.name = "Load Texture Day";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.TEXTURE_DAY);
                // First Next: Init to BackgroundAndDay. From here Update stops returning early and
                // Draw starts drawing the background and globe.
                statusContentLoad.Next();

                statusContentLoad.name = "Load Borders Nations";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.TEXTURE_BORDERS);
                // Borders become available, so Draw stops forbidding border rendering.
                statusContentLoad.Next();

                statusContentLoad.name = "Load Texture Night";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.TEXTURE_NIGHT);
                // Night skin available: Intro may now cycle skins every 900 frames.
                statusContentLoad.Next();

                statusContentLoad.name = "Load Shader Effects";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.SHADER_EFFECTS);

                statusContentLoad.name = "Load Flags";
                Trace(statusContentLoad.name);
                // Needs locData from POST_INIT_VARS to size the flag texture table.
                game.LoadContentStepByStep(LoadingStatus.THREE_D_MODEL_FLAG);


                statusContentLoad.name = "Load Location Data";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.TEST_LOCATION_DATA);

                statusContentLoad.name = "Load Borders USA";
                Trace(statusContentLoad.name);
                game.LoadContentStepByStep(LoadingStatus.TEXTURE_BORDERS_USA);
                // Fourth Next reaches Done. availableAll becomes true, which unblocks Input.Update
                // and the gameplay parts of Update and Draw.
                statusContentLoad.Next();

                // An empty name makes SplashScreen.render skip the loading message.
                statusContentLoad.name = "";
            }

            /// <summary>
            /// Runs on the SaveHighScores thread. savingInProgress makes Update show the saving
            /// screen and makes further save launches skip. SavingFinished clears it again.
            /// </summary>
            public void SaveHighScores()
            {
                game.state.savingInProgress = true;
                game.userData.highScores.SaveToDrive();
            }

            /// <summary>
            /// Completion callback shared by both save threads. taskId is not used to tell them
            /// apart.
            /// </summary>
            public void SavingFinished(int taskId)
            {
                game.state.savingInProgress = false;
            }

            public bool SavingInProgress
            {
                get
                {
                    return game.state.savingInProgress;
                }
            }

            /// <summary>
            /// Goes straight back between sessions. END_SESSION is skipped, so nothing is checked
            /// against the high score lists.
            /// </summary>
            public void CancelSession(GameTime gameTime)
            {
                game.changeState(geo.GeoGame.State.StateType.BETWEEN_SESSIONS, gameTime);
            }

            /// <summary>
            /// Passes -1 in place of a task ID to ExitProcedureEnd, so the game exits during this
            /// same call.
            /// </summary>
            public void ExitProcedureStart()
            {
                game.backgroundLaunch.ExitCleanup();
                ExitProcedureEnd(-1);
            }
            /// <summary>
            /// Launch throws if a SaveSettings task is still marked unfinished.
            /// </summary>
            public void backgroundLaunchSaveSettings()
            {
                game.backgroundLaunch.Launch(BackgroundLaunch.ID.SaveSettings);
            }
            public bool SettingsRequireSaving
            {
                get
                {
                    return game.userData.settings.RequireSaving;
                }
                set
                {
                    game.userData.settings.RequireSaving = value;
                }
            }
            /// <summary>
            /// Sets savingInProgress before writing so the saving screen appears.
            /// Settings.SaveToDrive itself clears RequireSaving.
            /// </summary>
            public void SaveUserSettings()
            {
                game.state.savingInProgress = true;
                game.userData.settings.SaveToDrive();
            }
            public void ExitProcedureEnd(int taskId)
            {
                game.Exit();
            }
            /// <summary>
            /// Runs on the LoadCountryFlag thread. It reads locationToFind, which changeState sets
            /// just before launching this task. It loads the texture through the flag's own
            /// ContentManager.
            /// </summary>
            public void LoadCountryFlag()
            { game.flags.loadCountryFlagTexture(game.Content, "misc-textures\\flags\\" + game.locationToFind.flagName, game.locationToFind.flagIndex, game.draw.device.GraphicsDevice, game.WIDTH, game.HEIGHT); }
            private void LoadUserSettings()
            { game.userData.settings.LoadFromDisk(); }
            private void LoadHighScores()
            { game.userData.highScores.LoadFromDisk(); }
            /// <summary>
            /// Runs on the LoadSettingsAndHighScores thread. Both loaders catch their own
            /// exceptions, so a missing or unreadable save keeps the defaults set in
            /// UserData.Initialize.
            /// </summary>
            public void LoadSettingsAndHighScores()
            {
                LoadUserSettings();
                LoadHighScores();
            }
            public void debugMenuSwitchOnOff()
            {
            }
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
            /// Progress of the fly-to-correct animation, from 0 to 1.
            /// </summary>
            public float MoveToCorrectRatio { get { return game.state.moveToCorrectRatio; } }

            public string ListName(LocationData.ListID listID)
            {
                return game.locData.ListName(listID);
            }

            /// <summary>
            /// Flips the pause flag and the pause menu together so the two stay in step. It is
            /// ignored while the exit screen is up and between sessions, where no session runs.
            /// </summary>
            public void SwitchPause()
            {
                if (game.menu.IsExitScreenActive)
                {
                    return;
                }
                if (game.state.current == State.StateType.BETWEEN_SESSIONS)
                {
                    return;
                }
                game.state.isPaused = !game.state.isPaused;
                game.menu.SwitchPauseMenu();
            }

            public bool IsPaused
            {
                get
                {
                    return game.state.isPaused;
                }
            }

            /// <summary>
            /// True while Planets is cross-fading skins, that is while transitionRatio is below 1.
            /// </summary>
            public bool isSkinSwitchOccuring
            {
                get
                {
                    return game.planets.transitionRatio < 1;
                }
            }

            /// <summary>
            /// callBacks from game.
            /// </summary>////

            public bool IntroShouldDrawGameName
            {
                // The game name logo shows on the splash screen and between sessions while no menu
                // is open. It is hidden in every other state.
                get
                {
                    switch (game.state.current)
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
            /// Called each frame while the splash logo slides toward its intro place. It rebuilds
            /// the intro overlay around the logo's current rectangle. It enables the intro screen
            /// once, if the logo should be drawn and that screen is still hidden.
            /// </summary>
            public void UpdateOverlayIntro(Rectangle r)
            {
                game.menu.introScreen.overlay.Initialize(r, game.menu.introScreen);

                if (this.IntroShouldDrawGameName)
                {
                    if (game.menu.introScreen.ScreenState == geo.UI.ScreenManager.ScreenState.Hidden)
                    {
                        game.menu.introScreen.Enable();
                    }
                }
            }
            /// <summary>
            /// Called when the player leaves the end-of-session screen. If END_SESSION remembered
            /// any qualifying score, the end screen closes and the name keyboard opens. Otherwise
            /// play returns between sessions.
            /// </summary>
            public void EndSessions(GameTime gameTime)
            {
                //transition phase.
                if (this.game.state.AnyHighScoreInTheseSessions)
                {//end of session with achievement of a high score
                    game.menu.endSessionScreen.DisableIfNecessary();

                    //activation of keyboard screen.
                    this.game.changeState(State.StateType.NEW_HIGH_SCORE, gameTime);
                }
                else
                {//nominal end of session :
                    this.game.changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
                }
            }

            /// <summary>
            /// Starts a session or a challenge from the menu. A normal session switches to the
            /// chosen list, resets Session with pointsNeeded -1 (not a challenge) and goes straight
            /// to CHOOSING. A challenge resets ChallengeMode and goes through START_LEVEL, whose
            /// setup loads the first level.
            /// </summary>
            public void NewSessions(GameTime gameTime, geo.GeoGame.LaunchInfo launchInfo)
            {
                // -1 means no list to show. Update's BETWEEN_SESSIONS case then follows the
                // save-device steps instead of reopening a high score list.
                this.game.state.highScoreListToShow = (geo.GeoGame.UserData.HighScores.HSList.ID)(-1);

                // Unpausing through SwitchPause also closes the pause menu, so ExitMenu is needed
                // only when the game was not paused.
                if (this.game.state.isPaused)
                {
                    SwitchPause();
                }
                else
                {
                    if (this.game.menu.GlobalMenuSwitch)
                    {
                        this.game.menu.ExitMenu();
                    }
                }

                this.game.state.HighScoresInTheseSessionsClear();

                this.game.launchInfo = launchInfo;
                if (!this.game.launchInfo.isChallenge)
                {
                    this.game.locData.switchList((int)launchInfo.listID);
                    this.game.session.reset(this.game.locData.CurrentClamp, -1, launchInfo.listID, -1);
                    this.game.menu.scoreScreen.Initialize(launchInfo.listID, false);
                    this.game.changeState(State.StateType.CHOOSING, gameTime);
                }
                else
                {//challenge mode
                    // Zeroes the challenge totals kept in the shared Session.Score before level
                    // one.
                    this.game.challengeMode.reset(this.game.session.score);
                    this.game.changeState(State.StateType.START_LEVEL, gameTime);
                }
            }
            /// <summary>
            /// Called on entering START_LEVEL. It copies the current ChallengeMode step (points
            /// needed, list, borders, skin) into launchInfo and resets Session for it. It then
            /// advances ChallengeMode and LevelNumber so the next call loads the following level.
            /// Example: the first call after reset uses 5000 points, CAPITALS, borders on and the
            /// day skin; the second uses 5200 points, BIG_CITIES and the night skin.
            /// </summary>
            public void challengeLoadAndIncrement()
            {
                game.launchInfo.PointsNeeded = game.challengeMode.ScoreMin;

                game.launchInfo.listID = game.challengeMode.Current;
                this.game.locData.switchList((int)game.launchInfo.listID);
                // PointsNeeded here is ScoreMin, never -1. Session therefore treats this as a
                // challenge level and keeps the level number for the challenge averages.
                this.game.session.reset(this.game.locData.CurrentClamp, game.launchInfo.PointsNeeded, game.launchInfo.listID, game.launchInfo.LevelNumber);
                this.game.menu.scoreScreen.Initialize(game.launchInfo.listID, true);

                game.launchInfo.Borders = game.challengeMode.Borders;
                game.launchInfo.skinID = game.challengeMode.SkinID;

                game.challengeMode.Next();
                game.launchInfo.LevelNumber++;
            }
            /// <summary>
            /// Game info is hidden whenever a menu is open. In CHOOSING it shows only once input is
            /// allowed, so not during the move to the list's start position or a skin change. In
            /// the fly-to-correct state it hides as soon as the final zoom out begins.
            /// </summary>
            public bool shouldGameInfoBeDrawn(GameTime gameTime)
            {
                if (game.menu.GlobalMenuSwitch)
                {
                    return false;
                }
                switch (game.state.current)
                {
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

                    default:
                        return false;
                }
            }
            public bool isStateMoveToCorrect
            {
                get
                {
                    return game.state.current == State.StateType.SOLUTION_MOVE_TO_CORRECT;
                }
            }
            public float moveToCorrectRatio
            {
                get
                {
                    return game.state.moveToCorrectRatio;
                }
            }
            /// <summary>
            /// Direction computed by DirectionDeplacement when the red pin drops.
            /// </summary>
            public bool isDirectionToEast
            {
                get
                {
                    return game.directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East;
                }
            }
            /// <summary>
            /// Menu-controlled opacity for gameplay items. UIclass multiplies the sight's alpha by
            /// it.
            /// </summary>
            public float gameplayItemsAlpha()
            {
                return game.menu.gameplayItemsAlpha();
            }

            public void debugSwitchSkin()
            { game.planets.debugSwitchSkin(game.background); }
            /// <summary>
            /// Raised by the State.GamePadConnected setter when the chosen pad goes from connected
            /// to disconnected. It pauses only if a session is running and the game is not already
            /// paused. It records that it paused, so EventPadReconnect undoes only its own pause.
            /// </summary>
            public void EventPadDisconnect()
            {
                game.menu.padDisconnect.Enable();

                if (game.state.current != State.StateType.BETWEEN_SESSIONS && !game.state.isPaused)
                {
                    game.state.PauseActivatedBecauseOfPadDisconnect = true;
                    SwitchPause();//you pause only if needed.
                }
            }
            /// <summary>
            /// The disconnect notice is hidden on every reconnect, whether or not the disconnect
            /// paused the game.
            /// </summary>
            public void EventPadReconnect()
            {
                game.menu.padDisconnect.Disable();

                //restore correct state as when pad is disconnected.
                if (game.state.PauseActivatedBecauseOfPadDisconnect)
                {
                    // Only unpauses if EventPadDisconnect paused.
                    game.state.PauseActivatedBecauseOfPadDisconnect = false;
                    SwitchPause();
                }
            }
            public string CurrentPlayerIndexString
            {
                get
                {
                    return game.input.PlayerIndexString;
                }
            }
            /// <summary>
            /// One-based pad number: PlayerIndex.One, whose value is 0, gives "1".
            /// </summary>
            public string CurrentPlayerIndexNumber
            {
                get
                {
                    return ((int)game.input.PlayerIndex + 1).ToString();
                }
            }
            /// <summary>
            /// Reflects the last connection state reported by Input.padGetState for the chosen pad.
            /// </summary>
            public bool IsPadConnected
            {
                get
                {
                    return game.state.GamePadConnected;
                }
            }
            /// <summary>
            /// Enum name of the chosen unit, either Kms or Miles.
            /// </summary>
            public string unitsString
            {
                get
                {
                    return game.userData.settings.units.ToString();
                }
            }
            public State.StateType currentState
            {
                get
                {
                    return game.state.current;
                }
            }

        }//End of nested class CallBacks

        /// <summary>
        /// Converts between the globe's two rotation angles and (latitude, longitude) angles in
        /// degrees.
        /// </summary>
        class View
        {
            GeoGame game;
            public View(GeoGame game)
            {
                this.game = game;
            }
            /// <summary>
            /// Goes through LocationData's conversion so the lat/long values match the angle
            /// convention Rotation uses.
            /// </summary>
            public void setCurrentViewLatLong(LocationData.LocationLatLong loc)
            {
                setCurrentViewAnglesDeg(LocationData.convertLatLongToAnglesDeg(loc));
            }
            /// <summary>
            /// Moves the globe to the given angles. The deltas are negated because rotateUpDown and
            /// rotateRightLeft subtract their argument: rotateY - (-(newY - rotateY)) = newY. The
            /// move still passes Rotation's checks, so latitude is capped at ±MaxRotationZDegres.
            /// An axis stays unchanged if its result would fall outside the current list's clamp.
            /// </summary>
            public void setCurrentViewAnglesDeg(LocationData.LocationAnglesDeg locAnglesDeg)
            {
                float newZ = MathHelper.ToRadians(locAnglesDeg.angleLat);
                float newY = MathHelper.ToRadians(locAnglesDeg.angleLong);
                float deltaY;
                float deltaZ;

                deltaY = -(newY - game.rotation.rotateYradians);
                deltaZ = -(newZ - game.rotation.rotateZradians);

                game.rotation.rotateUpDown(deltaZ);
                game.rotation.rotateRightLeft(deltaY);
            }
            /// <summary>
            /// Current view as (latitude, longitude) in degrees. The Z rotation is latitude and the
            /// Y rotation is longitude.
            /// </summary>
            public LocationData.LocationAnglesDeg getCurrent()
            {
                return new LocationData.LocationAnglesDeg(MathHelper.ToDegrees(game.rotation.rotateZradians),
                                                                    MathHelper.ToDegrees(game.rotation.rotateYradians));
            }
        }//end of nested class View.

        /// <summary>
        /// Question count, timing and scoring for one session or challenge level. Each question
        /// runs startChoosing (timer starts), update every frame, stopChoosing (time recorded) and
        /// stopCountingAccuracy (distance recorded, totals summed). reset must run before the first
        /// question because it creates previousLocations.
        /// </summary>
        public class Session
        {
            /// <summary>
            /// Scoring values read by the session screens. Speed points fall from MaxPointsTime to
            /// 0 as answer time grows. Accuracy points fall from MaxPointsAccuracy to 0 as distance
            /// approaches maxMiles, with a flat bonus under the perfect distance.
            /// </summary>
            public class Score
            {
                public static int MaxPointsTime = 300;
                public static int MaxPointsAccuracy = 1000;
                /// <summary>
                /// 1500: the accuracy points for a perfect answer, half again the normal maximum.
                /// </summary>
                public static int PointsPerfect = MaxPointsAccuracy + MaxPointsAccuracy / 2;
                /// <summary>
                /// Upper clamp for the challenge total.
                /// </summary>
                public static int MaxMax = 999999999; //999 999 999
                /// <summary>
                /// Answers within two seconds lose no speed points.
                /// </summary>
                public static float speedMinimumMillisec = 2000;
                /// <summary>
                /// reset sizes previousLocations from this value, so any change must be made before
                /// reset.
                /// </summary>
                public static int MaxQuestions = ConstantMaxQuestionsDefault;

                /// <summary>
                /// Distance in miles at which accuracy points reach zero. reset recomputes it from
                /// the list's clamp.
                /// </summary>
                public float maxMiles;
                UserData userData;

                //accuracy members.
                public double averageAccuracy;
                /// <summary>
                /// Distance in miles for the current answer. During the fly-to animation, update
                /// copies the distance travelled so far into it every frame.
                /// </summary>
                public double currentAccuracy;
                /// <summary>
                /// 0 means unset. stopCountingAccuracy replaces a zero best or worst with the first
                /// real value.
                /// </summary>
                public double bestAccuracy;
                public double worstAccuracy;
                /// <summary>
                /// Running mean, across challenge levels, of each level's averageAccuracy.
                /// </summary>
                public double averageAccuracyChallenge;
                //speed members.
                public float averageSpeed;
                /// <summary>
                /// Milliseconds spent on the current question. update grows it while the timer runs
                /// and input is allowed, capped at 99900.
                /// </summary>
                public float currentSpeed;
                public float bestSpeed;
                public float worstSpeed;
                public float averageSpeedChallenge;
                //scores.
                /// <summary>
                /// Could be a MACRO.
                /// </summary>
                /// <param name="speed"></param>
                /// <returns></returns>
                public static float speedRatio(float speed)
                {
                    // Maps answer time to a 0..1 penalty. There is no penalty for the first 2000
                    // ms, then it rises linearly over the next 8000 ms. Example: 6000 ms gives
                    // (6000 - 2000) / 8000 = 0.5, so update scores 300 × (1 - 0.5) = 150 speed
                    // points. 10000 ms or more gives 0 points.
                    if (speed < speedMinimumMillisec)
                    {
                        return 0;
                    }
                    else
                    {
                        return Utils.clampRatio((speed - speedMinimumMillisec) / GeoGame.ConstantTimeMaxMilliSecondsBeforeTimeIsRed);
                    }
                }
                /// <summary>
                /// Distance as a fraction of maxMiles, clamped by Utils.clampRatio. On an unclamped
                /// list maxMiles is 6000, so 1500 miles gives 0.25 and 1000 × 0.75 = 750 accuracy
                /// points.
                /// </summary>
                public float accuracyRatio(double acc)
                {
                    return Utils.clampRatio((float)acc / maxMiles);
                }
                public int scoreSpeed;
                public int scoreAccuracy;
                public int totalScoreSpeed;
                public int totalScoreAccuracy;
                /// <summary>
                /// Points still needed to pass a challenge level. startChoosing subtracts each
                /// previous question's points and stops at 0. Normal sessions hold -1.
                /// </summary>
                public int pointsNeeded;
                /// <summary>
                /// Only meaningful in challenges: true while pointsNeeded is still above zero,
                /// meaning the level's target has not been met. Outside challenges pointsNeeded is
                /// -1, so this is false.
                /// </summary>
                public bool Gameover { get { return pointsNeeded > 0; } }
                /// <summary>
                /// Sum of totalScoreAccuracy and totalScoreSpeed, refreshed in
                /// stopCountingAccuracy.
                /// </summary>
                public int totalScoreSession;
                public string totalScoreSessionString
                {
                    get
                    {
                        return Utils.formatIntegerWithSpaces(totalScoreSession);
                    }
                }
                /// <summary>
                /// Running total over all challenge levels, clamped to MaxMax. ChallengeMode.reset
                /// zeroes it.
                /// </summary>
                public int totalScoreChallenge;
                public string totalScoreChallengeString
                {
                    get
                    {
                        return Utils.formatIntegerWithSpaces(totalScoreChallenge);
                    }
                }
                public float final;

                /// <summary>
                /// From miles input to string showed to user.
                /// </summary>
                /// <param name="distance"></param>
                /// <returns></returns>
                public string format(double distance)
                {
                    // Converts a distance in miles into the user's unit, truncates it to an
                    // integer and groups digits with Utils.formatIntegerWithSpaces. Zero returns
                    // an empty string, so unset best and worst values show blank rather than 0.
                    if (distance == 0d)
                    {
                        return "";
                    }
                    if (userData.settings.units == UserData.Settings.Units.Miles)
                    {
                        return Utils.formatIntegerWithSpaces((int)(distance));
                    }
                    if (userData.settings.units == UserData.Settings.Units.Kms)
                    {
                        return Utils.formatIntegerWithSpaces((int)(Utils.MileToKm(distance)));
                    }
                    // Reached only if Units gains a value with no branch here.
                    throw new System.Exception("unknown units " + userData.settings.units);
                }

                public string currentAccuracyString
                {
                    get
                    {
                        return format(currentAccuracy);
                    }
                }
                public string bestAccuracyString
                {
                    get
                    {
                        return format(bestAccuracy);
                    }
                }
                public string worstAccuracyString
                {
                    get
                    {
                        return format(worstAccuracy);
                    }
                }
                public string averageAccuracyString
                {
                    get
                    {
                        return format(averageAccuracy);
                    }
                }
                public string bestSpeedString
                {
                    get
                    {
                        // Milliseconds to seconds with one decimal: 4260 ms shows 4.3.
                        return (bestSpeed / 1000).ToString("0.0");
                    }
                }
                public string worstSpeedString
                {
                    get
                    {
                        return (worstSpeed / 1000).ToString("0.0");
                    }
                }
                public string averageSpeedString
                {
                    get
                    {
                        return (averageSpeed / 1000).ToString("0.0");
                    }
                }

                public Score(UserData userData)
                {
                    this.userData = userData;
                }
            } //end class Score
            public static float coeffHeightLine = 1 / (3f * 10);


            public Score score;
            int currentQuestionNb;
            /// <summary>
            /// Real-time milliseconds at the start of the current question. 0 means no question
            /// timer is running.
            /// </summary>
            double timeOnChoose;
            /// <summary>
            /// Set in reset when pointsNeeded is not -1.
            /// </summary>
            bool isChallenge;
            public geo.Location.LocationData.ListID currentListID;
            int levelNum;
            /// <summary>
            /// Locations asked so far this session, used by hasAlreadyBeenPlayed to avoid repeats.
            /// </summary>
            LocationData.LocationDescription[] previousLocations;
            //only in CHOOSING state.
            public bool isMaxQuestionsReached()
            {
                // True once more than MaxQuestions questions have started, or exactly MaxQuestions
                // have started and the last one has stopped its timer. With 8 questions,
                // stopCountingAccuracy sets timeOnChoose to 0 after the eighth answer. This then
                // turns true, and the game moves to END_SESSION instead of CHOOSING.
                return currentQuestionNb > Score.MaxQuestions || ((currentQuestionNb == Score.MaxQuestions) && !isTimerRunning());
            }
            public bool isTimerRunning()
            {
                return timeOnChoose != 0;
            }

            public void startChoosing(GameTime gameTime, geo.Location.LocationData.LocationDescription locationToFindDescr)
            {
                // In a challenge, the previous question's points are taken off pointsNeeded before
                // this question's scores are reset. On the first question both scores are still 0
                // from reset. Once pointsNeeded reaches 0 it stays there.
                if (isChallenge)
                {
                    if (score.pointsNeeded != 0)
                    {
                        score.pointsNeeded -= score.scoreAccuracy + score.scoreSpeed;
                        if (score.pointsNeeded < 0)
                        {
                            score.pointsNeeded = 0;
                        }
                    }
                }
                // Each question starts at full points, and update lowers them as time and distance
                // grow.
                score.scoreSpeed = Score.MaxPointsTime;
                score.scoreAccuracy = Score.PointsPerfect;
                // This value only marks that the timer runs. currentSpeed is built from elapsed
                // frame times instead.
                timeOnChoose = gameTime.TotalRealTime.TotalMilliseconds;
                score.currentSpeed = 0;
                // Stored at the index before the increment, so the first question sits at 0.
                // changeState picks the location before this call, so its repeat check covers only
                // earlier questions.
                previousLocations[currentQuestionNb] = locationToFindDescr;
                currentQuestionNb++;
                score.currentAccuracy = (double)0;
                // The message reads, for example, 3/8 once the third question starts.
                updateMessageQuestionNB();
            }
            /// <summary>
            /// Called when the player confirms a spot. Throws if no question was started. Folds
            /// currentSpeed into a running mean: with a mean of 4000 ms over two questions and 7000
            /// ms now, (4000 × 2 + 7000) / 3 = 5000 ms.
            /// </summary>
            public void stopChoosing(GameTime gameTime)
            {
                if (currentQuestionNb < 1)
                {
                    throw new System.Exception("Session.stopChoosing() : currentQuestionNb = " + currentQuestionNb);
                }
                if (currentQuestionNb == 1)
                {
                    score.averageSpeed = score.currentSpeed;
                }
                else
                {
                    score.averageSpeed = (score.averageSpeed * (currentQuestionNb - 1) + score.currentSpeed) / ((float)currentQuestionNb);
                }

                // 0 means unset, so the first answer sets both best and worst.
                if (score.bestSpeed == 0 || score.bestSpeed > score.currentSpeed)
                {
                    score.bestSpeed = score.currentSpeed;
                }
                if (score.worstSpeed == 0 || score.worstSpeed < score.currentSpeed)
                {
                    score.worstSpeed = score.currentSpeed;
                }
                // Stops the timer, so update no longer counts time during the solution states.
                timeOnChoose = 0;

                score.totalScoreSpeed += score.scoreSpeed;
            }
            /// <summary>
            /// Called when the fly-to-correct animation ends. It averages distance the same way
            /// stopChoosing averages time, adds this question's accuracy points, and recomputes the
            /// session total.
            /// </summary>
            public void stopCountingAccuracy()
            {
                if (currentQuestionNb < 1)
                {
                    throw new System.Exception("Session.stopCountingAccuracy() : currentQuestionNb = " + currentQuestionNb);
                }
                if (currentQuestionNb == 1)
                {
                    score.averageAccuracy = score.currentAccuracy;
                }
                else
                {
                    score.averageAccuracy = (score.averageAccuracy * (currentQuestionNb - 1) + score.currentAccuracy) / ((double)currentQuestionNb);
                }
                if (score.bestAccuracy == 0 || score.bestAccuracy > score.currentAccuracy)
                {
                    score.bestAccuracy = score.currentAccuracy;
                }
                if (score.worstAccuracy == 0 || score.worstAccuracy < score.currentAccuracy)
                {
                    score.worstAccuracy = score.currentAccuracy;
                }
                score.totalScoreAccuracy += score.scoreAccuracy;
                score.totalScoreSession = score.totalScoreAccuracy + score.totalScoreSpeed;
                // Challenges add both kinds of points of this question to the challenge total. On
                // the level's last question, the level averages are folded into running means
                // across levels, weighted by levelNum. Example for level 3: (old × 2 + this level)
                // / 3.
                if (isChallenge)
                {
                    score.totalScoreChallenge += score.scoreAccuracy + score.scoreSpeed;
                    score.totalScoreChallenge = (int)MathHelper.Clamp(score.totalScoreChallenge, 0, Score.MaxMax);

                    if (currentQuestionNb == Score.MaxQuestions)
                    {
                        score.averageAccuracyChallenge = (score.averageAccuracyChallenge * (levelNum - 1) + score.averageAccuracy) / (double)levelNum;
                        score.averageSpeedChallenge = (score.averageSpeedChallenge * (levelNum - 1) + score.averageSpeed) / (float)levelNum;
                    }
                }
                timeOnChoose = 0;
            }

            public bool isAccuracyLessThanThresholdForPerfect(double a)
            {
                return a < ConstantDistancePerfectMiles;
            }

            private void updateMessageQuestionNB()
            {
                messageQuestionNum = currentQuestionNb + "/" + Score.MaxQuestions;
            }

            public string messageQuestionNum = "";



            /// <summary>
            /// Return true iff the description descr matches one that has already been picked for this particular session.
            /// </summary>
            /// <param name="descr"></param>
            /// <returns></returns>
            public bool hasAlreadyBeenPlayed(LocationData.LocationDescription descr)
            {
                bool ret;
                ret = false;

                // Compares only the slots filled this session, those below currentQuestionNb, and
                // stops at the first match.
                for (int i = 0; (!ret) && (i < currentQuestionNb); i++)
                {
                    ret = LocationData.LocationDescription.Compare(descr, previousLocations[i]);
                }

                return ret;
            }

            /// <summary>
            /// previousLocations stays null until reset runs, so reset must come before
            /// startChoosing.
            /// </summary>
            public Session(UserData userData)
            {
                score = new Score(userData);
                currentQuestionNb = 0;
            }

            /// <summary>
            /// Need to be called after locationDataGetSetup() and Sessions.Score.MaxQuestions updated.
            /// </summary>
            public void reset(LocationData.ClampInfo clampInfo, int pointsNeeded, LocationData.ListID currentListID, int levelNum)
            {
                // Called for each new session or challenge level. pointsNeeded -1 marks a normal
                // session. levelNum is kept only for challenges, where stopCountingAccuracy
                // weights by it.
                this.currentListID = currentListID;
                isChallenge = pointsNeeded != -1;
                if (isChallenge)
                {
                    this.levelNum = levelNum;
                }
                updateMessageQuestionNB();
                currentQuestionNb = 0;
                timeOnChoose = 0;
                score.averageAccuracy = 0;
                score.currentAccuracy = 0;
                score.bestAccuracy = 0;
                score.worstAccuracy = 0;

                score.averageSpeed = 0;
                score.currentSpeed = 0;
                score.bestSpeed = 0;
                score.worstSpeed = 0;

                score.scoreAccuracy = 0;
                score.scoreSpeed = 0;

                score.totalScoreAccuracy = 0;
                score.totalScoreSpeed = 0;
                score.totalScoreSession = 0;

                score.pointsNeeded = pointsNeeded;

                // Shrinks maxMiles for lists restricted to a region, so accuracy points scale with
                // how much of the globe the list covers. Unclamped lists keep all three factors at
                // 1.
                float restrictionLat = 1f;
                float restrictionLong = 1f;
                float restrictionContinents = 1f;
                if (clampInfo.isClamped)
                {
                    // Latitude span inside the reachable ±MaxRotationZDegres band, widened by
                    // Tolerance on both sides, as a fraction of the whole band. Example: latitudes
                    // 25 to 50 give (25 + 2 × Tolerance) / 144.
                    restrictionLat = ((Math.Abs(Math.Min(clampInfo.latMax, Rotation.MaxRotationZDegres) - Math.Max(clampInfo.latMin, -Rotation.MaxRotationZDegres))) + 2 * LocationData.ClampInfo.Tolerance) / (2 * Rotation.MaxRotationZDegres);

                    // Longitude span with the same tolerance, as a fraction of 360. When
                    // isInsideLongitudeRange is false the list lies outside that span, so the
                    // complement is used instead.
                    restrictionLong = ((Math.Abs(clampInfo.longMin - clampInfo.longMax)) + 2 * LocationData.ClampInfo.Tolerance) / (360); ;
                    if (!clampInfo.isInsideLongitudeRange)
                    {
                        restrictionLong = 1.0f - restrictionLong;
                    }
                    // Clamped lists get an extra factor of 6 on top of both fractions.
                    restrictionContinents = 6;
                }
                // Unclamped lists keep 6000 miles. Example: a clamp covering a quarter of the
                // latitude band and a tenth of the longitudes gives 6000 × 0.25 × 0.1 × 6 = 900
                // miles.
                score.maxMiles = ConstantDistanceMaxMilesBeforeCheminIsRed * restrictionLat * restrictionLong * restrictionContinents;
                // A fresh array each reset, one slot per question.
                previousLocations = new LocationData.LocationDescription[Score.MaxQuestions];
            }

            /// <summary>
            /// Called every frame from GeoGame.Update. In CHOOSING it adds frame time to
            /// currentSpeed only while the timer runs, no menu is open and input is allowed, so
            /// time spent paused or moving to the start position does not count. In
            /// SOLUTION_MOVE_TO_CORRECT it rescores accuracy from the distance travelled so far, so
            /// points drop the farther the animation flies.
            /// </summary>
            public void update(GameTime gameTime, State.StateType currentState, bool globalMenuSwitch, Localization locales, double currentDistance, bool isInputAllowed)
            {
                switch (currentState)
                {
                    case State.StateType.CHOOSING:
                        if (isTimerRunning() && !globalMenuSwitch && isInputAllowed)
                        {
                            // ElapsedGameTime.Milliseconds is the whole-millisecond part, so a
                            // 16.67 ms frame adds 16.
                            score.currentSpeed += gameTime.ElapsedGameTime.Milliseconds;
                            score.currentSpeed = MathHelper.Clamp(score.currentSpeed, 0, 99900f);

                            score.scoreSpeed = (int)(Score.MaxPointsTime * (1 - Score.speedRatio(score.currentSpeed)));
                        }
                        break;
                    case State.StateType.SOLUTION_DROP_RED_PIN:
                        break;
                    case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                        score.currentAccuracy = currentDistance;

                        // Under 40 miles the answer gets the 1500-point bonus instead of the
                        // sliding scale.
                        if (isAccuracyLessThanThresholdForPerfect(score.currentAccuracy))
                        {
                            score.scoreAccuracy = Score.PointsPerfect;
                        }
                        else
                        {
                            score.scoreAccuracy = (int)(Score.MaxPointsAccuracy * (1 - score.accuracyRatio(score.currentAccuracy)));
                        }

                        break;
                } //end switch
            }
        } //end of nested class Session.

        /// <summary>
        /// Builds and draws the path shown while the camera flies from the chosen spot to the
        /// correct one. Each update adds a three-vertex cross-section at the screen centre (edge,
        /// middle, edge), stored in globe coordinates, and joins it to the previous one with four
        /// triangles. render moves the points back with the current world matrix.
        /// </summary>
        class Chemin
        {
            public Color cheminFinalColor;
            public Color cheminColorMin;
            /// <summary>
            /// End colour for long misses. reset blends from the skin's start colour toward it by
            /// how far off the answer was.
            /// </summary>
            public static Color cheminColorMax = Color.Red;
            public VertexDeclaration solutionPtrVertexDeclaration;
            public Effect cheminEffect;
            public List<VertexPositionColor> cheminPoints;
            public List<int> cheminIndices;
            /// <summary>
            /// Distance in world units from the centre point to each edge of the path.
            /// </summary>
            public const float cheminWidth = 0.015f;
            /// <summary>
            /// Edges are nearly transparent and the centre strong, so the path fades toward its
            /// sides.
            /// </summary>
            public const float cheminAlphaOut = 0.1f;
            public const float cheminAlphaIn = 0.8f;
            public static PrimitiveType cheminPrimitiveType = PrimitiveType.TriangleList;
            /// <summary>
            /// Number of triangles to draw. render skips drawing while it is 0, which lasts until
            /// two cross-sections exist.
            /// </summary>
            public int cheminPrimitiveNumber;
            public Chemin()
            { }
            /// <summary>
            /// Called when the fly-to-correct state begins. The start colour depends on the skin.
            /// The final colour lies between start and red by the distance ratio, so a ratio of 0.5
            /// is halfway to red.
            /// </summary>
            public void reset(bool isCurrentSkinDark, float distanceRatioToMaxForColor)
            {//result is only used in GeoGame.Draw.
                cheminColorMin = Color.Yellow;
                if (isCurrentSkinDark)
                {
                    cheminColorMin = Color.GreenYellow;
                }
                cheminPrimitiveNumber = 0;
                cheminPoints.Clear();
                cheminIndices.Clear();
                cheminFinalColor = Utils.LerpColor(cheminColorMin, cheminColorMax, distanceRatioToMaxForColor);
            }
            /// <summary>
            /// Called once per frame of the fly-to-correct animation, adding one cross-section per
            /// call.
            /// </summary>
            public void update(float moveToCorrectRatio, DirectionDeplacement directionMoveToCorrect, Matrix matrixWorld)
            {
                Color colorFinal;
                // The path shifts from the start colour toward the final colour as the animation
                // progresses.
                colorFinal = Utils.LerpColor(cheminColorMin, cheminFinalColor, moveToCorrectRatio);

                float alpha;
                alpha = 1;
                // Fades in over ratios 0.01 to 0.15 and out over 0.85 to 0.99, and is invisible
                // outside that range. Example: ratio 0.08 gives (0.08 - 0.01) / 0.14 = 0.5, and
                // ratio 0.92 gives (1 - 0.92 - 0.01) / 0.14 = 0.5.
                if (moveToCorrectRatio > 0.01f && moveToCorrectRatio < 0.15f)
                {
                    alpha = (moveToCorrectRatio - 0.01f) / 0.14f;
                }
                else
                {
                    if (moveToCorrectRatio > 0.85f && moveToCorrectRatio < 0.99f)
                    {
                        alpha = (1f - moveToCorrectRatio - 0.01f) / 0.14f;
                    }
                    else
                    {
                        if (moveToCorrectRatio <= 0.01f || moveToCorrectRatio >= 0.99f)
                        {
                            alpha = 0;
                        }
                    }
                }

                float width;
                width = cheminWidth;

                Vector3 widthDir;
                widthDir = Vector3.Zero;

                // The width axis lies in the screen plane (X = 0). Its Y and Z signs come from the
                // east-west and north-south travel directions. After normalising, each edge sits
                // cheminWidth from the centre.
                widthDir.X = 0;
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East)
                {
                    widthDir.Y = -1;
                }
                else
                {
                    widthDir.Y = +1;
                }

                if (directionMoveToCorrect.directionLat == DirectionDeplacement.NS.North)
                {
                    widthDir.Z = -1;
                }
                else
                {
                    widthDir.Z = +1;
                }
                widthDir = Vector3.Normalize(widthDir);
                widthDir *= width;
                Vector3 pointCentre;
                // A point just above the globe surface (radius plus 0.01) on the +X axis. The
                // camera sits on +X looking at the origin, so this point is at the screen centre.
                pointCentre = new Vector3((Planets.rayonModelWorld + 0.01f), 0, 0);
                Vector3 point1Finale = pointCentre;
                Vector3 pointCentreFinale = pointCentre;
                Vector3 point2Finale = pointCentre;
                point1Finale -= widthDir;
                point2Finale += widthDir;

                //final line points by undoing matrixWorld rotation
                Matrix inversionMatrixWorld;
                // Undoing the current world rotation stores the points in globe coordinates, so
                // they stay pinned to the surface as the globe keeps turning.
                // getCheminPointsTransformed applies the world matrix again at draw time.
                inversionMatrixWorld = Matrix.Invert(matrixWorld);
                point1Finale = Vector3.Transform(point1Finale, inversionMatrixWorld);
                point2Finale = Vector3.Transform(point2Finale, inversionMatrixWorld);
                pointCentreFinale = Vector3.Transform(pointCentreFinale, inversionMatrixWorld);


                //add 3 points.
                cheminPoints.Add(new VertexPositionColor(point1Finale, new Color(colorFinal, cheminAlphaOut * alpha)));
                cheminPoints.Add(new VertexPositionColor(pointCentreFinale, new Color(colorFinal, cheminAlphaIn * alpha)));
                cheminPoints.Add(new VertexPositionColor(point2Finale, new Color(colorFinal, cheminAlphaOut * alpha)));

                // From the second cross-section on, four triangles join the previous triple
                // (Count-6..Count-4) to the new one (Count-3..Count-1). With six points these are
                // (0,3,1), (3,4,1), (1,4,2) and (4,5,2).
                if (cheminPoints.Count >= 6)
                {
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

                if (cheminPoints.Count >= 6)
                {
                    // Four triangles per gap between cross-sections: 6 points give 4 and 9 points
                    // give 8.
                    cheminPrimitiveNumber = (cheminPoints.Count / 3 - 1) * 4;
                }
            }
            /// <summary>
            /// Copies the points and applies the world matrix, leaving the stored globe coordinates
            /// unchanged.
            /// </summary>
            private VertexPositionColor[] getCheminPointsTransformed(Matrix matrixWorld)
            {
                VertexPositionColor[] cheminPointsArray;
                cheminPointsArray = cheminPoints.ToArray();
                for (int i = 0; i < cheminPointsArray.Length; i++)
                {
                    cheminPointsArray[i].Position = Vector3.Transform(cheminPointsArray[i].Position, matrixWorld);
                }
                return cheminPointsArray;
            }
            /// <summary>
            /// Draws nothing until at least one pair of cross-sections exists. WorldViewProj gets
            /// only view × projection, because the world matrix is already applied to the vertices
            /// on the CPU.
            /// </summary>
            public void render(GraphicsDevice device, Matrix cameraViewMatrix, Matrix cameraProjectionMatrix, Matrix matrixWorld)
            {
                if (cheminPrimitiveNumber >= 1)
                {
                    Effect effect;
                    effect = cheminEffect;
                    effect.Parameters["WorldViewProj"].SetValue(cameraViewMatrix * cameraProjectionMatrix);
                    effect.Begin();
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        device.VertexDeclaration = solutionPtrVertexDeclaration;
                        VertexPositionColor[] cheminPointsArray;
                        cheminPointsArray = getCheminPointsTransformed(matrixWorld);
                        // Vertices and indices are copied out of the lists on every pass.
                        device.DrawUserIndexedPrimitives<VertexPositionColor>(cheminPrimitiveType, cheminPointsArray, 0/*vertexOffset*/, cheminPoints.Count/*numVertices*/, cheminIndices.ToArray(), 0/*indexOffset*/, cheminPrimitiveNumber/*primitiveCount*/);
                        pass.End();
                    }
                    effect.End();
                }
            }
        }
        /// <summary>
        /// Holds the graphics device, camera matrices and the camera's X range. The camera always
        /// sits on the +X axis looking at the origin. Zooming moves only its X, between camPosMin
        /// and camPosMax.
        /// </summary>
        public class DrawPerso
        {
            public GraphicsDeviceManager device;
            public SpriteBatch spriteBatch;
            public Lighting lighting;
            public Vector2 LoadingStatusPos;

            const float fieldOfViewDeg = 45.0f;
            public Matrix cameraViewMatrix;
            public Matrix cameraProjectionMatrix = Matrix.Identity;
            /// <summary>
            /// Back buffer width; the height follows the display's aspect ratio.
            /// </summary>
            const int prefferedW = 1280;
            /// <summary>
            /// Farthest camera X when no list clamp applies. camPosMax is set back to it in
            /// InitializePost and whenever a non-clamped list starts.
            /// </summary>
            public static float camPosMaxNoLimit = 14f;
            public static float camPosMin = 7f;
            public static float camPosLowSens = camPosMin;
            public float camPosMax;
            public float camPosRange;
            /// <summary>
            /// Camera X of 10, the target of the automatic zoom out after each answer and of the
            /// move to a list's start position.
            /// </summary>
            public static float camPosXAfterZoomOut = camPosMaxNoLimit - 4f;
            static Vector3 camera3D_LookAt = Vector3.Zero;
            public Vector3 camera3D_Position;
            CullMode previousCullMode;
            bool hasCullModeChanged;
            /// <summary>
            /// Identity means not computed yet. ViewProjMatrixForRoundLine fills it on first read.
            /// </summary>
            Matrix viewProjMatrixForRoundLine = Matrix.Identity;

            /// <summary>
            /// Runs inside GeoGame's constructor, before the device exists, so it only sets
            /// preferences. Example: a 16:9 display gives a 1280 × 720 back buffer.
            /// </summary>
            public DrawPerso(GeoGame game)
            {
                this.device = new GraphicsDeviceManager(game);

                float screenW = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                float screenH = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                float aspectRatio = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.AspectRatio;
                this.lighting = new Lighting();

                device.PreferredBackBufferWidth = prefferedW;
                device.PreferredBackBufferHeight = (int)(prefferedW / aspectRatio);
                device.PreferMultiSampling = true;
            }

            /// <summary>
            /// Needs the device the game has created by now. The loading message is anchored at the
            /// horizontal centre, 93% of the way down the screen.
            /// </summary>
            public void Initialize()
            {
                spriteBatch = new SpriteBatch(device.GraphicsDevice);
                LoadingStatusPos = new Vector2((int)(device.GraphicsDevice.Viewport.Width * 0.5f)
                                          , (int)(device.GraphicsDevice.Viewport.Height * 0.93f));
            }
            /// <summary>
            /// 45° perspective with a 0.1 to 10000 depth range, and the camera at the farthest
            /// allowed X looking at the globe centre. camPosRange must be refreshed after any
            /// change to camPosMax.
            /// </summary>
            public void InitializePost()
            {
                cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                       MathHelper.ToRadians(fieldOfViewDeg),
                       device.GraphicsDevice.Viewport.AspectRatio,
                       0.1f, 10000f);
                camPosMax = camPosMaxNoLimit;

                camera3D_Position = new Vector3(camPosMax, 0, 0);
                cameraViewMatrix = Matrix.CreateLookAt(camera3D_Position, camera3D_LookAt, Vector3.Up);
                updateCamPosRange();
            }
            public void updateMatrixView()
            {
                // Zoom calls this after every camera X change; nothing else rebuilds the view
                // matrix.
                cameraViewMatrix = Matrix.CreateLookAt(camera3D_Position, camera3D_LookAt, Vector3.Up);
            }
            public void updateCamPosRange()
            {
                camPosRange = camPosMax - camPosMin;
            }

            /// <summary>
            /// SpriteBatch drawing earlier in Draw changes sampler and depth states. They are
            /// therefore set again before each 3D pass.
            /// </summary>
            public void prepareFor3D()
            {
                device.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                device.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
                device.GraphicsDevice.RenderState.DepthBufferEnable = true;
            }

            //************
            //
            // Subfunction for drawing the scene.
            //
            //************
            public static void DrawModel(ModelAlpha model, Matrix transform, bool hasLighting, bool isColorCustom, Color color, bool thisModelIsFormatDirectX, Matrix cameraViewMatrix, Matrix cameraProjectionMatrix, Vector3 lightingDirection)
            {
                // Configures every BasicEffect of the model, then draws each mesh. With lighting
                // and no custom colour (Planets' skins), only light 1 is on, in white, with the
                // given direction. With a custom colour (borders), light 1 takes that colour.
                // Without lighting, BasicEffect's default lighting is used. Alpha comes from
                // ModelAlpha and, for custom colours, is multiplied by the colour's alpha, so A =
                // 128 roughly halves it.
                foreach (ModelMesh modelMesh in model.model.Meshes)
                {
                    foreach (BasicEffect currentEffect in modelMesh.Effects)
                    {
                        if (hasLighting)
                        {
                            if (!isColorCustom)
                            {//flags
                                currentEffect.DirectionalLight0.Enabled = false;
                                currentEffect.DirectionalLight2.Enabled = false;

                                currentEffect.DirectionalLight1.Enabled = true;
                                currentEffect.DirectionalLight1.DiffuseColor = Lighting.DiffuseColor;
                                currentEffect.DirectionalLight1.SpecularColor = Lighting.SpecularColor;
                                currentEffect.DirectionalLight1.Direction = lightingDirection;
                                currentEffect.LightingEnabled = true;
                            }
                            else
                            {//world, usa
                                // Light 0 gets values here but stays disabled.
                                currentEffect.DirectionalLight0.Enabled = false;
                                currentEffect.DirectionalLight0.DiffuseColor = Vector3.One;
                                currentEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(-1, 0, 0));
                                currentEffect.DirectionalLight0.SpecularColor = Vector3.One;

                                currentEffect.DirectionalLight1.Enabled = true;
                                currentEffect.DirectionalLight1.DiffuseColor = color.ToVector3();
                                currentEffect.DirectionalLight1.Direction = lightingDirection;
                                currentEffect.DirectionalLight1.SpecularColor = color.ToVector3();
                                currentEffect.LightingEnabled = true;
                            }
                        }
                        else
                        {//background
                            currentEffect.EnableDefaultLighting();
                        }
                        currentEffect.World = transform;
                        currentEffect.Projection = cameraProjectionMatrix;
                        currentEffect.View = cameraViewMatrix;
                        currentEffect.Alpha = model.Alpha;
                        if (hasLighting)
                        {
                            if (isColorCustom)
                            {
                                if (color.A != 255)
                                {
                                    currentEffect.Alpha *= (float)color.A / 255;
                                }
                            }
                        }
                    }
                    modelMesh.Draw();
                }
            }

            /// <summary>
            /// The box grows by 10 pixels per character, so 20 characters give 200 pixels. It sits
            /// at 15% across and 5% down the screen.
            /// </summary>
            public void DrawQuestion(int WIDTH, int HEIGHT, Texture2D bgTexture, SpriteFont font, string str)
            {
                int nbLetters = str.Length;
                Rectangle quest = new Rectangle((int)(WIDTH * 0.15f), (int)(HEIGHT * 0.05f), nbLetters * 10, 30);

                spriteBatch.Draw(bgTexture, quest, new Color(Color.White, 0.8f));
                spriteBatch.DrawString(font, str, new Vector2(quest.X + 10, quest.Y + 3), Color.Red);
            }


            /// <summary>
            /// Must follow changeCullMode, and throws otherwise. Only one level is saved, so a
            /// second changeCullMode before a restore overwrites the saved mode.
            /// </summary>
            public void restoreCullMode()
            {
                if (!hasCullModeChanged)
                {
                    throw new System.Exception("restore but cull mode has not changed");
                }
                device.GraphicsDevice.RenderState.CullMode = previousCullMode;
                hasCullModeChanged = false;
            }
            public void changeCullMode(CullMode newCullMode)
            {
                this.previousCullMode = device.GraphicsDevice.RenderState.CullMode;
                device.GraphicsDevice.RenderState.CullMode = newCullMode;
                this.hasCullModeChanged = true;
            }

            /// <summary>
            /// Computed once, on first access.
            /// </summary>
            public Matrix ViewProjMatrixForRoundLine
            {
                // Builds a camera over a pixel-sized plane. The camera sits over the screen centre
                // at a distance where a 45° field covers the screen width, for example 640 / tan
                // 22.5° ≈ 1545 for a 1280-wide view. Throws if read before InitializePost sets the
                // projection.
                get
                {
                    if (viewProjMatrixForRoundLine == Matrix.Identity)
                    {//compute once.
                        int w;
                        int h;
                        w = device.GraphicsDevice.Viewport.Width;
                        h = device.GraphicsDevice.Viewport.Height;
                        Vector3 screenCenter;
                        screenCenter = new Vector3(w * 0.5f, h * 0.5f, 0);
                        Vector3 upVector;
                        upVector = new Vector3(0, 1, 0);
                        float distance = screenCenter.X / (float)Math.Tan(MathHelper.ToRadians(22.5f));
                        Vector3 cameraPosition;
                        cameraPosition = screenCenter + new Vector3(0, 0, distance);
                        Matrix view;
                        view = Matrix.CreateLookAt(cameraPosition, screenCenter, upVector);
                        if (this.cameraProjectionMatrix == Matrix.Identity)
                        {
                            throw new System.Exception("too early, cameraProj is not set");
                        }
                        Matrix projection;
                        projection = Matrix.CreatePerspective(device.GraphicsDevice.Viewport.Width, device.GraphicsDevice.Viewport.Height, distance, distance + 10);
                        viewProjMatrixForRoundLine = view * projection;
                    }
                    return viewProjMatrixForRoundLine;
                }
            }
        }

        /// <summary>
        /// Draws a background image that scrolls and wraps with the globe's rotation.
        /// updateBackgroundTexture splits both image and screen at offsets derived from the two
        /// angles, giving four source/destination rectangle pairs. render only draws those pairs,
        /// so it relies on the rectangles having been computed.
        /// </summary>
        public class Background
        {
            public Texture2D backgroundOriginal;

            /// <summary>
            /// 0.4 on dark skins and 0.75 on light ones.
            /// </summary>
            float backgroundAlpha;
            float backgroundRatioRotateY;
            float backgroundRatioRotateZ;
            /// <summary>
            /// Toggled by switchOnOff; when false, render draws nothing.
            /// </summary>
            bool optionsBackGroundActif;

            //
            // Positions for drawing the background.
            //
            int WIDTH;
            int HEIGHT;
            Rectangle destGB;
            Rectangle destGH;
            Rectangle destDB;
            Rectangle destDH;
            Rectangle srcGB;
            Rectangle srcGH;
            Rectangle srcDB;
            Rectangle srcDH;

            public Background()
            { }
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
            /// <summary>
            /// For handling from keyboard or user in game options.
            /// </summary>
            public void switchOnOff()
            {
                optionsBackGroundActif = !optionsBackGroundActif;
            }
            public void render(SpriteBatch batch, float transitionSkinRatio, bool isPreviousSkinDark)
            {
                if (!optionsBackGroundActif)
                {
                    return;
                }
                float alpha;
                // During a skin cross-fade the alpha moves from the previous skin's value to the
                // current one. Dark to light at ratio 0.5 gives 0.575.
                alpha = ((transitionSkinRatio != 1) ? MathHelper.Lerp(backgroundAlphaOf(isPreviousSkinDark), backgroundAlpha, transitionSkinRatio) : backgroundAlpha);
                Color color = new Color(Color.White, alpha);
                batch.Draw(backgroundOriginal, destGB, srcGB, color);
                batch.Draw(backgroundOriginal, destGH, srcGH, color);
                batch.Draw(backgroundOriginal, destDB, srcDB, color);
                batch.Draw(backgroundOriginal, destDH, srcDH, color);
            }

            static float backgroundAlphaOf(bool isSkinDark)
            {
                if (isSkinDark)
                {
                    return 0.4f;
                }
                else
                {
                    return 0.75f;
                }
            }

            /// <summary>
            /// Called whenever the rotation changes. Each angle becomes a fraction of a full turn,
            /// and each fraction becomes a split offset in the image and on the screen.
            /// </summary>
            public void updateBackgroundTexture(float rotateYradians, float rotateZradians)
            {
                //the background moves with the rotation of the globe.

                //source :
                Rectangle source = new Rectangle(0, 0, backgroundOriginal.Width, backgroundOriginal.Height);
                Rectangle screen = new Rectangle(0, 0, WIDTH, HEIGHT);

                // Wrapped to -π..π, then shifted into 0..2π, so the ratio ends up in 0..1.
                backgroundRatioRotateY = Utils.WrapAngleRad(rotateYradians);
                if (backgroundRatioRotateY < 0)
                {
                    backgroundRatioRotateY += MathHelper.TwoPi;
                }
                backgroundRatioRotateY /= MathHelper.TwoPi;
                // Example: Y = π/2 gives 0.25. With a 2048-pixel-wide image and a 1280 screen,
                // offsetSource = 512 and offsetDest = 1280 - 320 = 960. Image columns 512..2048
                // then fill screen x 0..960 and columns 0..512 fill 960..1280.
                int offsetSource = (int)(source.Width * backgroundRatioRotateY);
                int offsetDest = WIDTH - (int)(screen.Width * backgroundRatioRotateY);

                backgroundRatioRotateZ = Utils.WrapAngleRad(rotateZradians);
                if (backgroundRatioRotateZ < 0)
                {
                    backgroundRatioRotateZ += MathHelper.TwoPi;
                }
                backgroundRatioRotateZ /= MathHelper.TwoPi;

                // The same split applies vertically. The lower screen band (GB, DB) shows the
                // upper part of the image strip and the upper band (GH, DH) shows the rest.
                int offsetSourceZ = (int)(source.Height * backgroundRatioRotateZ);
                int offsetDestZ = HEIGHT - (int)(screen.Height * backgroundRatioRotateZ);

                Rectangle srcHalf, destHalf, src, dest;

                //copy half visible.
                srcHalf = new Rectangle(source.X + offsetSource, source.Y, source.Width - offsetSource, source.Height);
                // Left screen part: image from offsetSource to the right edge.
                destHalf = new Rectangle(0 /*screen.X*/, 0 /*screen.Y*/, offsetDest, screen.Height);

                //begin GB
                src = srcHalf;
                // GB: the top of this image strip goes to the lower screen band.
                src.Height = src.Height - offsetSourceZ;
                dest = destHalf;
                dest.Y = (HEIGHT - offsetDestZ);
                dest.Height = offsetDestZ;
                destGB = dest;
                srcGB = src; //end GB.

                //begin GH
                src = srcHalf;
                // GH: the bottom of the image strip goes to the upper screen band.
                src.Y = src.Y + (srcHalf.Height - offsetSourceZ);
                src.Height = offsetSourceZ;
                dest = destHalf;
                dest.Height = dest.Height - offsetDestZ;
                destGH = dest;
                srcGH = src;
                //end GH.

                //copy half hidden.
                srcHalf = new Rectangle(source.X, source.Y, offsetSource, source.Height);//begin at :          0=begin of image.
                // Right screen part: image from its left edge up to offsetSource.
                destHalf = new Rectangle(offsetDest, source.Y, WIDTH - offsetDest, HEIGHT);

                //copy to allow separation of image.
                //   source                                  destination^
                // ___________                                _______ 
                //| X----------                               ________|
                //||                                         |
                //||                                         |
                //||                                         |
                //||                                         |
                //||________                                 ________|
                //|__________|                               |_______V 

                //begin DB
                src = srcHalf;
                src.Height = src.Height - offsetSourceZ;
                dest = destHalf;
                dest.Y = (HEIGHT - offsetDestZ);
                dest.Height = offsetDestZ;
                destDB = dest;
                srcDB = src; //end DB.

                //begin DH
                src = srcHalf;
                src.Y = src.Y + (srcHalf.Height - offsetSourceZ);
                src.Height = offsetSourceZ;
                dest = destHalf;
                dest.Height = dest.Height - offsetDestZ;
                destDH = dest;
                srcDH = src; //end DH.
            }

        } //end class background.
        //splash screen at the beginning of the game, the game keeps initialising in parallel in a background thread.
        public class SplashScreen
        {
            /// <summary>
            /// Seconds of real time since start. The first part shows until 4 s, and the game name
            /// until at least 8 s.
            /// </summary>
            static int StareAtMyNameSeconds = 4;
            static int StareAtGameNameSeconds = StareAtMyNameSeconds + 4;
            /// <summary>
            /// Length of each cross-fade, half a second at 60 frames per second.
            /// </summary>
            static int transitionBetweenPartsNbFrames = 30;
            static int ratioMoveLogoForIntroNbFrames = 120;
            /// <summary>
            /// HasEnded means the logo phase is over. HasCompletelyEnded means the logo has also
            /// faded out after the menu opened.
            /// </summary>
            public bool HasEnded { get { return state == State.Finished || state == State.Done; } }
            /// <summary>
            /// Turns true on the first frame the black backdrop starts fading. Update then leaves
            /// SPLASH_SCREEN and Draw switches to the globe.
            /// </summary>
            public bool HasAlmostEnded { get { return alphaBackground < 1f; } }
            public bool HasCompletelyEnded { get { return state == State.Finished; } }

            static float ratioYForIntro = 0.82f;
            static float ratioSizeForIntro = 0.75f;

            /// <summary>
            /// Only moves forward: FirstPart → SecondPart → Done → Finished.
            /// </summary>
            enum State { FirstPart = 0, SecondPart = 1, Done = 2, Finished = 3 };
            State state;

            float alphaBackground = 1f;
            float alphaFirstPart;
            float alphaSecondPart;
            float ratioMoveLogoForIntro;
            public bool isSecondSplashScreenReady { get { return state == State.SecondPart && alphaSecondPart == 1; } }

            Texture2D texBlack;
            Texture2D texMyName;
            Texture2D texPresents;
            Texture2D texGameName;

            Rectangle rectBackground;
            Rectangle rectMyName;
            Rectangle rectGameName;
            Rectangle rectPresents;
            Rectangle posGameNameStart;
            Rectangle posGameNameEnd = Rectangle.Empty;
            public bool started;
            CallBacks callBacks;

            public SplashScreen(CallBacks callBacks)
            {
                this.callBacks = callBacks;
            }

            /// <summary>
            /// Compares against total real time since the game started, not against when the second
            /// part began.
            /// </summary>
            public bool FinishedSecondPart(GameTime gameTime)
            {
                return gameTime.TotalRealTime.TotalSeconds > StareAtGameNameSeconds;
            }
            /// <summary>
            /// Lays out the rectangles. The first image is three quarters of the screen width,
            /// centred. The second is a fifth of the width, placed 10% of the height below it. The
            /// logo is centred at the first image's width. posGameNameEnd is the logo's final intro
            /// place, at 75% of its size, centred horizontally near 82% of the screen height.
            /// Heights follow each texture's aspect through Utils.TextureGetCorrectHeight.
            /// </summary>
            public void Initialize(int WIDTH, int HEIGHT, Texture2D blackTexture, Texture2D mynameTex, Texture2D presentsTex, Texture2D gameNameTex)
            {
                texGameName = gameNameTex;
                texMyName = mynameTex;
                texBlack = blackTexture;
                texPresents = presentsTex;

                this.rectBackground = new Rectangle(0, 0, WIDTH, HEIGHT);

                int w;
                int h;
                w = WIDTH * 3 / 4;
                h = Utils.TextureGetCorrectHeight(texMyName, w);
                this.rectMyName = new Rectangle(WIDTH / 2 - w / 2, HEIGHT / 2 - h / 2, w, h);

                this.rectPresents.Width = (int)(WIDTH * 0.20f);
                this.rectPresents.Height = Utils.TextureGetCorrectHeight(texPresents, rectPresents.Width);
                this.rectPresents.X = WIDTH / 2 - rectPresents.Width / 2;
                this.rectPresents.Y = rectMyName.Y + rectMyName.Height + (int)(HEIGHT * 0.10f);

                this.rectGameName = this.rectMyName;
                this.rectGameName.Height = Utils.TextureGetCorrectHeight(texGameName, rectGameName.Width);
                this.rectGameName.X = WIDTH / 2 - rectGameName.Width / 2;
                this.rectGameName.Y = HEIGHT / 2 - rectGameName.Height / 2;
                this.posGameNameStart = this.rectGameName;

                this.posGameNameEnd = new Rectangle();
                this.posGameNameEnd.Height = (int)(ratioSizeForIntro * rectGameName.Height);
                this.posGameNameEnd.Width = (int)(ratioSizeForIntro * rectGameName.Width);
                this.posGameNameEnd.X = WIDTH / 2 - posGameNameEnd.Width / 2;
                this.posGameNameEnd.Y = (int)(HEIGHT * ratioYForIntro) - rectGameName.Height / 2;
            }
            /// <summary>
            /// Draws the current splash frame and the loading message. In the first two parts the
            /// black backdrop and both parts are drawn, each with its own alpha. Afterwards only
            /// the logo is drawn. When isLoadingFinished is true, the message pulses in size by
            /// ±6%.
            /// </summary>
            public void render(GameTime gameTime, SpriteBatch batch, SpriteFont font, Vector2 loadingPos, string startupLoadMessage, bool isLoadingFinished)
            {
                if (!started)
                {
                    started = true;
                }
                Color colorFirstPart = new Color(Color.White, alphaFirstPart);
                Color colorSecondPart = new Color(Color.White, alphaSecondPart);
                Color colorBackground = new Color(Color.White, alphaBackground);
                Color colorLoadingPulse = Utils.ColorWhitePulsing(gameTime, 0.4f, 0.8f);

                float sizeLoadingMessage;
                sizeLoadingMessage = (isLoadingFinished ? 1f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8.0) * 0.06f : 1);

                if (state == State.FirstPart || state == State.SecondPart)
                {
                    batch.Draw(texBlack, this.rectBackground, colorBackground);
                    //my name screen
                    batch.Draw(texMyName, this.rectMyName, colorFirstPart);
                    batch.Draw(texPresents, this.rectPresents, colorFirstPart);

                    //game name screen
                    batch.Draw(texGameName, this.rectGameName, colorSecondPart);
                }
                else
                {//keep logo on screen for intro.
                    batch.Draw(texGameName, this.rectGameName, colorSecondPart);
                }

                // A null or empty message draws nothing; StartupLoadContent hides the message this
                // way at the end.
                if (startupLoadMessage != null && startupLoadMessage != "")
                {
                    batch.DrawString(font, startupLoadMessage, new Vector2(loadingPos.X - font.MeasureString(startupLoadMessage).X / 2f, loadingPos.Y), colorLoadingPulse, 0, Vector2.Zero/*  origin*/, sizeLoadingMessage, SpriteEffects.None, 0.0f);
                }
            }

            /// <summary>
            /// Advances the splash one frame. The logo phase waits for both startup loading and the
            /// 8-second mark before fading the backdrop. After that, the logo slides to its intro
            /// place over 120 frames and fades out once the intro no longer wants it, for example
            /// when a menu opens.
            /// </summary>
            public void Update(bool StartupLoadFinished, GameTime gameTime)
            {
                switch (state)
                {
                    //beginning : shows the creator's name, then cross-fades to the next part.
                    case State.FirstPart:
                        if (gameTime.TotalRealTime.TotalSeconds < StareAtMyNameSeconds)
                        {
                            alphaFirstPart = Utils.incrementRatio(alphaFirstPart, transitionBetweenPartsNbFrames);
                        }
                        else
                        {
                            alphaFirstPart = Utils.decrementRatio(alphaFirstPart, transitionBetweenPartsNbFrames);
                            // The second part starts only after the first part has faded out
                            // completely.
                            if (alphaFirstPart == 0)
                            {
                                state = State.SecondPart;
                            }
                        }
                        break;
                    case State.SecondPart:
                        //game logo display phase.
                        if (StartupLoadFinished && FinishedSecondPart(gameTime))
                        {
                            alphaBackground = Utils.decrementRatio(alphaBackground, transitionBetweenPartsNbFrames);
                            if (alphaBackground == 0)
                            {
                                state = State.Done;
                            }
                        }
                        else
                        {
                            alphaSecondPart = Utils.incrementRatio(alphaSecondPart, transitionBetweenPartsNbFrames);
                        }
                        break;
                    case State.Done:
                        {
                            //exit phase after logo, the logo moves to its place for the intro.
                            if (ratioMoveLogoForIntro < 1f)
                            {
                                ratioMoveLogoForIntro = Utils.incrementRatio(ratioMoveLogoForIntro, ratioMoveLogoForIntroNbFrames);
                                rectGameName = Utils.SmoothStep(posGameNameStart, posGameNameEnd, ratioMoveLogoForIntro);
                                // Keeps the intro overlay aligned with the moving logo every
                                // frame.
                                callBacks.UpdateOverlayIntro(rectGameName);
                            }

                            if (callBacks.IntroShouldDrawGameName)
                            {
                                if (alphaSecondPart != 1f)
                                {
                                    alphaSecondPart = Utils.incrementRatio(alphaSecondPart, transitionBetweenPartsNbFrames);
                                }
                            }
                            else
                            {
                                // Fades over 20 frames (120 / 6).
                                alphaSecondPart = Utils.decrementRatio(alphaSecondPart, ratioMoveLogoForIntroNbFrames / 6);
                                if (alphaSecondPart == 0)
                                {
                                    state = State.Finished;
                                }
                            }
                        }
                        break;
                } //end of switch
            }
        } //end of nested class SplashScreen
        /// <summary>
        /// Light direction shared by the globe and borders. Intro eases it from a start direction
        /// to DirectionFinal over the first 300 frames.
        /// </summary>
        public class Lighting
        {
            public static Vector3 DirectionFinal = Vector3.Normalize(new Vector3(-2, -1, -1));
            public static Vector3 DiffuseColor = Vector3.One * 1;
            public static Vector3 SpecularColor = Vector3.One * 0.25f;
            /// <summary>
            /// Zero until Intro.Update first sets it.
            /// </summary>
            public Vector3 Direction = Vector3.Zero;

            public Lighting()
            {
            }

            public void Update(Vector3 newDir)
            {
                this.Direction = newDir;
            }
        }

        /// <summary>
        /// Moves the camera along X between camPosMin and camPosMax and derives values from it.
        /// zoomRatio is relative to the current range. The rotation sensitivity drops from 0.04
        /// when far away to 0.002 when close.
        /// </summary>
        public class Zoom
        {
            static float highSensSpeed = 0.04f;
            static float lowSensSpeed = 0.002f;
            static float speedRange = highSensSpeed - lowSensSpeed;
            /// <summary>
            /// Zoom measured against the unclamped range 7..14: 0 at X = 14 and 1 at X = 7.
            /// </summary>
            public float zoomRatioGlobal;
            public float variableSensitivitySpeed = highSensSpeed;
            /// <summary>
            /// Camera step per frame at full trigger. Digital zoom uses two thirds of it, 0.198.
            /// </summary>
            static float zoomDigitalOffset = 0.3f;
            public float zoomRatio = 1;
            GeoGame.DrawPerso draw;
            GeoGame.Background background;
            public Zoom(DrawPerso draw, Background background)
            {
                this.draw = draw;
                this.background = background;
            }
            /// <summary>
            /// Trigger 0 puts the camera at camPosMax and 1 at camPosMin. At 0.5 with the full
            /// range, X = 10.5 and the sensitivity is 0.04 - 0.038 × 0.5 = 0.021.
            /// </summary>
            public void handleZoomWithDirectRatio(float trigger)
            {
                draw.camera3D_Position.X = MathHelper.Lerp(draw.camPosMax, DrawPerso.camPosMin, trigger);
                variableSensitivitySpeed = highSensSpeed - speedRange * trigger;

                updateVariablesOnZoom();
            }
            /// <summary>
            /// Clamps at camPosMin instead of overshooting.
            /// </summary>
            public void zoomIn(float offset)
            {
                if ((draw.camera3D_Position.X - offset) < DrawPerso.camPosMin)
                {
                    draw.camera3D_Position.X = DrawPerso.camPosMin;
                }
                else
                {
                    draw.camera3D_Position.X -= offset;
                }
                updateVariablesOnZoom();
            }
            /// <summary>
            /// Clamps at camPosMax, which a clamped list may have lowered below camPosMaxNoLimit.
            /// </summary>
            public void zoomOut(float offset)
            {
                if ((draw.camera3D_Position.X + offset) > draw.camPosMax)
                {
                    draw.camera3D_Position.X = draw.camPosMax;
                }
                else
                {
                    draw.camera3D_Position.X += offset;
                }
                updateVariablesOnZoom();
            }

            /// <summary>
            /// Must run after any camera X change. It refreshes both ratios, rebuilds the view
            /// matrix and recomputes the sensitivity.
            /// </summary>
            public void updateVariablesOnZoom()
            {
                updateZoomRatio();
                draw.updateMatrixView();
                updateVariableSensitivitySpeed();
            }
            /// <summary>
            /// Both triggers apply every frame, so they partly cancel. Right at 1 and left at 0.5
            /// moves in by 0.3, then out by 0.15.
            /// </summary>
            public void handleZoomAnalog(float triggerRight, float triggerLeft)
            {
                zoomIn(triggerRight * zoomDigitalOffset);
                zoomOut(triggerLeft * zoomDigitalOffset);
                updateVariableSensitivitySpeed();
            }
            //zoomRatio update : return the relative position of the current camera position along the range of available position.
            //0 = max
            //1 = min
            public void updateZoomRatio()
            {
                // Example with camPosMax 14 and range 7: X = 10.5 gives a zoomRatio of 0.5.
                zoomRatio = computeZoomRatioForPosX(draw.camera3D_Position.X);
                zoomRatioGlobal = (DrawPerso.camPosMaxNoLimit - draw.camera3D_Position.X) / (DrawPerso.camPosMaxNoLimit - DrawPerso.camPosMin);
            }
            public float computeZoomRatioForPosX(float posX)
            {
                return (draw.camPosMax - posX) / draw.camPosRange;
            }
            public static float computePosXForZoomRatio(float zoomR, float camPosMax, float camPosRange)
            {//careful, can return a value outside (min, max) because zoomR can be outside 0, 1
                return camPosMax - zoomR * camPosRange;
            }
            public void handleZoomDigital(Input.Action actionCode)
            {
                switch (actionCode)
                {
                    case Input.Action.ZOOM_IN:
                        zoomIn(GeoGame.Zoom.zoomDigitalOffset * 0.66f);
                        break;
                    case Input.Action.ZOOM_OUT:
                        zoomOut(GeoGame.Zoom.zoomDigitalOffset * 0.66f);
                        break;
                }
                updateVariableSensitivitySpeed();
            }
            public void updateVariableSensitivitySpeed()
            {
                // Same mapping as zoomRatioGlobal, independent of any list clamp: X = 14 gives
                // 0.04 and X = 7 gives 0.002.
                variableSensitivitySpeed = MathHelper.Lerp(GeoGame.Zoom.highSensSpeed, GeoGame.Zoom.lowSensSpeed, (GeoGame.DrawPerso.camPosMaxNoLimit - draw.camera3D_Position.X) / (GeoGame.DrawPerso.camPosMaxNoLimit - GeoGame.DrawPerso.camPosMin));
            }
        } //end of nested class Zoom

        /// <summary>
        /// Holds the globe's two angles in radians. rotateY is longitude, wrapped to -π..π, and
        /// rotateZ is latitude, capped at ±72°. Moves through rotateRightLeft or rotateUpDown are
        /// rejected if they leave the current list's clamp. Accepted moves refresh the background,
        /// zoom values and world matrix.
        /// </summary>
        public class Rotation
        {
            /// <summary>
            /// Latitude limit in degrees. Session.reset also uses it as the half-height of the
            /// reachable band.
            /// </summary>
            public static float MaxRotationZDegres = 72f;
            public static float rotationDigitalOffset = 0.01f;
            public float rotateYradians;
            public float rotateZradians;
            GeoGame game;
            public Rotation(GeoGame game)
            {
                this.game = game;
            }
            public void updateRelevantVars()
            {
                game.updateVariablesOnRotationOrZoom();
            }
            public void rotateRightLeft(float value)
            {
                float newY;
                if (value != 0f)
                {
                    // The value is subtracted, and the result wraps once. Y = 3.1 with value -0.1
                    // gives 3.2, which becomes 3.2 - 2π ≈ -3.083.
                    newY = rotateYradians - value;
                    if (newY < -Math.PI)
                    {
                        newY += (float)(Math.PI * 2);
                    }
                    else if (newY > Math.PI)
                    {
                        newY -= (float)(Math.PI * 2);
                    }

                    // A step that would leave the clamp is dropped whole, so the globe stays at
                    // its last position inside.
                    if (game.locData.isInsideClamp(rotateZradians, newY))
                    {
                        rotateYradians = newY;
                        game.updateVariablesOnRotationOrZoom();
                    }
                }
            }
            public void rotateUpDown(float value)
            {
                float curRotZRad;
                if (value != 0f)
                {
                    curRotZRad = rotateZradians - value;
                    // Clamped to ±72° before the clamp check, so pushing past the limit settles
                    // exactly on it.
                    if (MathHelper.ToDegrees(curRotZRad) >= MaxRotationZDegres)
                    {
                        curRotZRad = MathHelper.ToRadians(MaxRotationZDegres);
                    }
                    else if (MathHelper.ToDegrees(curRotZRad) <= -Rotation.MaxRotationZDegres)
                    {
                        curRotZRad = -MathHelper.ToRadians(MaxRotationZDegres);
                    }

                    if (game.locData.isInsideClamp(curRotZRad, rotateYradians))
                    {
                        rotateZradians = curRotZRad;
                        game.updateVariablesOnRotationOrZoom();
                    }
                }
            }
            /// <summary>
            /// Only the left stick rotates; the right stick is not used. Speed is the
            /// zoom-dependent sensitivity times the user's speed setting.
            /// </summary>
            public void handleRotationAnalog(Vector2 stickLeft, Vector2 stickRight)
            {
                rotateWithVectorAndSpeed(stickLeft, game.zoom.variableSensitivitySpeed);
            }
            public void rotateWithVectorAndSpeed(Vector2 values, float speed)
            {
                rotateRightLeft(values.X * speed * game.userData.settings.speedRatio());
                rotateUpDown(values.Y * speed * game.userData.settings.speedRatio());
            }
            public void handleRotationDigital(Input.Action actionCode)
            {
                float speed;
                // With the default setting (speedRatio 1.0) and the camera fully out (sensitivity
                // 0.04), speed is 1.6. Each frame then turns the globe by 0.01 × 1.6 = 0.016 rad.
                speed = 40f * game.zoom.variableSensitivitySpeed * game.userData.settings.speedRatio();
                switch (actionCode)
                {
                    case Input.Action.ROTATE_DIGITAL_UP:
                        rotateUpDown(GeoGame.Rotation.rotationDigitalOffset * speed);
                        break;
                    case Input.Action.ROTATE_DIGITAL_DOWN:
                        rotateUpDown(-GeoGame.Rotation.rotationDigitalOffset * speed);
                        break;
                    case Input.Action.ROTATE_DIGITAL_LEFT:
                        rotateRightLeft(-GeoGame.Rotation.rotationDigitalOffset * speed);
                        break;
                    case Input.Action.ROTATE_DIGITAL_RIGHT:
                        rotateRightLeft(GeoGame.Rotation.rotationDigitalOffset * speed);
                        break;
                }
                game.updateVariablesOnRotationOrZoom();
            }
            public void rotateDigitalUp()
            {
                rotateUpDown(GeoGame.Rotation.rotationDigitalOffset);
            }
            public void rotateDigitalDown()
            {
                rotateUpDown(-GeoGame.Rotation.rotationDigitalOffset);
            }
            public void rotateDigitalLeft()
            {
                rotateRightLeft(-GeoGame.Rotation.rotationDigitalOffset);
            }
            public void rotateDigitalRight()
            {
                rotateRightLeft(+GeoGame.Rotation.rotationDigitalOffset);
            }
            /// <summary>
            /// Sets both angles directly, skipping the clamp check and the refresh of derived
            /// values. Callers must rebuild the world matrix and background themselves.
            /// </summary>
            public void setRotationWithoutTransition(Location.LocationData.LocationAnglesDeg locAnglesDeg)
            {
                rotateZradians = MathHelper.ToRadians(locAnglesDeg.angleLat);
                rotateYradians = MathHelper.ToRadians(locAnglesDeg.angleLong);
            }
        } //end class Rotation

        /// <summary>
        /// Handles the two 3D flags shown after an answer: the user's flag on the chosen spot and
        /// the country flag on the correct one. Each flag gets a start matrix when its animation
        /// begins. A per-frame matrix then scales it by zoom and slides it along a drop vector as
        /// its ratio goes from 0 to 1. Country textures load one at a time on a background thread,
        /// each index with its own ContentManager so the previous one can be unloaded.
        /// </summary>
        class Flags
        {
            public enum FlagUserOrCountry
            {
                User,
                Country
            }
            /// <summary>
            /// Height-to-width ratio of flag textures, applied as a Y scale so the mesh matches
            /// them.
            /// </summary>
            const float textureFlagRatioHW = 0.66625f;
            const float flagScaleMin = 0.5f;
            const float flagScaleMax = 1.5f;
            static Matrix matrixFlagRotationForRight = Matrix.CreateRotationZ((float)(Math.PI / 2));
            static Matrix matrixFlagOtherSide = Matrix.CreateTranslation(0, (1.5f), 0);

            GeoGame game;
            int nbDifferentFlags;
            Matrix matrixFlagCountry;
            Matrix matrixFlagCountryStart;
            Matrix flagLeftMatrixBase;
            Matrix flagRightMatrixBase;
            Matrix matrixFlagUserStart;
            Matrix matrixFlagUser;
            Model model;
            float Alpha;

            //animation properties
            public AnimationFlag animationFlagUser;
            public AnimationFlag animationFlagCountry;

            Texture2D userFlagTexture;

            int textureCurrentIndex;
            TextureWithLoader[] countryTextureList;

            /// <summary>
            /// Drop direction with length 35, before per-flag scaling. It is mirrored in Z for the
            /// other side.
            /// </summary>
            static Vector3 vectorDropFlagLeft = Vector3.Normalize(new Vector3(0.1f, 1f, 0.8f)) * 35f;
            Vector3 vectorDropFlagCountry;
            Vector3 vectorDropFlagUser;
            static Matrix flagScaleOn2ndDimMatrix = Matrix.CreateScale(1f, textureFlagRatioHW, 1f);
            float flagScale;

            public Flags(GeoGame game, int nbDifferentFlags)
            {
                this.game = game;
                resetMatrixBase();

                this.nbDifferentFlags = nbDifferentFlags;
                this.countryTextureList = new TextureWithLoader[nbDifferentFlags];

                // -1 means no country texture has been loaded yet. getCurrentTextureCountry must
                // not be called before the first load.
                this.textureCurrentIndex = -1;
            }
            public Texture2D getCurrentTextureCountry()
            {
                return countryTextureList[textureCurrentIndex].tex;
            }
            /// <summary>
            /// Load global three dimensions model.
            /// </summary>
            /// <param name="m"></param>
            public void loadModel(Model m)
            {
                model = m;
                Alpha = 1f;
            }

            public void stickUserFlag(Matrix stickToWorld)
            {
                // Multiplies in the inverse world matrix when the fly-to-correct begins. Once the
                // world matrix is applied at draw time, the user flag stays on the chosen spot
                // while the globe turns.
                matrixFlagUserStart *= stickToWorld;
            }


            /// <summary>
            /// Runs on the LoadCountryFlag thread. The same index as the loaded one returns at
            /// once. Otherwise the previous flag's loader is unloaded, and the new index either
            /// gets a new loader or reloads through its existing one. Throws if the texture comes
            /// back disposed.
            /// </summary>
            public void loadCountryFlagTexture(Microsoft.Xna.Framework.Content.ContentManager Content, string path, int flagIndex, GraphicsDevice device, int width, int height)
            {
                if (textureCurrentIndex == flagIndex)
                {//already loaded, done.
                    return;
                }

                //there is a texture to dispose
                if (textureCurrentIndex != -1)
                {
                    disposeCountryFlagTexture();
                }

                textureCurrentIndex = flagIndex;
                if (countryTextureList[textureCurrentIndex] == null)
                {
                    countryTextureList[textureCurrentIndex] = new TextureWithLoader(this.game, path);
                }
                else
                {
                    countryTextureList[textureCurrentIndex].reload(path);
                }

                if (countryTextureList[textureCurrentIndex].tex.IsDisposed)
                {
                    throw new System.Exception("loadCountryFlagTexture() : isDisposed after Load");
                }
            }
            private void disposeCountryFlagTexture()
            {
                // Unloads what this flag's private ContentManager loaded, leaving the shared
                // Content untouched.
                countryTextureList[textureCurrentIndex].loader.Unload();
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

            public void resetMatrixBase()
            {
                // Turned into a standing pose and moved out to the globe radius (5) on +X, the
                // surface point facing the camera.
                flagLeftMatrixBase = Matrix.Identity * Matrix.CreateRotationX((float)(Math.PI / 2)) * Matrix.CreateRotationY(((float)Math.PI)) * Matrix.CreateTranslation(new Vector3(Planets.rayonModelWorld, 0, 0));
                flagRightMatrixBase = flagLeftMatrixBase;
            }

            /// <summary>
            /// Called when the red pin drops. Picks the left or right base by travel direction and
            /// sets the drop vector. Its length factor runs from 0.05 zoomed out to 0.15 zoomed in,
            /// so a zoomRatioGlobal of 0.5 gives 0.1 and the flag starts 3.5 units from its rest
            /// point.
            /// </summary>
            public void initialiseMatrixUserFlag(DirectionDeplacement directionMoveToCorrect, float zoomRatioGlobal)
            {
                Matrix currentFlagMatrix;
                currentFlagMatrix = flagRightMatrixBase;
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                {
                    currentFlagMatrix = flagLeftMatrixBase;
                }
                matrixFlagUserStart = currentFlagMatrix * flagScaleOn2ndDimMatrix;

                float offsetHowTopOfPress;
                offsetHowTopOfPress = MathHelper.Lerp(0.05f, 0.15f, 1f - zoomRatioGlobal);
                Vector3 resultingVector;
                resultingVector = vectorDropFlagLeft * offsetHowTopOfPress;
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East)
                {
                    vectorDropFlagUser = resultingVector;
                }
                else
                {
                    vectorDropFlagUser = new Vector3(resultingVector.X, resultingVector.Y, resultingVector.Z * -1);
                }
                matrixFlagUser = matrixFlagUserStart;
            }

            /// <summary>
            /// Flags shrink as the camera zooms in: 1.7 at ratio 0, 0.52 at ratio 1, and about 1.11
            /// at 0.5.
            /// </summary>
            float computeFlagScaleWithZoomRatio(float zoomR)
            {
                return MathHelper.Lerp(1.7f, 0.52f, zoomR);
            }

            /// <summary>
            /// Called when the fly-to-correct begins, using the camera X the animation will end at.
            /// The country flag takes the base opposite the user flag and is shifted 0.2 along X.
            /// Its drop factor runs from 0.35 to 1.2 with that final zoom, mirrored in Z when
            /// travelling east.
            /// </summary>
            public void initialiseMatrixCountryFlag(DirectionDeplacement directionMoveToCorrect, float zoomRatioGlobal, float camPosMax, float camPosRange)
            {
                flagScale = computeFlagScaleWithZoomRatio(game.zoom.computeZoomRatioForPosX(game.state.moveFromChosenToCorrectLoc_finalPosX));

                Matrix currentFlagMatrix;
                currentFlagMatrix = flagLeftMatrixBase;
                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                {
                    currentFlagMatrix = flagRightMatrixBase;
                }
                currentFlagMatrix *= Matrix.CreateTranslation(0.2f, 0, 0);

                matrixFlagCountryStart = currentFlagMatrix * flagScaleOn2ndDimMatrix;

                float moveToCorrectLocationFlagInitialZoomRatio;
                moveToCorrectLocationFlagInitialZoomRatio = (camPosMax - game.state.moveFromChosenToCorrectLoc_finalPosX) / camPosRange;
                float offsetHowTopOfPress;
                offsetHowTopOfPress = MathHelper.Lerp(0.35f, 1.2f, 1f - moveToCorrectLocationFlagInitialZoomRatio);
                Vector3 resultingVector;
                resultingVector = vectorDropFlagLeft * offsetHowTopOfPress;

                if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                {
                    vectorDropFlagCountry = resultingVector;
                }
                else
                {
                    vectorDropFlagCountry = new Vector3(resultingVector.X, resultingVector.Y, resultingVector.Z * -1);
                }
            }

            /// <summary>
            /// Acts only in the fly-to-correct state. The flag is at full drop height at ratio 0
            /// and lands at ratio 1.
            /// </summary>
            public void updateMatrixFlagCountry(State.StateType getCurrentState, float moveToCorrectRatio, float zoomRatioGlobal)
            {
                if (getCurrentState != State.StateType.SOLUTION_MOVE_TO_CORRECT)
                {
                    return;
                }
                //final result for flag country.
                matrixFlagCountry = Matrix.CreateScale(computeFlagScaleWithZoomRatio(zoomRatioGlobal))
                                * matrixFlagCountryStart
                                * Matrix.CreateTranslation(vectorDropFlagCountry * (1f - moveToCorrectRatio));
            }
            /// <summary>
            /// Same drop as the country flag, driven by dropRedPinRatio. That ratio reaches 1 after
            /// dropRedPinNbFrames frames, or at once when the player skips.
            /// </summary>
            public void updateMatrixFlagUser(float zoomRatioGlobal, float dropRedPinRatio)
            {
                matrixFlagUser = Matrix.CreateScale(computeFlagScaleWithZoomRatio(zoomRatioGlobal)) * matrixFlagUserStart * Matrix.CreateTranslation(vectorDropFlagUser * (1f - dropRedPinRatio));
            }
            /// <summary>
            /// Draws one flag: its cloth animation with the texture, then the flag model. When
            /// shouldApplyMatrix is true the world matrix is multiplied in, for the user flag once
            /// it is stuck to the globe. Depending on the flag and direction, the cloth is offset
            /// by matrixFlagOtherSide and the model turned 90° about Z. These two adjustments apply
            /// in opposite direction cases.
            /// </summary>
            public void render(FlagUserOrCountry whichFlag, bool shouldApplyMatrix, Matrix matrixWorld, DirectionDeplacement directionMoveToCorrect, Matrix cameraViewMatrix, Matrix cameraProjectionMatrix)
            {
                if (whichFlag == FlagUserOrCountry.Country)
                {
                    if (this.getCurrentTextureCountry().IsDisposed)
                    {
                        throw new System.Exception("flag texture is Disposed :(");
                    }
                }
                Matrix matrixFlag = (whichFlag == FlagUserOrCountry.User ? matrixFlagUser : matrixFlagCountry);
                if (shouldApplyMatrix)
                {
                    matrixFlag *= matrixWorld;
                }
                Matrix tmpFlagMatrix = Matrix.Identity;

                Texture2D currentTexFlag = null;
                if (whichFlag == FlagUserOrCountry.Country)
                {//draw country
                    if ((directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East))
                    {
                        tmpFlagMatrix = matrixFlagOtherSide * matrixFlag;
                    }
                    else
                    {
                        tmpFlagMatrix = matrixFlag;
                    }
                }
                else
                {//draw user
                    if (directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West)
                    {
                        tmpFlagMatrix = matrixFlagOtherSide * matrixFlag;
                    }
                    else
                    {
                        tmpFlagMatrix = matrixFlag;
                    }
                }
                if (whichFlag == FlagUserOrCountry.Country)
                {
                    currentTexFlag = getCurrentTextureCountry();
                }
                else
                {
                    currentTexFlag = userFlagTexture;
                }
                if (whichFlag == FlagUserOrCountry.User)
                {
                    this.animationFlagUser.render(tmpFlagMatrix, currentTexFlag, cameraViewMatrix, cameraProjectionMatrix);
                }
                if (whichFlag == FlagUserOrCountry.Country)
                {
                    this.animationFlagCountry.render(tmpFlagMatrix, currentTexFlag, cameraViewMatrix, cameraProjectionMatrix);
                }

                Vector3 diffuseLightColorFlag;
                diffuseLightColorFlag = Lighting.DiffuseColor;
                // Dimmer light on the dark skin.
                if (game.planets.isCurrentSkinDark())
                {
                    diffuseLightColorFlag = Color.DarkGray.ToVector3();
                }
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        {//begin : same as static function
                            effect.LightingEnabled = true;
                            effect.DirectionalLight0.Enabled = false;
                            effect.DirectionalLight2.Enabled = false;
                            effect.DirectionalLight1.Enabled = true;
                            effect.DirectionalLight1.DiffuseColor = diffuseLightColorFlag;
                            effect.DirectionalLight1.SpecularColor = Lighting.SpecularColor;
                            effect.DirectionalLight1.Direction = new Vector3(1, 0, 0);
                        }
                        if (((directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West) && (whichFlag == FlagUserOrCountry.Country)) ||
                            ((directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East) && (whichFlag == FlagUserOrCountry.User)))
                        {
                            effect.World = matrixFlagRotationForRight * matrixFlag;//orientation face xplus
                        }
                        else
                        {
                            effect.World = matrixFlag;
                        }
                        effect.View = cameraViewMatrix;
                        effect.Projection = cameraProjectionMatrix;
                        effect.Alpha = Alpha;
                    }
                    mesh.Draw();
                }
            }

            /// <summary>
            /// One texture together with the ContentManager that loaded it, so Unload on that
            /// loader frees only this texture.
            /// </summary>
            class TextureWithLoader
            {
                public Texture2D tex;
                public Microsoft.Xna.Framework.Content.ContentManager loader;
                public TextureWithLoader(GeoGame game, string path)
                {
                    loader = new Microsoft.Xna.Framework.Content.ContentManager(game.Services, GeoGame.loadingContentRootDirName);
                    tex = loader.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(path);
                }
                /// <summary>
                /// Reuses this flag's loader; after an Unload, the loader reads the file again.
                /// </summary>
                public void reload(string path)
                {
                    tex = loader.Load<Texture2D>(path);
                }
            }
        } //end of nested class Flags.

        /// <summary>
        /// Holds 2D UI textures, the centre sight and an on-screen FPS counter.
        /// </summary>
        public class UIclass
        {
            const int FPSinterval = 60;
            const float sightAlpha = 0.66f;
            static Color sightColorForDarkSkin = Color.LightGreen;
            static Color sightColorForLightSkin = Color.White;

            public Texture2D texMyNameBig;
            public Texture2D texBlack;
            public Texture2D texPresents;
            public Texture2D texGameNameBig;
            public Texture2D texMyNameWhiteBG;
            public Texture2D texBlank;
            public Texture2D texSight;
            public float sightSize;
            public Rectangle sightOverlay;
            public Color sightColor;
            CallBacks callBacks;
            double FPSTotalMillisecInInterval;
            string FPS_instantanous = "";
            string FPS_average = "";
            string FPS_worst = "";
            /// <summary>
            /// Lowest FPS seen. FPSresetWorst sets it to 60, so afterwards only drops below 60 are
            /// reported.
            /// </summary>
            float FPS_worst_value = 120;
            public string FPSstring { get { return "FPS  " + FPS_instantanous + Utils.newLine + "avg  " + FPS_average + Utils.newLine + "wrst " + FPS_worst; } }

            public UIclass(CallBacks callBacks)
            {
                this.callBacks = callBacks;
            }
            public void FPSresetWorst() { FPS_worst_value = 60; }
            public void updateFPS(int currentFrame, GameTime gameTime)
            {
                // Instant FPS from real frame time: 16.67 ms gives 60.0.
                float FPSInstant = (float)(1000d / gameTime.ElapsedRealTime.TotalMilliseconds);
                this.FPS_instantanous = FPSInstant.ToString("0.0");
                if (FPSInstant < FPS_worst_value)
                {
                    this.FPS_worst_value = FPSInstant;
                    this.FPS_worst = FPS_worst_value.ToString("0.0");
                }
                this.FPSTotalMillisecInInterval += gameTime.ElapsedRealTime.TotalMilliseconds;
                // Every 60 frames the average is 60000 divided by the total milliseconds, so 60
                // frames in 1000 ms shows 60.0.
                if (currentFrame % FPSinterval == FPSinterval - 1)
                {
                    this.FPS_average = ((1000 * FPSinterval) / FPSTotalMillisecInInterval).ToString("0.0");
                    this.FPSTotalMillisecInInterval = 0;
                }
            }

            public void InitializePost(int width, int height)
            {
                // The sight is width / 12.8 pixels, raised to an even number and centred: 100
                // pixels at 1280 wide.
                this.sightSize = (int)(width / 12.8f);
                if ((this.sightSize % 2) != 0)
                {
                    this.sightSize += 1;
                }
                this.sightOverlay = new Rectangle((int)((width / 2) - (this.sightSize / 2)), (int)((height / 2) - (this.sightSize / 2)), (int)this.sightSize, (int)this.sightSize);
            }
            /// <summary>
            /// The sight colour is refreshed only in CHOOSING, the only state where Draw shows the
            /// sight.
            /// </summary>
            public void update(State.StateType current, bool isCurrentSkinDark, bool isPreviousSkinDark, float transitionSkinRatio)
            {
                switch (current)
                {
                    case State.StateType.CHOOSING:
                        updateSightColor(isCurrentSkinDark, isPreviousSkinDark, transitionSkinRatio);
                        break;
                }
            }
            /// <summary>
            /// Light green on dark skins and white on light ones, blended during a skin change. The
            /// final alpha is 0.66 times the menu's gameplay alpha.
            /// </summary>
            private void updateSightColor(bool isCurrentSkinDark, bool isPreviousSkinDark, float transitionSkinRatio)
            {
                if (transitionSkinRatio == 1f)
                {
                    if (isCurrentSkinDark)
                    {
                        sightColor = new Color(sightColorForDarkSkin, sightAlpha);
                    }
                    else
                    {
                        sightColor = new Color(sightColorForLightSkin, sightAlpha);
                    }
                }
                else
                {

                    if (isPreviousSkinDark)
                    {
                        if (isCurrentSkinDark)
                        {
                            sightColor = new Color(sightColorForDarkSkin, sightAlpha);
                        }
                        else
                        {//from dark to light skin switching.
                            sightColor = new Color(Utils.LerpColor(sightColorForDarkSkin, sightColorForLightSkin, transitionSkinRatio), sightAlpha);
                        }
                    }
                    else
                    {
                        if (isCurrentSkinDark)
                        {//from light to dark skin switching.
                            sightColor = new Color(Utils.LerpColor(sightColorForLightSkin, sightColorForDarkSkin, transitionSkinRatio), sightAlpha);
                        }
                        else
                        {
                            sightColor = new Color(sightColorForLightSkin, sightAlpha);
                        }
                    }
                }
                // Scales the byte alpha: 168 × 0.5 gives 84.
                sightColor.A = (byte)(callBacks.gameplayItemsAlpha() * sightColor.A);
            }
        }//end of nested class UIclass

        /// <summary>
        /// Shared game state. It holds the current StateType, the pause and save flags, the startup
        /// loading status, per-state timers and animation ratios, and high scores earned since the
        /// last NewSessions. GeoGame.changeState writes current; the other fields are read and
        /// written across GeoGame, CallBacks and Input.
        /// </summary>
        public class State
        {
            #region StateManager
            public enum StateType { SPLASH_SCREEN, BETWEEN_SESSIONS, CHOOSING, SOLUTION_DROP_RED_PIN, SOLUTION_MOVE_TO_CORRECT, END_SESSION, NEW_HIGH_SCORE, START_LEVEL }
            public StateType current;
            public bool savingInProgress;
            public bool isPaused;
            public bool PauseActivatedBecauseOfPadDisconnect;
            /// <summary>
            /// Startup loading progress. Next moves the ID one step per call and then stays at
            /// Done. The available properties compare against the enum's order, so the values must
            /// stay in load order.
            /// </summary>
            public class StatusContentLoad
            {
                public enum ID { Init, BackgroundAndDay, Borders, Night, Done };
                ID Id; public ID id { get { return Id; } }
                ID PreviousId; public ID previousId { get { return PreviousId; } }

                public void Next()
                {
                    PreviousId = Id;
                    switch (Id)
                    {
                        case ID.Init:
                            Id = ID.BackgroundAndDay;
                            break;
                        case ID.BackgroundAndDay:
                            Id = ID.Borders;
                            break;
                        case ID.Borders:
                            Id = ID.Night;
                            break;
                        case ID.Night:
                        case ID.Done:
                            Id = ID.Done;
                            break;
                    }
                }
                public bool availableBackgroundAndDay { get { return id >= ID.BackgroundAndDay; } }
                public bool availableBorders { get { return id >= ID.Borders; } }
                public bool availableNight { get { return id >= ID.Night; } }
                public bool availableAll { get { return id == ID.Done; } }
                public string name = "";
            }
            public StatusContentLoad statusContentLoad = new StatusContentLoad();
            CallBacks callBacks;
            //stare at chosenPlace time.
            public double timerStareAtChosenLoc;
            /// <summary>
            /// Seconds to show the dropped pin before flying to the correct place.
            /// </summary>
            public static float timerStareAtChosenLocVALUE = 0.5f;
            public int dropRedPinNbFrames;
            //stare at correct place time.
            public double timerStareAtCorrectLoc;
            /// <summary>
            /// Seconds to stare at the correct place before the zoom out.
            /// </summary>
            public static int timerStareAtCorrectLocVALUE = 4;

            //splash screen
            public static float timerSplashScreenVALUE = 0.1f;
            public float dropRedPinRatio;
            //stare at distance to win.
            public float camPosOnChoosing;
            public static int zoomOutAutoNbFrames = 60;
            public float zoomOutAutoRatio;
            //move to correct.
            public float moveToCorrectRatio;
            public static int moveToCorrectNbFrames = 120;
            /// <summary>
            /// Camera X at which the fly-to-correct ends; the camera ends closer for short misses.
            /// </summary>
            public float moveFromChosenToCorrectLoc_finalPosX;//relative to centre.
            public double distanceToCorrectEstimation;
            /// <summary>
            /// Miles travelled so far in the fly-to-correct animation. Session.update scores
            /// accuracy from it.
            /// </summary>
            public float distanceUpToThisFrame;
            bool gamePadIsConnected;

            public float camPosXOnSolution;

            //move to the start position of the list when choosing begins.
            public float choosingMoveToStartPos_ratio;
            public LocationData.LocationAnglesDeg choosingMoveToStartPos_beginning;
            public LocationData.LocationAnglesDeg choosingMoveToStartPos_end;
            public float choosingMoveToStartPos_beginning_posX;
            /// <summary>
            /// 120 frames to ease from the current view to the list's start view. The ratio is 1
            /// when no move is needed.
            /// </summary>
            public static int choosingMoveToStartPos_NbFrames = 120;
            /// <summary>
            /// Set when the final zoom out starts. It hides the flags, the path and the game info.
            /// </summary>
            public bool is_moveToCorrectFinishing;

            /// <summary>
            /// -1 when no list is to be shown. Otherwise the main menu opens on that list.
            /// </summary>
            public UserData.HighScores.HSList.ID highScoreListToShow;

            public List<HighScoreInTheseSessions> highScoresInTheseSessions = new List<HighScoreInTheseSessions>();
            /// <summary>
            /// A score that qualified for a high score list since the last NewSessions. The name is
            /// entered later on the keyboard screen.
            /// </summary>
            public class HighScoreInTheseSessions
            {
                public bool isChallenge;
                public geo.Location.LocationData.ListID notChallengeListID;
                public int score;
                public double averageAccuracyMiles;
                public float averageSpeedMilliSec;
                public HighScoreInTheseSessions(geo.Location.LocationData.ListID notChallengeListID, int score, double averageAccuracyMiles, float averageSpeedMilliSec)
                {
                    this.isChallenge = false;
                    this.notChallengeListID = notChallengeListID;
                    this.score = score;
                    this.averageAccuracyMiles = averageAccuracyMiles;
                    this.averageSpeedMilliSec = averageSpeedMilliSec;
                }
                public HighScoreInTheseSessions(int score, double averageAccuracyMiles, float averageSpeedMilliSec)
                {
                    this.isChallenge = true;
                    this.notChallengeListID = (geo.Location.LocationData.ListID)(-1);
                    this.score = score;
                    this.averageAccuracyMiles = averageAccuracyMiles;
                    this.averageSpeedMilliSec = averageSpeedMilliSec;
                }
            }

            public State(CallBacks callBacks)
            {
                this.callBacks = callBacks;
            }
            public void Initialize()
            {
                this.current = StateType.SPLASH_SCREEN;
                timerStareAtChosenLoc = -1f;
                isPaused = false;
                savingInProgress = false;

            }
            /// <summary>
            /// The setter compares against the stored value and raises pad events only on a change,
            /// so a steady state raises nothing.
            /// </summary>
            public bool GamePadConnected
            {
                get { return gamePadIsConnected; }
                set
                {
                    if (gamePadIsConnected && !value)
                    {
                        callBacks.EventPadDisconnect();
                    }
                    if (!gamePadIsConnected && value)
                    {
                        callBacks.EventPadReconnect();
                    }
                    gamePadIsConnected = value;
                }
            }
            public void HighScoresInTheseSessionsClear()
            {
                this.highScoresInTheseSessions.Clear();
            }
            public void HighScoreInTheseSessionsRemember(bool isChallenge, geo.Location.LocationData.ListID notChallengeListID, int score, double averageAccuracyMiles, float averageSpeedMilliSec)
            {
                this.highScoresInTheseSessions.Add(isChallenge ? new HighScoreInTheseSessions(score, averageAccuracyMiles, averageSpeedMilliSec) : new HighScoreInTheseSessions(notChallengeListID, score, averageAccuracyMiles, averageSpeedMilliSec));
            }
            public bool AnyHighScoreInTheseSessions { get { return this.highScoresInTheseSessions.Count != 0; } }
            #endregion StateManager
        } //end of nested class State

        /// <summary>
        /// Travel direction from the chosen spot to the correct one. It orients the path width, the
        /// flags' sides and the drop vectors.
        /// </summary>
        public class DirectionDeplacement
        {
            #region nested enum

            public enum EW { East, West }
            public enum NS { North, South };

            #endregion nested enum
            //updated in movequesttocorrect.
            public NS directionLat;
            public EW directionLongi;
            public DirectionDeplacement()
            { }
            /// <summary>
            /// Update the directions public members.
            /// 
            /// Longitude :
            /// Go to immediate place by North West / North East / South East / South West directions.
            /// 
            /// 
            /// </summary>////
            public void computeMoveToCorrect(LocationData.LocationAnglesDeg locationChosen, float latitudeToFind, float longitudeToFind)
            {
                // A target latitude greater than the chosen one gives South, otherwise North.
                if (latitudeToFind > locationChosen.angleLat)
                {
                    directionLat = NS.South;
                }
                else
                {
                    directionLat = NS.North;
                }
                // Same sign, or a chosen longitude of exactly 0: a larger target longitude gives
                // West. Example: chosen 10 and target 40 give West, while chosen 40 and target 10
                // give East.
                if (Math.Sign(longitudeToFind) == Math.Sign(locationChosen.angleLong) || locationChosen.angleLong == 0)
                {//this is what an external oberserver would do
                    if (longitudeToFind > locationChosen.angleLong)
                    {
                        this.directionLongi = EW.West;
                    }
                    else
                    {
                        this.directionLongi = EW.East;
                    }
                }
                else
                {//this is what a player would do. (choose the shortest path)
                    // Signs differ, so the result depends on whether the straight difference is
                    // under 180°. Chosen 10 and target -20 (difference 30) give East. Chosen 170
                    // and target -170 (difference 340) give West.
                    if (Math.Abs(longitudeToFind - locationChosen.angleLong) < 180)
                    {
                        if (locationChosen.angleLong < 0)
                        {
                            this.directionLongi = EW.West;
                        }
                        else
                        {
                            this.directionLongi = EW.East;
                        }
                    }
                    else
                    {
                        if (locationChosen.angleLong < 0)
                        {
                            this.directionLongi = EW.East;
                        }
                        else
                        {
                            this.directionLongi = EW.West;
                        }
                    }
                }

            } //end computeMoveToCorrect(...)
        } //end of class DirectionDeplacement
        /// <summary>
        /// Everything needed about loading/saving user data.
        /// </summary>
        ///
        public class UserData
        {
            public Settings settings;
            public HighScores highScores;

            /// <summary>
            /// settings and highScores exist only after this runs. HighScores needs locData and
            /// locales to name its lists.
            /// </summary>
            public void Initialize(Utils.LoadSave loadSaveManager, geo.Location.LocationData locData, Localization locales)
            {
                settings = new Settings();
                settings.Initialize(loadSaveManager);
                highScores = new HighScores(locData, locales, loadSaveManager);
            }

            /// <summary>
            /// User options and their save format. Each option change sets RequireSaving.
            /// SaveToDrive writes sensitivity, units, border colour and border visibility, then
            /// clears RequireSaving. skipAnim and optionsFlagAnimActif are not saved.
            /// </summary>
            public class Settings
            {
                public enum ID
                {
                    Sensitivity,
                    BordersColor,
                    BordersActivate
                }
                public bool RequireSaving;
                /// <summary>
                /// Only these four fields are written; the other options return to their defaults
                /// at every start.
                /// </summary>
                [Serializable]
                public struct SaveData
                {
                    public int Sensitivity;
                    public Units Units;
                    public int BordersColorIndex;
                    public bool BordersActive;
                }
                Utils.LoadSave loadSaveManager;

                public enum Units { Kms, Miles }; public Units units;
                public int speedRatioInt;
                public bool optionBordersActive;
                public bool skipAnim;
                public bool optionsFlagAnimActif;
                /// <summary>
                /// Border colour choices. bordersColorIndex indexes this array and wraps in both
                /// directions.
                /// </summary>
                static Microsoft.Xna.Framework.Graphics.Color[] bordersColorList = {Microsoft.Xna.Framework.Graphics.Color.Red
                                                                           , Microsoft.Xna.Framework.Graphics.Color.Blue
                                                                           , Microsoft.Xna.Framework.Graphics.Color.White
                                                                           , Microsoft.Xna.Framework.Graphics.Color.Yellow
                                                                           , Microsoft.Xna.Framework.Graphics.Color.Green
                                                                           , Microsoft.Xna.Framework.Graphics.Color.Magenta
                                                                           , Microsoft.Xna.Framework.Graphics.Color.Maroon
                                                                           , Microsoft.Xna.Framework.Graphics.Color.Black
                                                                           , Microsoft.Xna.Framework.Graphics.Color.WhiteSmoke
                                                                        };
                int bordersColorIndex;

                /// <summary>
                /// Runs on a background thread through CallBacks.SaveUserSettings.
                /// </summary>
                public void SaveToDrive()
                {
                    SaveData data;
                    data = new SaveData();
                    data.Sensitivity = this.speedRatioInt;
                    data.Units = this.units;
                    data.BordersColorIndex = this.bordersColorIndex;
                    data.BordersActive = this.optionBordersActive;
                    loadSaveManager.SaveSettings(data);
                    RequireSaving = false;
                }
                /// <summary>
                /// Nothing is assigned until LoadSettings returns. Any exception therefore leaves
                /// the values from Initialize, which must run first.
                /// </summary>
                public void LoadFromDisk()
                {
                    try
                    {
                        SaveData data;
                        data = loadSaveManager.LoadSettings<SaveData>();
                        speedRatioInt = data.Sensitivity;
                        units = data.Units;
                        bordersColorIndex = data.BordersColorIndex;
                        optionBordersActive = data.BordersActive;
                    }
                    catch (FileNotFoundException)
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
                /// <summary>
                /// Defaults: sensitivity 5 of 9, miles, the first border colour, and borders and
                /// flag animation on.
                /// </summary>
                public void Initialize(Utils.LoadSave loadSaveManager)
                {
                    skipAnim = false;//by default, show everything.
                    speedRatioInt = 5;
                    optionsFlagAnimActif = true;
                    optionBordersActive = true;
                    bordersColorIndex = 0;
                    units = Units.Miles;
                    this.loadSaveManager = loadSaveManager;
                    this.RequireSaving = false;
                }

                /// <summary>
                /// Shows speedRatio as a percentage: setting 5 gives 100%, 9 gives 180% and 1 gives
                /// 20%.
                /// </summary>
                public string speedRatioString()
                {
                    return (speedRatio() * 100f).ToString("00") + "%";
                }
                public void speedRatioModify(bool isPlus)
                {
                    if (isPlus)
                    {
                        this.speedRatioInt++;
                    }
                    else
                    {
                        this.speedRatioInt--;

                    }
                    // Kept within 1..9.
                    this.speedRatioInt = (int)MathHelper.Clamp(this.speedRatioInt, 1, 9);
                    RequireSaving = true;
                }
                public float speedRatio()
                {
                    // Linear from 0 to 1.8 over 0..9, so settings 1..9 give 0.2 to 1.8 and 5 gives
                    // 1.0.
                    return MathHelper.Lerp(0.0f, 1.8f, this.speedRatioInt / 9f);
                }

                public void switchBordersActiveCallBack(object sender, System.EventArgs e)
                {
                    switchBordersActive();
                }

                public void switchBordersActive()
                {
                    this.optionBordersActive = !this.optionBordersActive;
                    RequireSaving = true;
                }
                public void switchBordersColor(bool isPlus)
                {
                    if (isPlus)
                    {
                        // Wraps with nine colours: index 8 + 1 gives 0, and 0 - 1 gives 8.
                        bordersColorIndex = (bordersColorIndex + 1) % bordersColorList.Length;
                    }
                    else
                    {
                        bordersColorIndex--;
                        if (bordersColorIndex == -1)
                        {
                            bordersColorIndex = bordersColorList.Length - 1;
                        }

                    }
                    RequireSaving = true;
                }
                public void switchBordersColorCallBack(object sender, System.EventArgs e)
                {
                    switchBordersColor(true);
                }

                public Color currentBordersColor()
                {
                    return bordersColorList[bordersColorIndex];
                }
                /// <summary>
                /// Toggles between kilometres and miles.
                /// </summary>
                public void switchUnits()
                {
                    RequireSaving = true;
                    if (units == Units.Kms)
                    {
                        units = Units.Miles;
                    }
                    else
                    {
                        if (units == Units.Miles)
                        {
                            units = Units.Kms;
                        }
                        else
                        {
                            throw new System.Exception("not supported " + units);
                        }
                    }
                }
                public void switchUnitsCallBack(object sender, System.EventArgs e)
                {
                    switchUnits();
                }

            } //end of nested class Settings

            /// <summary>
            /// One ordered list of up to five scores per HSList.ID, all saved together in one XML
            /// file. getRank and addNew find a list through findHSList, which maps a question list
            /// or the challenge to its ID.
            /// </summary>
            public class HighScores
            {
                public class HSList
                {
                    /// <summary>
                    /// Values index the lists array and the saved data. Their order fixes the save
                    /// file's layout, and countLists needs them to run contiguously from 0.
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
                        SouthAmerica,
                    }
                    public class Score
                    {
                        public string playerName;
                        public int score;
                        public double averageAccuracyMiles;
                        public float averageSpeedMilliSec;
                        /// <summary>
                        /// A score of -1 marks an empty slot.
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
                            playerName = name;
                        }
                    }
                    /// <summary>
                    /// Maximum entries kept per list; ranks 1 to 5 qualify.
                    /// </summary>
                    public static int nbScore = 5;
                    public ID id;
                    public List<Score> scores;
                    public string ListName;
                    public string filename { get { return this.id.ToString() + ".xml"; } }
                    /// <summary>
                    /// Pads to exactly nbScore entries with score -1, so every saved array has five
                    /// items.
                    /// </summary>
                    public Score[] scoresAsFullArray()
                    {
                        Score[] ret;
                        ret = new Score[nbScore];
                        for (int i = 0; i < nbScore; i++)
                        {
                            if (i < scores.Count)
                            {
                                ret[i] = new Score(scores[i].score, scores[i].averageAccuracyMiles, scores[i].averageSpeedMilliSec, scores[i].playerName);
                            }
                            else
                            {
                                ret[i] = new Score(-1, 0.0, 0.0f, "");
                            }
                        }
                        return ret;
                    }
                    /// <summary>
                    /// Inverse of scoresAsFullArray: drops slots scored -1. Expects at least
                    /// nbScore entries.
                    /// </summary>
                    public void Load(Score[] scoresAsFullArray)
                    {
                        scores.Clear();
                        for (int i = 0; i < nbScore; i++)
                        {
                            if (scoresAsFullArray[i].score != -1)
                            {
                                scores.Add(scoresAsFullArray[i]);
                            }
                        }
                    }
                    /// <summary>
                    /// The 1-based rank a new score would take. It counts existing scores that are
                    /// at least as high, so a tie ranks below them. Example: scores 900, 700, 500
                    /// and a new 700 give rank 3. An empty list gives 1, and a full list whose
                    /// scores are all higher gives 6, above nbScore.
                    /// </summary>
                    public int getRank(int newScore)
                    {
                        int nbHighScores;
                        int i;
                        nbHighScores = scores.Count;
                        i = 1;
                        while ((i - 1 < nbHighScores) && (scores[i - 1].score >= newScore))
                        {
                            i++;
                        }
                        return i;
                    }
                    /// <summary>
                    /// Inserts before the first strictly lower score, so on a tie the older entry
                    /// stays first, matching getRank. Then trims the list back to nbScore.
                    /// </summary>
                    public void addNew(int newScore, double averageAccuracyMiles, float averageSpeedMilliSec, string name)
                    {
                        //add + limit size of container.
                        bool done;
                        int i;
                        int nbHighScores;
                        done = false;
                        nbHighScores = scores.Count;
                        for (i = 0; (!done) && (i < nbHighScores); i++)
                        {
                            if (newScore > scores[i].score)
                            {
                                scores.Insert(i, new Score(newScore, averageAccuracyMiles, averageSpeedMilliSec, name));
                                done = true;
                            }
                        }

                        if (!done)
                        {
                            scores.Add(new Score(newScore, averageAccuracyMiles, averageSpeedMilliSec, name));
                        }

                        while (scores.Count > nbScore)
                        {
                            scores.RemoveAt(scores.Count - 1);
                        }
                    } //end addNew().
                    public HSList(ID id, string ListName)
                    {
                        this.id = id;
                        this.scores = new List<Score>();
                        this.ListName = ListName;
                    }
                } //end of nest class HighScore

                //struct to save data without the "string ListName" which is not needed as it is computed on the fly.
                [Serializable]
                public struct SaveDataOneList
                {
                    public HSList.ID id;
                    public HSList.Score[] scores;
                }
                [Serializable]
                public struct SaveData
                {
                    public SaveDataOneList[] lists;
                }

                public static string filename = "HighScores.xml";

                /// <summary>
                /// 11, the number of HSList.ID values.
                /// </summary>
                public static int nbLists = countLists();
                HSList[] lists;
                Utils.LoadSave loadSaveManager;

                public List<HSList.Score> Get(HSList.ID id)
                {
                    return lists[(int)id].scores;
                }
                public string ListName(HSList.ID id)
                {
                    return lists[(int)id].ListName;
                }

                /// <summary>
                /// Runs on the SaveHighScores thread. Writes every list with five entries each;
                /// write failures are caught here.
                /// </summary>
                public void SaveToDrive()
                {
                    SaveData data;
                    data = new SaveData();
                    data.lists = new SaveDataOneList[nbLists];
                    for (int i = 0; i < nbLists; i++)
                    {
                        data.lists[i] = new SaveDataOneList();
                        data.lists[i].id = ((HSList.ID)i);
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
                /// Any failure leaves the lists as they were. Expects the file to hold nbLists
                /// lists in ID order.
                /// </summary>
                public void LoadFromDisk()
                {
                    try
                    {
                        try
                        {
                            SaveData newData;
                            newData = loadSaveManager.Load<SaveData>(filename);
                            for (int i = 0; i < nbLists; i++)
                            {
                                lists[i].Load(newData.lists[i].scores);
                            }
                        }
                        catch (Exception)
                        { }
                    }
                    catch (FileNotFoundException)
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

                /// <summary>
                /// Builds one empty list per ID. The challenge list is named from locales and the
                /// others from locData.
                /// </summary>
                public HighScores(geo.Location.LocationData locData, Localization locales, Utils.LoadSave loadSaveManager)
                {
                    this.loadSaveManager = loadSaveManager;
                    lists = new HSList[nbLists];
                    for (int i = 0; i < nbLists; i++)
                    {
                        lists[i] = new HSList(((HSList.ID)i), (isChallenge((HSList.ID)i) ? locales.get("CHALLENGE") : locData.ListName(notChallengeListIndex((HSList.ID)i))));
                    }
                }

                private static bool isChallenge(HSList.ID id)
                {
                    return id == HSList.ID.Challenge;
                }
                private static geo.Location.LocationData.ListID notChallengeListIndex(HSList.ID id)
                {
                    switch (id)
                    {
                        case HSList.ID.Capitals: return geo.Location.LocationData.ListID.CAPITALS;
                        case HSList.ID.BigCities: return geo.Location.LocationData.ListID.BIG_CITIES;
                        case HSList.ID.USA: return geo.Location.LocationData.ListID.USA;
                        case HSList.ID.WorldHeritage: return geo.Location.LocationData.ListID.UNESCO;
                        case HSList.ID.Europe: return geo.Location.LocationData.ListID.EUROPA;
                        case HSList.ID.Asia: return geo.Location.LocationData.ListID.ASIA;
                        case HSList.ID.Africa: return geo.Location.LocationData.ListID.AFRICA;
                        case HSList.ID.Oceania: return geo.Location.LocationData.ListID.OCEANIA;
                        case HSList.ID.NorthAmerica: return geo.Location.LocationData.ListID.NORTH_AMERICA;
                        case HSList.ID.SouthAmerica: return geo.Location.LocationData.ListID.SOUTH_AMERICA;
                    }
                    throw new System.Exception("high score list id unknown : " + id);
                }
                public int getRank(bool isChallenge, geo.Location.LocationData.ListID notChallengeListID, int score)
                {
                    HSList.ID idList;

                    idList = findHSList(isChallenge, notChallengeListID);
                    return lists[(int)idList].getRank(score);
                }
                public void addNew(bool isChallenge, geo.Location.LocationData.ListID notChallengeListID, int score, double averageAccuracyMiles, float averageSpeedMilliSec, string name)
                {
                    int index;

                    index = (int)findHSList(isChallenge, notChallengeListID);

                    lists[index].addNew(score, averageAccuracyMiles, averageSpeedMilliSec, name);
                }

                /// <summary>
                /// When isChallenge is true the list ID is ignored.
                /// </summary>
                public static HSList.ID findHSList(bool isChallenge, geo.Location.LocationData.ListID notChallengeListID)
                {
                    if (isChallenge)
                    {
                        return HSList.ID.Challenge;
                    }
                    switch (notChallengeListID)
                    {
                        case geo.Location.LocationData.ListID.AFRICA:
                            return HSList.ID.Africa;
                        case geo.Location.LocationData.ListID.ASIA:
                            return HSList.ID.Asia;
                        case geo.Location.LocationData.ListID.BIG_CITIES:
                            return HSList.ID.BigCities;
                        case geo.Location.LocationData.ListID.CAPITALS:
                            return HSList.ID.Capitals;
                        case geo.Location.LocationData.ListID.EUROPA:
                            return HSList.ID.Europe;
                        case geo.Location.LocationData.ListID.NORTH_AMERICA:
                            return HSList.ID.NorthAmerica;
                        case geo.Location.LocationData.ListID.OCEANIA:
                            return HSList.ID.Oceania;
                        case geo.Location.LocationData.ListID.SOUTH_AMERICA:
                            return HSList.ID.SouthAmerica;
                        case geo.Location.LocationData.ListID.UNESCO:
                            return HSList.ID.WorldHeritage;
                        case geo.Location.LocationData.ListID.USA:
                            return HSList.ID.USA;
                    }
                    throw new System.Exception("find high score list, unknown id for " + isChallenge + " / " + notChallengeListID);
                }
                /// <summary>
                /// Counts enum values by walking up from Challenge (0) until a value is not
                /// defined. 0..10 are defined, so it returns 11.
                /// </summary>
                static int countLists()
                {
                    HSList.ID i;
                    i = HSList.ID.Challenge;
                    while (System.Enum.IsDefined(typeof(HSList.ID), i))
                    {
                        i++;
                    }
                    return (int)i;
                }
            } //end of nested class HighScores

        } //end of nested class UserData

        /// <summary>
        /// Loads the four SpriteFonts. The UI font's line spacing is widened by 25% and the menu
        /// font's doubled.
        /// </summary>
        public class Fonts
        {
            /// <summary>
            /// Font to use in the game.
            /// </summary>
            SpriteFont Arial14;
            SpriteFont BD_HD;
            SpriteFont BD_HD_MENU;
            SpriteFont BD_HD_BIG;
            public SpriteFont UI { get { return BD_HD; } }
            public SpriteFont UI_MENU { get { return BD_HD_MENU; } }
            public SpriteFont UI_BIG { get { return BD_HD_BIG; } }
            public SpriteFont Arial { get { return Arial14; } }
            public void Load(ContentManager Content)
            {
                this.Arial14 = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts/Arial14");

                this.BD_HD = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts/BD_HD");
                this.BD_HD.LineSpacing = (int)(BD_HD.LineSpacing * 1.25f);

                this.BD_HD_MENU = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts/BD_HD_MENU");
                this.BD_HD_MENU.LineSpacing = (int)(BD_HD_MENU.LineSpacing * 2f);

                this.BD_HD_BIG = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts/BD_HD_BIG");
            }
            public SpriteFont current()
            {
                return this.Arial14;
            }

        }//end of nested class Fonts

        /// <summary>
        /// Globe skins (day, night), borders, and the cross-fade between skins. current and
        /// previous index namesList. transitionRatio goes from 0 to 1 over 60 frames after a switch
        /// and stays at 1 when idle. update also sets the border colour: white on the night skin
        /// and the user's colour on the day skin, blended during a switch.
        /// </summary>
        public class Planets
        {
            public static string NameSummer = "world.topography.summer";
            public static string NameNight = "world.night";

            private static int transitionBordersActivateNbFrames = 20;
            public enum SkinID { Day, Night }
            /// <summary>
            /// Globe radius in world units; flags and the path are placed at this distance.
            /// </summary>
            public static float rayonModelWorld = 5f;
            public static string[] namesList = { NameSummer, NameNight };
            /// <summary>
            /// 2 skins.
            /// </summary>
            public static int skinsNumber = namesList.Length;
            private UserData.Settings userDataSettings;
            private Lighting lighting;
            /// <summary>
            /// Border fade-in progress. It starts at 0 and rises to 1 over 20 frames of border
            /// drawing.
            /// </summary>
            private float transitionBordersActivate = 0;

            static int transitionNbFrames = 60;
            ModelAlpha[] models;
            public Planets(UserData.Settings userDataSettings, Lighting lighting)
            {
                this.userDataSettings = userDataSettings;
                this.lighting = lighting;
                this.current = 0;
                this.previous = 0;
                this.transitionRatio = 1;
                this.models = new ModelAlpha[skinsNumber];
                this.borders = new Borders();
                this.borders.model = new ModelAlpha();
                this.borders.modelUSAFedStates = new ModelAlpha();

                this.borders.model.Alpha = Borders.Alpha;
                this.borders.modelUSAFedStates.Alpha = Borders.Alpha;
            }
            /// <summary>
            /// The skin index comes from the name. models at that index must be loaded before
            /// render uses it.
            /// </summary>
            public void loadSkinWithName(Microsoft.Xna.Framework.Game game, Microsoft.Xna.Framework.Content.ContentManager Content, string skinName)
            {
                SkinID id;
                id = getSkinIdWithName(skinName);
                this.models[(int)id] = new ModelAlpha();
                this.models[(int)id].model = Content.Load<Microsoft.Xna.Framework.Graphics.Model>(namesList[(int)id]);
            }
            private static SkinID getSkinIdWithName(string skinName)
            {
                if (skinName == NameSummer)
                {
                    return SkinID.Day;
                }
                if (skinName == NameNight)
                {
                    return SkinID.Night;
                }
                throw new System.Exception("unknown skin name " + skinName);
            }
            public class Borders
            {
                public static float Alpha = 0.5f;
                public static Microsoft.Xna.Framework.Graphics.Color ColorNight = Color.White;
                public ModelAlpha model;
                public ModelAlpha modelUSAFedStates;
                public Microsoft.Xna.Framework.Graphics.Color color;
                private static float debugOffsetBorders_Y = MathHelper.ToRadians(-0.15f);
                private static float debugOffsetBorders_Z = (0f);
                /// <summary>
                /// Scales the world borders by 1.0001, slightly out from the skin surface, and
                /// turns them by -0.15° about Y. The USA borders are drawn without it.
                /// </summary>
                public static Matrix matrixDecalage =
                    Matrix.CreateScale(1.0001f) * Matrix.CreateRotationY(debugOffsetBorders_Y) * Matrix.CreateRotationZ(debugOffsetBorders_Z);
                public void load(Microsoft.Xna.Framework.Content.ContentManager Content)
                {
                    this.model.model = Content.Load<Microsoft.Xna.Framework.Graphics.Model>("world.borders.only.fat");
                }
                public void loadUSAFedStates(Microsoft.Xna.Framework.Content.ContentManager Content)
                {
                    this.modelUSAFedStates.model = Content.Load<Microsoft.Xna.Framework.Graphics.Model>("world.borders.us.fedstates");
                }
            }
            public Borders borders;
            public int current;
            public int previous;
            public float transitionRatio;
            /// <summary>
            /// Starts a cross-fade to skinIndex if it differs from the current skin, and sets the
            /// background alpha for the new skin. Switching to the current skin does nothing.
            /// </summary>
            public void debugSwitchSkin(int skinIndex, Background background)
            {
                if (skinIndex > skinsNumber)
                {
                    throw new System.Exception("switchSkin(" + skinIndex + ")");
                }
                if (current != skinIndex)
                {
                    this.previous = this.current;
                    this.current = skinIndex;

                    this.transitionRatio = 0f;
                    background.setAlpha(isCurrentSkinDark());
                }
            }
            public void setSkin(SkinID id, GeoGame.Background background)
            {
                debugSwitchSkin((int)id, background);
            }
            public void debugSwitchSkin(GeoGame.Background background)
            {
                // Cycles 0 → 1 → 0.
                this.debugSwitchSkin((current + 1) % skinsNumber, background);
            }
            public bool isCurrentSkinDark()
            {
                return namesList[this.current] == NameNight;
            }
            public bool isPreviousSkinDark()
            {
                return namesList[this.previous] == NameNight;
            }
            /// <summary>
            /// Draws the current skin, or both skins during a transition, then the borders if
            /// enabled and not forbidden. The current skin fades in over the first half of the
            /// transition, and the previous one stays opaque until then and fades over the second
            /// half. At 0.25 the current alpha is SmoothStep(0, 1, 0.5) = 0.5 with the previous at
            /// 1; at 0.75 the current is 1 and the previous 0.5.
            /// </summary>
            public void render(Matrix world, Matrix cameraViewMatrix, Matrix cameraProjectionMatrix, bool AreBordersForbidden, geo.Location.LocationData.ListID currentList)
            {
                if (transitionRatio == 1f)
                {//no transition
                    DrawPerso.DrawModel(this.models[this.current], world, true, false, Color.Black, true, cameraViewMatrix, cameraProjectionMatrix, this.lighting.Direction);
                }
                else
                {
                    //previous disapear in 0.5s while current apear in 1s.
                    float alphaCurrent;
                    alphaCurrent = MathHelper.Clamp(2f * transitionRatio, 0f, 1f);

                    float alphaPrevious;
                    alphaPrevious = (transitionRatio > 0.5f ? (transitionRatio - 0.5f) * 2f : 0f);

                    this.models[this.previous].Alpha = MathHelper.SmoothStep(1f, 0f, alphaPrevious);
                    this.models[this.current].Alpha = MathHelper.SmoothStep(0f, 1f, alphaCurrent);
                    DrawPerso.DrawModel(this.models[this.previous], world, true, false, Color.Black, true, cameraViewMatrix, cameraProjectionMatrix, this.lighting.Direction);
                    DrawPerso.DrawModel(this.models[this.current], world, true, false, Color.Black, true, cameraViewMatrix, cameraProjectionMatrix, this.lighting.Direction);
                }

                if (userDataSettings.optionBordersActive && !AreBordersForbidden)
                {
                    ModelAlpha bordersModel;
                    Matrix mat;
                    Color color;
                    // USA lists use the federal-state border model, without the offset matrix.
                    switch (currentList)
                    {
                        case geo.Location.LocationData.ListID.USA:
                            bordersModel = this.borders.modelUSAFedStates;
                            mat = world;
                            break;
                        default:
                            bordersModel = this.borders.model;
                            mat = world * Planets.Borders.matrixDecalage;
                            break;
                    }
                    color = this.borders.color;

                    // Border colour alpha ramps from 0 to 255 over the first 20 frames that
                    // borders are drawn.
                    if (transitionBordersActivate != 1f)
                    {
                        transitionBordersActivate = Utils.incrementRatio(transitionBordersActivate, transitionBordersActivateNbFrames);
                        color.A = (byte)(255 * transitionBordersActivate);
                    }
                    DrawPerso.DrawModel(bordersModel, mat, true, true, color, true, cameraViewMatrix, cameraProjectionMatrix, this.lighting.Direction);
                }
            }


            /// <summary>
            /// Advances a running skin transition and recomputes the border colour. skinRatio is 1
            /// for the day skin's user colour and 0 for night's white, and it moves between the two
            /// during a transition. Dark to light at ratio 0.5 gives a colour halfway between white
            /// and the user's colour.
            /// </summary>
            public void update(GameTime gameTime)
            {
                //update skin
                if (transitionRatio != 1)
                {
                    transitionRatio = Utils.incrementRatio(transitionRatio, transitionNbFrames);

                    float skinRatio;//result is only used in GeoGame.Draw().
                    if (isPreviousSkinDark())
                    {
                        if (isCurrentSkinDark())
                        {//from dark to dark
                            skinRatio = 0;
                        }
                        else
                        {//from dark to light.
                            skinRatio = transitionRatio;//goes up.
                        }
                    }
                    else
                    {
                        if (isCurrentSkinDark())
                        {//from light to dark
                            skinRatio = 1f - transitionRatio;//goes down.
                        }
                        else
                        {//from light to light
                            skinRatio = 1f;
                        }
                    }
                    this.borders.color = Utils.LerpColor(Borders.ColorNight, this.userDataSettings.currentBordersColor(), skinRatio);
                }
                else
                {
                    if (this.isCurrentSkinDark())
                    {
                        this.borders.color = Borders.ColorNight;
                    }
                    else
                    {
                        this.borders.color = this.userDataSettings.currentBordersColor();
                    }
                }

            }

        } //end class nested Planets

        /// <summary>
        /// Attract animation shown behind the title and menus before the first question. The globe
        /// turns slowly, its latitude swings between ±50° on a cosine, and the camera comes closer
        /// at high latitudes. It also eases the light direction in over 300 frames. Once the night
        /// skin is loaded, it switches skins every 900 frames.
        /// </summary>
        public class Intro
        {
            private const float AngleMaxLati = 50f;
            static float startPosLongi = 30f;

            /// <summary>
            /// Intro camera X range: from 10 down to 10 - 1.65 = 8.35.
            /// </summary>
            static float camPosMax = (DrawPerso.camPosMaxNoLimit - 4f);
            static float camPosRange = (camPosMax - DrawPerso.camPosMin) * 0.55f;
            static int lightingNbFrames = 300;
            static Vector3 lightingStartDir = Vector3.Normalize(new Vector3(0.4f, 0, 1));
            enum State
            {
                NotStarted,
                Started,
                Finished
            }
            private State state;
            private DrawPerso draw;
            private Zoom zoom;
            private Rotation rotation;
            private CallBacks callBacks;
            int i;
            float lightingRatio;
            public Intro(GeoGame game)
            {
                this.callBacks = game.callBacks;
                this.draw = game.draw;
                this.zoom = game.zoom;
                this.rotation = game.rotation;
                this.i = 1;
                this.lightingRatio = 0;
                // Starts at latitude 0 and longitude 30°, without clamp checks.
                game.rotation.setRotationWithoutTransition(new LocationData.LocationAnglesDeg(0, startPosLongi));
            }
            /// <summary>
            /// Once Finished, the intro never restarts; only the lighting ease continues.
            /// </summary>
            public void DisableIfNecessary()
            {
                if (this.state == State.Started)
                {
                    this.state = State.Finished;
                }
            }
            public void EnableIfNecessary()
            {
                if (this.state == State.NotStarted)
                {
                    this.state = State.Started;
                }
            }
            public void Update(GameTime gameTime)
            {
                if (state == State.Started || state == State.Finished)
                {
                    // Lighting keeps easing after the intro has finished, until it reaches
                    // DirectionFinal.
                    if (lightingRatio != 1f)
                    {
                        lightingRatio = Utils.incrementRatio(lightingRatio, lightingNbFrames);
                        draw.lighting.Update(Utils.SmoothStepVector3(lightingStartDir, Lighting.DirectionFinal, lightingRatio));
                    }
                }

                if (state != State.Started)
                {
                    return;
                }
                // 0.0008 rad per frame; rotateRightLeft still applies the clamp check.
                rotation.rotateRightLeft(Rotation.rotationDigitalOffset * 0.08f);
                // Latitude follows -cos(i × 0.04°) × 50°, so one full swing takes 9000 frames.
                rotation.rotateZradians = -(float)(Math.Cos(MathHelper.ToRadians((i * 0.04f) % 360)) * MathHelper.ToRadians(Intro.AngleMaxLati));

                rotation.updateRelevantVars();

                // |latitude| / 50 is used as a zoom ratio: 0° gives X = 10 and 50° gives 8.35.
                this.draw.camera3D_Position.X = Zoom.computePosXForZoomRatio(MathHelper.ToDegrees(Math.Abs(rotation.rotateZradians)) / AngleMaxLati, camPosMax, camPosRange);
                zoom.updateVariablesOnZoom();
                this.i++;

                if (this.callBacks.statusContentLoad.availableNight)
                {
                    // About every 15 s at 60 frames per second.
                    if (i % 900 == 0)
                    {
                        callBacks.debugSwitchSkin();
                    }
                }
            }
        }

        /// <summary>
        /// Parameters of the session being played: challenge or not, list, skin and level, plus
        /// points needed and border visibility for challenges. challengeLoadAndIncrement overwrites
        /// list, points, borders and skin at each level.
        /// </summary>
        public class LaunchInfo
        {
            public LaunchInfo(bool isChallenge, GeoGame.Planets.SkinID skin, LocationData.ListID listID, int levelNumber)
            {
                this.skinID = skin;
                this.listID = listID;
                this.isChallenge = isChallenge;
                this.LevelNumber = levelNumber;
            }
            public Planets.SkinID skinID;
            public LocationData.ListID listID;
            public bool isChallenge;
            public int PointsNeeded;
            public int LevelNumber;
            public bool Borders = true;
            /// <summary>
            /// Borders can be hidden only in challenges.
            /// </summary>
            public bool AreBordersForbidden
            {
                get
                {
                    if (!isChallenge)
                    {
                        return false;
                    }
                    return !Borders;
                }
            }
        }
        /// <summary>
        /// Level sequence for challenge mode. The ten lists come in this order and repeat. Each
        /// level needs 200 more points than the previous one, starting at 5000, and the skin
        /// alternates between day and night every level. After each full round of ten lists,
        /// borders are toggled.
        /// </summary>
        public class ChallengeMode
        {
            public static LocationData.ListID[] Steps = {
LocationData.ListID.CAPITALS
,LocationData.ListID.BIG_CITIES
,LocationData.ListID.USA
,LocationData.ListID.UNESCO
,LocationData.ListID.EUROPA
,LocationData.ListID.ASIA
,LocationData.ListID.AFRICA
,LocationData.ListID.NORTH_AMERICA
,LocationData.ListID.SOUTH_AMERICA
,LocationData.ListID.OCEANIA
};
            static int ScoreMinInitial = 5000;
            static int ScoreMinIncrement = 200;

            public int ScoreMin;
            public bool Borders;
            public GeoGame.Planets.SkinID SkinID;
            public int currentStepNumber;
            public void reset(Session.Score score)
            {
                score.totalScoreChallenge = 0;
                score.averageAccuracyChallenge = 0;
                score.averageSpeedChallenge = 0f;
                currentStepNumber = 0;

                ScoreMin = ScoreMinInitial;
                SkinID = GeoGame.Planets.SkinID.Day;
                Borders = true;
            }
            /// <summary>
            /// Example: after reset the state is step 0, 5000 points, day. One Next gives step 1,
            /// 5200 points, night; the next gives step 2, 5400 points, day. At step 10 borders turn
            /// off for the second round.
            /// </summary>
            public void Next()
            {
                currentStepNumber++;
                ScoreMin += ScoreMinIncrement;
                this.SkinID++;
                // Incrementing past Night leaves the enum range, so it wraps back to Day.
                if (!System.Enum.IsDefined(typeof(GeoGame.Planets.SkinID), SkinID))
                {
                    SkinID = GeoGame.Planets.SkinID.Day;
                }
                var tmpSkinID = SkinID;
                if ((currentStepNumber % Steps.Count()) == 0)
                {
                    Borders = !Borders;
                    if ((Steps.Count() % 2) == 0)
                    {
                        SkinID = tmpSkinID;
                    }
                }
            }
            /// <summary>
            /// Steps repeat: step 10 is CAPITALS again.
            /// </summary>
            public Location.LocationData.ListID Current { get { return Steps[currentStepNumber % Steps.Length]; } }
        }
        /// <summary>
        /// This class is a way to launch long operations in background.
        /// The background launch thread is "fire and (may) forget".
        /// It is not possible to retrieve the return of the launched function.
        /// The callback is prone to destroy and clean the allocated memory (implicit clean).
        /// At the moment, background jobs are low priority, except the startup loading. 
        /// </summary>
        public class BackgroundLaunch
        {
            Utils.Threading.ManagedThread ThreadLoadSettingsAndHighScores;
            Utils.Threading.ManagedThread ThreadLoadCountryFlag;
            Utils.Threading.ManagedThread ThreadSaveSettings;
            Utils.Threading.ManagedThread ThreadSaveHighScores;
            Utils.Threading.ManagedThread ThreadStartupLoadContent;
            int nbItems;
            GeoGame.CallBacks gameCallBacks;
            /// <summary>
            /// True when no task of that ID is running. Launch clears it and the finish callback
            /// sets it again.
            /// </summary>
            bool[] finisedStates;
            public enum ID { LoadSettingsAndHighScores = 0, LoadCountryFlag = 1, SaveSettings = 2, SaveHighScores = 3, StartupLoadContent = 4 }
            public bool isFinished(ID id)
            {
                return finisedStates[(int)id];
            }
            /// <summary>
            /// Creates a new managed thread with one task per launch. The finish callback marks the
            /// ID free and kills that thread. Throws if the same ID is still running, so callers
            /// that may repeat, like Update's settings load, check isFinished first.
            /// </summary>
            public void Launch(ID id)
            {
                if (!finisedStates[(int)id])
                {
                    throw new System.Exception("background launch thread : error not finished " + id);
                }
                finisedStates[(int)id] = false;

                switch (id)
                {
                    case ID.LoadSettingsAndHighScores:
                        ThreadLoadSettingsAndHighScores = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.BelowNormal);
                        ThreadLoadSettingsAndHighScores.AddTask(new Utils.Threading.ThreadTask(gameCallBacks.LoadSettingsAndHighScores, callBackFinished_KillOnFinish, (int)id));
                        break;
                    case ID.LoadCountryFlag:
                        ThreadLoadCountryFlag = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.BelowNormal);
                        ThreadLoadCountryFlag.AddTask(new Utils.Threading.ThreadTask(gameCallBacks.LoadCountryFlag, callBackFinished_KillOnFinish, (int)id));
                        break;
                    case ID.SaveSettings:
                        // Skips the save while another save runs. The finished flag is set back,
                        // so a later launch of this ID does not throw.
                        if (!gameCallBacks.SavingInProgress)
                        {
                            ThreadSaveSettings = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.BelowNormal);
                            ThreadSaveSettings.AddTask(new Utils.Threading.ThreadTask(gameCallBacks.SaveUserSettings, callBackFinished_NotifyEndSaving_KillOnFinish, (int)id));
                        }
                        else
                            finisedStates[(int)id] = true;
                        break;
                    case ID.SaveHighScores:
                        if (!gameCallBacks.SavingInProgress)
                        {
                            ThreadSaveHighScores = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.BelowNormal);
                            ThreadSaveHighScores.AddTask(new Utils.Threading.ThreadTask(gameCallBacks.SaveHighScores, callBackFinished_NotifyEndSaving_KillOnFinish, (int)id));
                        }
                        else
                            finisedStates[(int)id] = true;
                        break;
                    case ID.StartupLoadContent:
                        // Startup loading runs at above-normal priority and every other task below
                        // normal.
                        ThreadStartupLoadContent = new Utils.Threading.ManagedThread(System.Threading.ThreadPriority.AboveNormal);
                        ThreadStartupLoadContent.AddTask(new Utils.Threading.ThreadTask(gameCallBacks.StartupLoadContent, callBackFinished_KillOnFinish, (int)id));
                        break;

                    default:
                        throw new System.Exception("todo : implement Launch id " + id);
                }
            }

            /// <summary>
            /// Counts the ID values the same way HighScores.countLists does, giving 5, and marks
            /// every ID free.
            /// </summary>
            public BackgroundLaunch(GeoGame.CallBacks gameCallBacks)
            {
                this.gameCallBacks = gameCallBacks;

                nbItems = 0;
                int i = 0;
                while (System.Enum.IsDefined(typeof(ID), (ID)(i++)))
                {
                    nbItems++;
                }

                finisedStates = new bool[nbItems];
                for (int j = 0; j < nbItems; j++)
                {
                    finisedStates[j] = true;
                }
            }
            private void KillAll()
            {
                for (ID it = ID.LoadSettingsAndHighScores; System.Enum.IsDefined(typeof(ID), it); it++)
                {
                    if (it != ID.StartupLoadContent)
                    {
                        Kill(it); //because "StartupLoadContent" must be finished to exit correctly.
                    }
                }
            }
            public void ExitCleanup()
            {
            }
            /// <summary>
            /// Rejects task IDs outside the enum before indexing the array.
            /// </summary>
            void callBackFinished_KillOnFinish(int taskId)
            {
                if (!System.Enum.IsDefined(typeof(ID), (ID)taskId))
                {
                    throw new System.Exception("big problem, taskId is not correct " + taskId);
                }
                else
                {
                    finisedStates[taskId] = true;
                    Kill((ID)taskId);
                }
            }

            /// <summary>
            /// Save tasks clear savingInProgress before the ID is marked free.
            /// </summary>
            void callBackFinished_NotifyEndSaving_KillOnFinish(int taskId)
            {
                gameCallBacks.SavingFinished(taskId);
                callBackFinished_KillOnFinish(taskId);
            }

            void Kill(ID id)
            {
                bool killImmediate;
                killImmediate = false;

                switch (id)
                {
                    case ID.LoadSettingsAndHighScores:
                        if (killImmediate)
                        {
                            ThreadLoadSettingsAndHighScores.KillImmediately();
                        }
                        else
                        {
                            ThreadLoadSettingsAndHighScores.Kill();
                        }
                        break;
                    case ID.LoadCountryFlag:
                        if (killImmediate)
                        {
                            ThreadLoadCountryFlag.KillImmediately();
                        }
                        else
                        {
                            ThreadLoadCountryFlag.Kill();
                        }
                        break;
                    case ID.SaveSettings:
                        if (killImmediate)
                        {
                            ThreadSaveSettings.KillImmediately();
                        }
                        else
                        {
                            ThreadSaveSettings.Kill();
                        }
                        break;
                    case ID.SaveHighScores:
                        if (killImmediate)
                        {
                            ThreadSaveHighScores.KillImmediately();
                        }
                        else
                        {
                            ThreadSaveHighScores.Kill();
                        }
                        break;
                    case ID.StartupLoadContent:
                        if (killImmediate)
                        {
                            ThreadStartupLoadContent.KillImmediately();
                        }
                        else
                        {
                            ThreadStartupLoadContent.Kill();
                        }
                        break;

                    default:
                        throw new System.Exception("todo : implement kill thread id " + id);
                }
            }

        }//end of nested class BackgroundLaunch

        /// <summary>
        /// Startup load steps. LoadContentStepByStep handles them, and CallBacks.StartupLoadContent
        /// fixes the order they run in.
        /// </summary>
        public enum LoadingStatus { NONE, POST_INIT_VARS, SHADER_EFFECTS, TEST_LOCATION_DATA, TEXTURE_MISC, THREE_D_MODEL_FLAG, TEXTURE_BACKGROUND, TEXTURE_BORDERS, TEXTURE_BORDERS_USA, TEXTURE_NIGHT, TEXTURE_DAY, UI, DONE };

        //members.
        int WIDTH, HEIGHT;
        /// <summary>
        /// Where the player confirmed, as (latitude, longitude) degrees. changeState may shift the
        /// longitude by 360 so the fly-to takes the short way.
        /// </summary>
        geo.Location.LocationData.LocationAnglesDeg locationChosen;
        /// <summary>
        /// The current question's target, picked in changeState when entering CHOOSING.
        /// </summary>
        geo.Location.LocationData.Location locationToFind;
        LocationData locData;
        UIclass UI;
        Input input;
        Chemin chemin;
        Background background;
        Flags flags;
        public Intro intro;
        public Session session;
        View view;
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
        public ScreenManager menu;
        public CallBacks callBacks;
        public ChallengeMode challengeMode;
        /// <summary>
        /// Incremented once per Update; Input uses it to pace repeated actions.
        /// </summary>
        int currentFrame; public int CurrentFrame
        {
            get
            {
                return currentFrame;
            }
        }
        /// <summary>
        /// Null until NewSessions sets it; isInputAllowed checks for null.
        /// </summary>
        LaunchInfo launchInfo;
        Utils.LoadSave loadSaveManager;
        BackgroundLaunch backgroundLaunch;

        //matrix for rotation transition.
        Matrix matrixWorld = new Matrix();


        /// <summary>
        /// Only the GraphicsDeviceManager and the content root are set here. Everything else waits
        /// for Initialize and the startup thread.
        /// </summary>
        public GeoGame()
        {
            this.draw = new DrawPerso(this);
            Content.RootDirectory = loadingContentRootDirName;
            this.Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Set the members to initial values.
        /// </summary>
        protected override void Initialize()
        {
            // The viewport size and the SpriteBatch come from the graphics device. The splash
            // textures and fonts load here on the main thread so the splash screen can draw at
            // once. Everything else goes to the startup loading thread launched last.
            base.Initialize();
            WIDTH = draw.device.GraphicsDevice.Viewport.Width;
            HEIGHT = draw.device.GraphicsDevice.Viewport.Height;
            draw.Initialize();
            callBacks = new CallBacks(this);
            this.splashScreen = new SplashScreen(this.callBacks);
            UI = new UIclass(callBacks);
            UI.texBlack = this.Content.Load<Texture2D>("misc-textures/black");
            UI.texPresents = this.Content.Load<Texture2D>("misc-textures/presents");
            UI.texMyNameBig = this.Content.Load<Texture2D>("misc-textures/myNameBig960");
            UI.texGameNameBig = this.Content.Load<Texture2D>("misc-textures/gameNameBig720");
            UI.texMyNameWhiteBG = this.Content.Load<Texture2D>("misc-textures/myNameWhiteBG604");
            splashScreen.Initialize(WIDTH, HEIGHT, UI.texBlack, UI.texMyNameBig, UI.texPresents, UI.texGameNameBig);

            this.state = new State(callBacks);
            this.state.Initialize();
            this.state.current = GeoGame.State.StateType.SPLASH_SCREEN;
            this.fonts = new Fonts();
            this.fonts.Load(this.Content);
            this.backgroundLaunch = new BackgroundLaunch(this.callBacks);
            this.backgroundLaunch.Launch(BackgroundLaunch.ID.StartupLoadContent);
        }

        void InitializePost()
        {
            // Runs as the first startup step, on the loading thread. Order matters: locales before
            // locData.LoadContent, which takes them; locData and locales before userData, for the
            // high score list names; userData before Session and Planets; draw, zoom and rotation
            // before Intro, which reads them in its constructor. draw.InitializePost sets the
            // camera range before the first zoom ratio and view updates.
            this.loadSaveManager = new Utils.LoadSave(GeoGame.GameName);
            this.userData = new GeoGame.UserData();
            this.locales = new Localization();
            locales.LoadContent("\\" + GeoGame.loadingContentRootDirName + "\\Data\\strings\\");
            this.locData = new geo.Location.LocationData(this, "\\" + GeoGame.loadingContentRootDirName + "\\Data\\location\\");
            locData.LoadContent(locales);
            this.userData.Initialize(loadSaveManager, locData, locales);
            this.input = new Input(this);
            this.input.InitializePost();
            session = new GeoGame.Session(userData);
            this.chemin = new GeoGame.Chemin();
            this.background = new GeoGame.Background();
            this.locationChosen = new Location.LocationData.LocationAnglesDeg();
            this.locationToFind = new Location.LocationData.Location();
            view = new GeoGame.View(this);
            this.planets = new GeoGame.Planets(userData.settings, draw.lighting); ;

            zoom = new Zoom(this.draw, this.background);
            rotation = new Rotation(this);
            intro = new Intro(this);
            challengeMode = new ChallengeMode();

            this.chemin.solutionPtrVertexDeclaration = new VertexDeclaration(this.draw.device.GraphicsDevice, VertexPositionColor.VertexElements);
            this.chemin.cheminPoints = new List<VertexPositionColor>();
            this.chemin.cheminIndices = new List<int>();

            this.background.initialise(this.planets.isCurrentSkinDark(), WIDTH, HEIGHT);
            this.draw.InitializePost();
            // Builds matrixWorld from the initial rotation set by Intro's constructor.
            this.UpdateMatrixWorld();
            this.directionMoveToCorrect = new GeoGame.DirectionDeplacement();
            zoom.updateZoomRatio();
            draw.updateMatrixView();

            this.UI.InitializePost(WIDTH, HEIGHT);
            state.highScoreListToShow = (UserData.HighScores.HSList.ID)(-1);
        } //end InitializePost();

        //start-up loading by steps.
        protected void LoadContentStepByStep(LoadingStatus loadingStatus)
        {
            // One case per step; a step without a case does nothing.
            switch (loadingStatus)
            {
                case LoadingStatus.POST_INIT_VARS:
                    InitializePost();
                    break;
                case LoadingStatus.TEXTURE_BORDERS:
                    this.planets.borders.load(this.Content);
                    break;
                case LoadingStatus.TEXTURE_BORDERS_USA:
                    this.planets.borders.loadUSAFedStates(this.Content);
                    break;

                case LoadingStatus.TEXTURE_BACKGROUND:
                    this.background.backgroundOriginal = this.Content.Load<Texture2D>("misc-textures\\background1");
                    this.background.updateBackgroundTexture(this.rotation.rotateYradians, this.rotation.rotateZradians);
                    break;
                case LoadingStatus.TEXTURE_DAY:
                    this.planets.loadSkinWithName(this, this.Content, Planets.NameSummer);
                    break;
                case LoadingStatus.TEXTURE_NIGHT:
                    this.planets.loadSkinWithName(this, this.Content, Planets.NameNight);
                    break;
                case LoadingStatus.SHADER_EFFECTS:
                    this.chemin.cheminEffect = this.Content.Load<Effect>("effects\\Chemin");
                    break;
                case LoadingStatus.TEXTURE_MISC:
                    UI.texBlank = this.Content.Load<Texture2D>("misc-textures\\white");
                    UI.texSight = this.Content.Load<Texture2D>("misc-textures\\sight100");
                    break;
                case LoadingStatus.THREE_D_MODEL_FLAG:
                    // One texture slot per flag in the location data.
                    flags = new Flags(this, this.locData.getFlagListLength());
                    flags.loadModel(this.Content.Load<Model>("flag.body"));
                    flags.loadAnimations();
                    flags.loadUserFlagTexture(this.Content.Load<Texture2D>("misc-textures\\flaguser"));
                    break;
                case LoadingStatus.UI:
                    {
                        this.menu = new ScreenManager(this, this.UI.texBlank);
                        this.menu.LoadMenus(UI.texBlank, UI.texMyNameWhiteBG, this.locData);
                        this.Components.Add(this.menu);
                    }
                    break;
            }
        } //end LoadContentStepByStep

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Per-frame logic in layers that unlock as loading progresses. Before the day skin is
        /// ready, only the splash screen updates. After that, input, intro and skins also update.
        /// Once all content is loaded, session scoring and the current state's logic run too. State
        /// changes go through changeState, which does their one-off setup.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            this.currentFrame++;

            base.Update(gameTime);

            //portion only for initializes and splash screen.
            if (!this.state.statusContentLoad.availableBackgroundAndDay)
            {
                this.splashScreen.Update(false, gameTime);
                return;//update nothing more while the first content is loading.
            }
            // Passing true lets the splash screen fade out once its 8-second mark has passed.
            this.splashScreen.Update(true, gameTime);

            //in between the end of the second part of the SplashScreen and the end of initialisation, display is same as in this part :
            if (this.state.current == State.StateType.SPLASH_SCREEN)
            {
                // Starts the intro animation once the logo has been shown long enough.
                if (splashScreen.FinishedSecondPart(gameTime))
                {
                    this.intro.EnableIfNecessary();
                }
            }

            // Losing window focus while no menu is open toggles pause, once a pad has been chosen.
            if (!IsActive && !menu.GlobalMenuSwitch)
            {//trigger pause by window losing focus.
                if (input.PadIndexFound)
                {
                    callBacks.SwitchPause();
                }
            }
            input.Update(gameTime);

            intro.Update(gameTime);
            this.planets.update(gameTime);

            if (!state.statusContentLoad.availableAll)
            {//post init in progress.
                return;
            }
            // Shows the saving screen for as long as a save thread runs.
            if (state.savingInProgress)
            {
                menu.savingScreen.EnableIfNecessary();
            }
            else
            {
                menu.savingScreen.DisableIfNecessary();
            }

            // isInputAllowed throws outside CHOOSING, hence the guard. distanceUpToThisFrame feeds
            // accuracy scoring during the fly-to-correct.
            session.update(gameTime, state.current, menu.GlobalMenuSwitch, locales, state.distanceUpToThisFrame, (state.current == State.StateType.CHOOSING) ? this.isInputAllowed(gameTime) : false);
            switch (state.current)
            {
                case State.StateType.SPLASH_SCREEN:
                    // Leaves the splash state as soon as the black backdrop starts fading.
                    if (this.splashScreen.HasAlmostEnded)
                    {
                        changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
                    }
                    break;
                case State.StateType.BETWEEN_SESSIONS:
                    {
                        // Between sessions, with a pad chosen and no menu open. With no list to
                        // show, it follows the save manager's states: choose a storage device,
                        // launch the background load, then open the main menu once settings are
                        // reported loaded. With a just-earned list, the main menu opens on that
                        // list.
                        if (this.input.PadIndexFound && !this.menu.GlobalMenuSwitch)
                        {
                            if (state.highScoreListToShow == (GeoGame.UserData.HighScores.HSList.ID)(-1))
                            {
                                switch (loadSaveManager.state)
                                {
                                    case Utils.LoadSave.State.DeviceNotChosen:
                                        this.loadSaveManager.ChooseDevice(this.input.PlayerIndex);
                                        break;
                                    case Utils.LoadSave.State.DeviceChosen:
                                        // Launched only while no load task is running, since
                                        // Launch throws otherwise.
                                        if (this.backgroundLaunch.isFinished(BackgroundLaunch.ID.LoadSettingsAndHighScores))
                                        {
                                            this.backgroundLaunch.Launch(BackgroundLaunch.ID.LoadSettingsAndHighScores);
                                        }
                                        break;
                                    case Utils.LoadSave.State.SettingsLoaded:
                                        this.UI.FPSresetWorst();
                                        this.menu.ShowMainMenu();
                                        break;
                                }
                            }
                            else
                            {//"hide" main menu but keep enable.
                                this.UI.FPSresetWorst();
                                this.menu.ShowMainMenu(state.highScoreListToShow);
                            }
                        }
                    }
                    break;
                case State.StateType.CHOOSING:
                    {
                        // A move to the start position eases camera X and both angles over 120
                        // frames. Start and end are captured on its first frame, while the ratio
                        // is still 0.
                        if (state.choosingMoveToStartPos_ratio != 1)
                        {
                            if (state.choosingMoveToStartPos_ratio == 0f)
                            {
                                state.choosingMoveToStartPos_beginning = view.getCurrent();
                                state.choosingMoveToStartPos_end = locData.getCurrentListStartPos();
                                state.choosingMoveToStartPos_beginning_posX = this.draw.camera3D_Position.X;
                            }
                            draw.camera3D_Position.X = MathHelper.SmoothStep(state.choosingMoveToStartPos_beginning_posX, DrawPerso.camPosXAfterZoomOut, state.choosingMoveToStartPos_ratio);
                            this.rotation.rotateZradians = MathHelper.SmoothStep(MathHelper.ToRadians(state.choosingMoveToStartPos_beginning.angleLat), MathHelper.ToRadians(state.choosingMoveToStartPos_end.angleLat), state.choosingMoveToStartPos_ratio);
                            this.rotation.rotateYradians = MathHelper.SmoothStep(MathHelper.ToRadians(state.choosingMoveToStartPos_beginning.angleLong), MathHelper.ToRadians(state.choosingMoveToStartPos_end.angleLong), state.choosingMoveToStartPos_ratio);
                            updateVariablesOnRotationOrZoom();

                            // Clamped at 1, which ends the move.
                            state.choosingMoveToStartPos_ratio += 1f / (State.choosingMoveToStartPos_NbFrames);
                            state.choosingMoveToStartPos_ratio = MathHelper.Clamp(state.choosingMoveToStartPos_ratio, 0, 1);
                        }
                        else
                        {
                            // Asks for the session's skin every frame. setSkin does nothing once
                            // it is current, and isInputAllowed stays false until its fade ends.
                            this.planets.setSkin(this.launchInfo.skinID, this.background);
                            if (this.isInputAllowed(gameTime))
                            {
                                // Starts the question once; the timer then runs until the player
                                // answers.
                                if (!this.session.isTimerRunning())
                                {
                                    this.UI.FPSresetWorst();
                                    session.startChoosing(gameTime, locationToFind.toDescription());
                                    menu.NewQuestion(locData.QuestionType, locationToFind.name, locationToFind.country, locationToFind.continent, locationToFind.province, locationToFind.pop);
                                    menu.scoreScreen.UpdateScoreQuestion(launchInfo.isChallenge ? session.score.totalScoreChallengeString : session.score.totalScoreSessionString);
                                }
                            }
                        }
                    }
                    break;
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    {
                        // Drops the user flag over dropRedPinNbFrames frames.
                        flags.updateMatrixFlagUser(this.zoom.zoomRatioGlobal, state.dropRedPinRatio);
                        flags.animationFlagUser.Update(gameTime, directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West);
                        state.dropRedPinRatio = Utils.incrementRatio(state.dropRedPinRatio, state.dropRedPinNbFrames);

                        // -1 means not started. The timer is armed on the first frame of this
                        // state and checked afterwards. A skip (skipAnim) moves on without
                        // waiting.
                        if (state.timerStareAtChosenLoc == -1)
                        {
                            state.timerStareAtChosenLoc = Utils.launchTimer(gameTime, State.timerStareAtChosenLocVALUE);
                        }
                        if (state.timerStareAtChosenLoc != -1)
                        {
                            if (Utils.isTimerElapsed(state.timerStareAtChosenLoc, gameTime) || this.userData.settings.skipAnim)
                            {
                                state.timerStareAtChosenLoc = -1;
                                this.changeState(GeoGame.State.StateType.SOLUTION_MOVE_TO_CORRECT, gameTime);
                            }
                        }
                    }
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    {
                        flags.animationFlagUser.Update(gameTime, directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.West);
                        flags.animationFlagCountry.Update(gameTime, directionMoveToCorrect.directionLongi == DirectionDeplacement.EW.East);
                        UpdateStateMoveToCorrect(gameTime);
                    }
                    break;
                case State.StateType.NEW_HIGH_SCORE:
                    {
                        // Once the name is entered, every remembered score is added under it. The
                        // list shown afterwards is the one with the best (lowest) rank, measured
                        // before that score is added; on equal ranks the first one wins.
                        if (this.menu.keyboardScreen.Finished)
                        {
                            if (state.AnyHighScoreInTheseSessions)
                            {
                                //keep seeing high score list.
                                int bestRank;
                                bestRank = UserData.HighScores.HSList.nbScore + 1;
                                foreach (var hs in state.highScoresInTheseSessions)
                                {
                                    int rank;
                                    rank = this.userData.highScores.getRank(hs.isChallenge, hs.notChallengeListID, hs.score);
                                    if (rank < bestRank)
                                    {
                                        bestRank = rank;
                                        this.state.highScoreListToShow = GeoGame.UserData.HighScores.findHSList(hs.isChallenge, hs.notChallengeListID);
                                    }
                                    this.userData.highScores.addNew(hs.isChallenge, hs.notChallengeListID, hs.score, hs.averageAccuracyMiles, hs.averageSpeedMilliSec, this.menu.keyboardScreen.Value);
                                }
                                // Clearing sends the next frames to the else branch, which waits
                                // until the keyboard screen is hidden, then saves and returns
                                // between sessions.
                                state.HighScoresInTheseSessionsClear();
                                this.menu.keyboardScreen.Disable();
                            }
                            else //save high scores once the keyboard screen is hidden.
                            {
                                if (this.menu.keyboardScreen.ScreenState == geo.UI.ScreenManager.ScreenState.Hidden)
                                {
                                    this.backgroundLaunch.Launch(BackgroundLaunch.ID.SaveHighScores);
                                    this.changeState(State.StateType.BETWEEN_SESSIONS, gameTime);
                                }
                            }
                        }
                    }
                    break;
            }



            // The sight colour follows the skin even during transitions.
            this.UI.update(this.state.current, this.planets.isCurrentSkinDark(), this.planets.isPreviousSkinDark(), this.planets.transitionRatio);
        } //end Update().

        /// <summary>
        /// Move from the chosen location to the correct location, then stare at it and zoom out before the next question.
        /// </summary>
        private void UpdateStateMoveToCorrect(GameTime gameTime)
        {

            // Two phases. While moveToCorrectRatio is below 1, each frame eases camera X and both
            // angles from the chosen spot toward the target, extends the path and moves the flags.
            // After that it records accuracy once, stares for 4 seconds (less when skipped), zooms
            // out over 60 frames, and moves to CHOOSING or END_SESSION.
            if (state.moveToCorrectRatio != 1f)
            {
                float increment;
                if (!userData.settings.skipAnim)
                {
                    increment = 1f / State.moveToCorrectNbFrames;
                }
                else
                {
                    // Skipping runs the animation three times faster: 40 frames instead of 120.
                    increment = (1f / State.moveToCorrectNbFrames) * 3f;
                }

                state.moveToCorrectRatio += increment;
                state.moveToCorrectRatio = MathHelper.Clamp(state.moveToCorrectRatio, 0f, 1f);

                this.draw.camera3D_Position.X = MathHelper.SmoothStep(state.camPosOnChoosing, state.moveFromChosenToCorrectLoc_finalPosX, state.moveToCorrectRatio);
                LocationData.LocationAnglesDeg endPosDeg;
                endPosDeg = LocationData.convertLatLongToAnglesDeg(locationToFind);
                float current_rotationY_radian;
                float current_rotationZ_radian;
                // The previous angles are kept so this frame's step can be measured.
                current_rotationY_radian = this.rotation.rotateYradians;
                current_rotationZ_radian = this.rotation.rotateZradians;
                // Eases from the chosen spot. changeState may have shifted its longitude by 360°
                // so this path goes the short way across ±180°.
                this.rotation.rotateYradians = MathHelper.SmoothStep(MathHelper.ToRadians(locationChosen.angleLong), MathHelper.ToRadians(endPosDeg.angleLong), state.moveToCorrectRatio);
                this.rotation.rotateZradians = MathHelper.SmoothStep(MathHelper.ToRadians(locationChosen.angleLat), MathHelper.ToRadians(endPosDeg.angleLat), state.moveToCorrectRatio);
                chemin.update(state.moveToCorrectRatio, this.directionMoveToCorrect, matrixWorld);
                flags.updateMatrixFlagCountry(state.current, state.moveToCorrectRatio, this.zoom.zoomRatioGlobal);
                flags.updateMatrixFlagUser(this.zoom.zoomRatioGlobal, state.dropRedPinRatio);
                updateVariablesOnRotationOrZoom();
                //rotations visual => distance for estimation computation.

                float distanceLati;
                float distanceLongi;
                float straightMile;

                // Converts this frame's angular step to miles at about 69.1 miles per degree, then
                // adds the straight-line length. 1° of longitude plus 1° of latitude gives about
                // 97.7 miles.
                distanceLongi = MathHelper.ToDegrees(Math.Abs(Utils.WrapAngleRad(this.rotation.rotateYradians - current_rotationY_radian))) * GeoGame.ConstantCircumferenceMeanMiles / 360.0f;
                distanceLati = MathHelper.ToDegrees(Math.Abs(this.rotation.rotateZradians - current_rotationZ_radian)) * GeoGame.ConstantCircumferenceMeanMiles / 360.0f;
                straightMile = (float)Math.Sqrt(distanceLongi * distanceLongi + distanceLati * distanceLati);

                state.distanceUpToThisFrame += straightMile;
            } //end if(moveToCorrectRatio != 1f)
            else
            {
                // First frame after arrival: record accuracy, show the accuracy points, arm the
                // stare timer and reset skipAnim.
                if (state.timerStareAtCorrectLoc == -1f)
                {
                    this.state.camPosXOnSolution = this.draw.camera3D_Position.X;
                    this.state.zoomOutAutoRatio = 0f;
                    session.stopCountingAccuracy();
                    this.menu.scoreScreen.NotifyShowAccuracyPoints();
                    state.timerStareAtCorrectLoc = Utils.launchTimer(gameTime, State.timerStareAtCorrectLocVALUE);
                    this.userData.settings.skipAnim = false;//restore animations for next.
                }
                else
                {//stare at correct location for time.
                    // A skip cuts the stare short only once the country flag has finished loading.
                    if (Utils.isTimerElapsed(state.timerStareAtCorrectLoc, gameTime) || (userData.settings.skipAnim && backgroundLaunch.isFinished(BackgroundLaunch.ID.LoadCountryFlag)))
                    {
                        state.is_moveToCorrectFinishing = true;
                        // Zooms out from the arrival X to 10 over 60 frames.
                        if (state.zoomOutAutoRatio < 1f)
                        {//zoom out little bit  :  (max - x) / range = ZoomRatio.
                            this.draw.camera3D_Position.X = MathHelper.SmoothStep(state.camPosXOnSolution, DrawPerso.camPosXAfterZoomOut, state.zoomOutAutoRatio);
                            this.zoom.updateVariablesOnZoom();
                            state.zoomOutAutoRatio = Utils.incrementRatio(state.zoomOutAutoRatio, State.zoomOutAutoNbFrames);
                        }
                        else
                        {   //state timer elapsed PLUS auto zoom out : next location please !
                            state.timerStareAtCorrectLoc = -1f;
                            State.StateType newState;
                            newState = (session.isMaxQuestionsReached() ?
                                        State.StateType.END_SESSION : GeoGame.State.StateType.CHOOSING);
                            changeState(newState, gameTime);
                        }
                    }
                }
            }
        } //end UpdateStateMoveToCorrect(...)

        void UpdateMatrixWorld()
        {
            // World matrix = base orientation × longitude turn × latitude turn. Draw, Chemin and
            // the flags all read it.
            matrixWorld = matrixBase
                          * Matrix.CreateRotationY(this.rotation.rotateYradians)
                          * Matrix.CreateRotationZ(this.rotation.rotateZradians);
        } //end UpdateMatrixWorld()

        //consume some action which might be in 3D game.
        public void ActivateChoice(GameTime gameTime)
        {
            // Handles the activate button by state. It confirms the spot in CHOOSING (only when
            // input is allowed), skips animations in the two solution states, leaves the end
            // screen, or starts a challenge level.
            switch (state.current)
            {
                case State.StateType.CHOOSING:
                    if (isInputAllowed(gameTime))
                    {
                        changeState(State.StateType.SOLUTION_DROP_RED_PIN, gameTime);
                    }
                    break;
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    {
                        // Skipping the pin drop finishes it at once and also speeds up the
                        // fly-to-correct that follows.
                        this.state.dropRedPinRatio = 1f;
                        userData.settings.skipAnim = true;
                    }
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    {
                        userData.settings.skipAnim = true;
                    }
                    break;
                case State.StateType.END_SESSION:
                    {
                        if (!this.launchInfo.isChallenge)
                        {
                            this.callBacks.EndSessions(gameTime);
                        }
                        else
                        {
                            // A challenge ends when the level target was missed; otherwise the
                            // next level starts.
                            if (this.session.score.Gameover)
                            {
                                this.callBacks.EndSessions(gameTime);
                            }
                            else
                            {
                                this.changeState(geo.GeoGame.State.StateType.START_LEVEL, gameTime);
                            }
                        }
                    }
                    break;
                case State.StateType.START_LEVEL:
                    {
                        this.changeState(geo.GeoGame.State.StateType.CHOOSING, gameTime);
                    }
                    break;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Draws in layers that unlock with loading. Only the splash screen draws until the day
            // skin is ready and the splash has nearly ended. Then the background and globe are
            // added. Once all content is loaded, flags, the path, the sight, FPS and menus are
            // added.
            GraphicsDevice.Clear(Color.Black);

            //DrawPerso 2D
            if (draw.spriteBatch.GraphicsDevice.IsDisposed)
            {
                throw new System.Exception("GraphicsDevice Lost. This may happen because the window was sent to another screen");
            }
            draw.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            if (!this.state.statusContentLoad.availableBackgroundAndDay || !splashScreen.HasAlmostEnded)
            {
                splashScreen.render(gameTime, this.draw.spriteBatch, fonts.UI, draw.LoadingStatusPos, this.state.statusContentLoad.name, false);
                draw.spriteBatch.End();
                return;//show only the splash screen.
            }
            background.render(draw.spriteBatch, planets.transitionRatio, planets.isPreviousSkinDark());
            draw.spriteBatch.End();

            //DrawPerso 3D
            draw.prepareFor3D();
            Matrix worldCameraMatrix;
            // Scale -1 negates all three axes of the world matrix before the globe is drawn.
            worldCameraMatrix = matrixWorld * Matrix.CreateScale(-1f);

            bool AreBordersForbidden;
            // Borders are hidden until loaded, always allowed on the splash and between sessions,
            // and follow the challenge setting during play.
            if (!this.state.statusContentLoad.availableBorders)
            {
                AreBordersForbidden = true;
            }
            else if (this.state.current == State.StateType.BETWEEN_SESSIONS || this.state.current == State.StateType.SPLASH_SCREEN)
            {
                AreBordersForbidden = false;
            }
            else
            {
                AreBordersForbidden = launchInfo.AreBordersForbidden;
            }
            this.planets.render(worldCameraMatrix, draw.cameraViewMatrix, draw.cameraProjectionMatrix, AreBordersForbidden, this.locData.currentListID());

            // While later content is still loading, the loading message keeps drawing over the
            // globe.
            if (!this.state.statusContentLoad.availableAll)
            {
                draw.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                splashScreen.render(gameTime, this.draw.spriteBatch, fonts.UI, draw.LoadingStatusPos, this.state.statusContentLoad.name, false);
                base.Draw(gameTime);
                draw.spriteBatch.End();
                return;//not finished yet load Content.
            }

            Matrix modelTransform;
            switch (state.current)
            {
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    modelTransform = Matrix.Identity;
                    // During the pin drop the user flag is drawn in camera space, not yet attached
                    // to the globe.
                    flags.render(Flags.FlagUserOrCountry.User, false, modelTransform, directionMoveToCorrect, draw.cameraViewMatrix, draw.cameraProjectionMatrix);
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    // Hidden once the final zoom out starts.
                    if (!state.is_moveToCorrectFinishing)
                    {
                        modelTransform = matrixWorld;
                        // The user flag now carries the inverse world matrix from stickUserFlag,
                        // so multiplying by the world matrix keeps it on the chosen spot.
                        flags.render(Flags.FlagUserOrCountry.User, true, modelTransform, directionMoveToCorrect, draw.cameraViewMatrix, draw.cameraProjectionMatrix);
                        flags.render(Flags.FlagUserOrCountry.Country, false, Matrix.Identity, directionMoveToCorrect, draw.cameraViewMatrix, draw.cameraProjectionMatrix);
                        chemin.render(draw.device.GraphicsDevice, draw.cameraViewMatrix, draw.cameraProjectionMatrix, modelTransform);
                    }
                    break;
                case State.StateType.CHOOSING:
                    break;
            }

            //DrawPerso 2D
            draw.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            //sight
            if (state.current == State.StateType.CHOOSING
                && !menu.GlobalMenuSwitch
                && this.splashScreen.HasEnded
                && isInputAllowed(gameTime))
            {
                // The CHOOSING test comes first, so isInputAllowed, which throws in other states,
                // is only reached in CHOOSING.
                draw.spriteBatch.Draw(UI.texSight, UI.sightOverlay, UI.sightColor);
            }

            // FPS is measured here, once per drawn frame.
            this.UI.updateFPS(currentFrame, gameTime);
            draw.spriteBatch.DrawString(menu.Font, this.UI.FPSstring, new Vector2(WIDTH * 0.85f, HEIGHT * 0.05f), Color.White);
            // After the splash, the pulsing press-any-key message stays until the logo has fully
            // faded.
            if (!this.splashScreen.HasCompletelyEnded)
            {
                splashScreen.render(gameTime, this.draw.spriteBatch, fonts.UI, draw.LoadingStatusPos, locales.get("PRESS_ANY_KEY"), true);
            }

            base.Draw(gameTime);
            draw.spriteBatch.End();
        } //end Draw().

        public void Debug2ButtonFired()
        {
        }

        //other functions.
        //will update Background, zoomRatio, and matrixWorld.
        void updateVariablesOnRotationOrZoom()
        {
            // Refreshes everything derived from the angles and camera X: the background
            // rectangles, the zoom ratios and view matrix, and the world matrix.
            this.background.updateBackgroundTexture(rotation.rotateYradians, rotation.rotateZradians);
            this.zoom.updateVariablesOnZoom();
            UpdateMatrixWorld();
        }

        public State.StateType getCurrentState()
        {
            return state.current;
        }

        public bool isInputAllowed(GameTime gameTime)
        {
            // Valid only in CHOOSING and throws otherwise, so callers check the state first. Input
            // is allowed once the session's skin is current, its fade and the move to the start
            // position have finished, and the pad is connected.
            if (state.current != State.StateType.CHOOSING)
            {
                throw new System.Exception("not the right time");
            }
            // launchInfo is null before the first session.
            if (this.launchInfo != null && (int)this.launchInfo.skinID != this.planets.current)
            {
                return false;
            }
            return state.choosingMoveToStartPos_ratio == 1 && this.planets.transitionRatio == 1f && state.GamePadConnected;
        }
        void changeState(State.StateType newState, GameTime gameTime)
        {
            geo.GeoGame.State.StateType previousState;
            // Sets the new state first, then runs its one-off setup. Each case assumes the
            // subsystems for that state are already loaded.
            previousState = this.state.current;

            state.current = newState;

            switch (newState)
            {
                case State.StateType.START_LEVEL:
                    // Loads and advances the challenge level, then fills the level screen with its
                    // list, skin, borders and target.
                    callBacks.challengeLoadAndIncrement();
                    this.menu.levelStartScreen.Set(challengeMode.currentStepNumber, this.locData.ListName(launchInfo.listID), launchInfo.skinID.ToString(), !launchInfo.AreBordersForbidden, launchInfo.PointsNeeded);
                    break;
                case State.StateType.CHOOSING:
                    {
                        // For each question: stop the intro, reset both flag animations and the
                        // pin drop, then pick a random location not yet asked this session.
                        intro.DisableIfNecessary();
                        flags.animationFlagCountry.reset();
                        flags.animationFlagUser.reset();
                        state.dropRedPinRatio = 0f;
                        zoom.updateVariableSensitivitySpeed();
                        //select countryFlag location.
                        do
                        {
                            // Loops until an unplayed location comes up, so a list needs more
                            // locations than questions per session.
                            locationToFind = locData.getLocationRandom();
                        } while (session.hasAlreadyBeenPlayed(locationToFind.toDescription()));
                        // The flag texture loads in the background while the player aims. Launch
                        // throws if the previous flag load is still running.
                        backgroundLaunch.Launch(BackgroundLaunch.ID.LoadCountryFlag);
                        {//move to start pos
                            if (locData.isCurrentListClamped())
                            {
                                // In a clamped list, the view moves to the start position only if
                                // it is outside the clamp or the camera is farther than this
                                // list's camPosMax.
                                if (!locData.isInsideClamp(this.view.getCurrent()) || this.draw.camera3D_Position.X > draw.camPosMax)
                                {
                                    state.choosingMoveToStartPos_ratio = 0;//move to predefined beginning location.
                                }
                                else
                                {
                                    state.choosingMoveToStartPos_ratio = 1;
                                }
                            }
                            else
                            {//restore posCam in case previous sessions was clamped.
                                // Unclamped lists get the full camera range back.
                                this.draw.camPosMax = DrawPerso.camPosMaxNoLimit;
                                this.draw.updateCamPosRange();
                                state.choosingMoveToStartPos_ratio = 1;
                            }
                        }
                    }
                    break;
                case State.StateType.SOLUTION_DROP_RED_PIN:
                    {
                        // Records the answer time and stops the timer before anything else.
                        session.stopChoosing(gameTime);
                        this.menu.scoreScreen.NotifyShowTimePoints();

                        state.dropRedPinRatio = 0f;
                        // The pin drop lasts 20 frames.
                        state.dropRedPinNbFrames = 20;
                        // The chosen spot is the view centre at the moment the player pressed.
                        locationChosen = view.getCurrent();
                        userData.settings.skipAnim = false;

                        float latitudeToFind = locationToFind.getLatitudeAnglesDeg();
                        float longitudeToFind = LocationData.convertLongitudeToAnglesDeg(locationToFind);

                        this.directionMoveToCorrect.computeMoveToCorrect(locationChosen, latitudeToFind, longitudeToFind);
                        flags.initialiseMatrixUserFlag(this.directionMoveToCorrect, this.zoom.zoomRatioGlobal);
                        state.camPosOnChoosing = this.draw.camera3D_Position.X;

                        //patch if +180.0° and -180.0°
                        if ((Math.Sign(locationChosen.angleLong) != Math.Sign(longitudeToFind)) && Math.Abs(longitudeToFind - locationChosen.angleLong) > 180.0f)
                        {
                            if (locationChosen.angleLong >= 0)
                            {
                                locationChosen.angleLong = locationChosen.angleLong - 360.0f;
                            }
                            else
                            {
                                locationChosen.angleLong = locationChosen.angleLong + 360.0f;
                            }
                        }

                        // Estimated distance, used here for the path colour and the final camera
                        // X.
                        state.distanceToCorrectEstimation = LocationData.estimateDistanceValueMiles(LocationData.convertLatLongToAnglesDeg(locationToFind), locationChosen);
                    }
                    break;
                case State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    {
                        state.is_moveToCorrectFinishing = false;
                        // Path colour ratio: 0 at no distance and 1 (full red) at 6000 miles or
                        // more.
                        float distanceRatioToMaxForColor = (float)(state.distanceToCorrectEstimation / ConstantDistanceMaxMilesBeforeCheminIsRed);
                        distanceRatioToMaxForColor = MathHelper.Clamp(distanceRatioToMaxForColor, 0, 1);
                        // The final camera X scales with distance over the circumference. 6220
                        // miles gives 0.25, so X = 7 + 0.25 × (14 - 7) = 8.75 with the full range.
                        float factor = 1;
                        if (state.distanceToCorrectEstimation < ConstantCircumferenceMeanMiles)
                        {
                            factor = (float)state.distanceToCorrectEstimation / ConstantCircumferenceMeanMiles;
                        }
                        state.moveFromChosenToCorrectLoc_finalPosX = MathHelper.Lerp(DrawPerso.camPosMin, draw.camPosMax, factor);
                        flags.initialiseMatrixCountryFlag(this.directionMoveToCorrect, this.zoom.zoomRatioGlobal, draw.camPosMax, draw.camPosRange);

                        // Accuracy counts up from 0 as the animation travels.
                        state.distanceUpToThisFrame = 0;
                        // Sticks the user flag to the globe at its current place before the
                        // rotation starts.
                        Matrix invertedMatrixWorld = Matrix.Invert(matrixWorld);
                        flags.stickUserFlag(invertedMatrixWorld);
                        flags.updateMatrixFlagUser(this.zoom.zoomRatioGlobal, state.dropRedPinRatio);

                        state.timerStareAtCorrectLoc = -1f;
                        state.moveToCorrectRatio = 0f;

                        flags.updateMatrixFlagCountry(state.current, state.moveToCorrectRatio, this.zoom.zoomRatioGlobal);

                        chemin.reset(this.planets.isCurrentSkinDark(), distanceRatioToMaxForColor);
                    } //end case SOLUTION_MOVE_TO_CORRECT
                    break;
                case State.StateType.END_SESSION:
                    // Every session's score is checked against its own list, including each
                    // challenge level against that level's list. The challenge total is checked
                    // only once the challenge is over (Gameover).
                    if (this.userData.highScores.getRank(false, this.session.currentListID, session.score.totalScoreSession) <= UserData.HighScores.HSList.nbScore)
                    {
                        this.state.HighScoreInTheseSessionsRemember(false, this.session.currentListID, session.score.totalScoreSession, session.score.averageAccuracy, session.score.averageSpeed);
                    }
                    if (launchInfo.isChallenge)
                    {
                        if (this.session.score.Gameover)
                        {
                            if (this.userData.highScores.getRank(true, (LocationData.ListID)(-1), session.score.totalScoreChallenge) <= UserData.HighScores.HSList.nbScore)
                            {
                                this.state.HighScoreInTheseSessionsRemember(true, this.session.currentListID, session.score.totalScoreChallenge, this.session.score.averageAccuracyChallenge, this.session.score.averageSpeedChallenge);
                            }
                        }
                    }
                    // Challenge end screens show the level number instead of the list name.
                    this.menu.endSessionScreen.EndSession((launchInfo.isChallenge ? ("Level " + this.challengeMode.currentStepNumber) : this.locData.CurrentListName(locales)), session.score, launchInfo, this.session.currentListID, userData.highScores);
                    break;
                case State.StateType.NEW_HIGH_SCORE:
                    this.menu.keyboardScreen.InitializeKeyboardScreen();
                    break;
                case State.StateType.BETWEEN_SESSIONS:
                    //nothing do to for now.
                    break;
            }//end switch(newState)
        }

    } //end class GeoGame : Game
}//end namespace geo
