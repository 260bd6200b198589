/*
 * Polls one gamepad each frame and turns its state into game actions. Until a pad is chosen,
 * Update scans all four player slots and claims the first one on which Start, A, B, X, Y or Back
 * is released; after a 100 ms grace period only that pad is read. Each frame compares the current
 * state with the state kept from the frame before, so most actions fire on release, d-pad rotation
 * fires while held, and repeats are timed by the game's frame counter. Actions then go to the
 * global menu, debug menu, start-level choice, rotation and zoom, or high-score keyboard,
 * depending on game state.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using geo.UI;

namespace geo
{
    public class Input
    {
        private const int debugWinPadIndex = 0;
        /// <summary>
        /// Minimum left-stick length before it drives rotation in the CHOOSING state, applied on
        /// top of the per-axis dead zone used when polling.
        /// </summary>
        private const float XboxPadDeadZone = 0.2f;
        private GeoGame game;
        public enum Action //Spot: add input Action
        {
            ZOOM_IN,
            ZOOM_OUT,
            ROTATE_RIGHT,
            ROTATE_LEFT,
            ROTATE_UP,
            ROTATE_DOWN,
            EXIT,
            PAUSE,
            ACTIVATE,
            BUTTON_Y,
            DEBUG2,
            MENU_UP,
            MENU_DOWN,
            MENU_LEFT,
            MENU_RIGHT,
            MENU_BACK,
            ROTATE_DIGITAL_UP,
            ROTATE_DIGITAL_DOWN,
            ROTATE_DIGITAL_LEFT,
            ROTATE_DIGITAL_RIGHT,
            BUTTON_X,
            SCREENSHOT,
            RECORD,
            NONE
        }
        
        
        public bool PadIndexFound
        {
            get { return padIndexFound; }
        }
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
        public string PlayerIndexString
        {
            get
            {
                return playerIndex.ToString();
            }
        }

        private bool padIndexFound;
        private PlayerIndex playerIndex;
        
        private GamePadState padState;
        private GamePadState padPreviousState;
        /// <summary>
        /// One saved state per player slot, indexed by (int)PlayerIndex, so that a release can be
        /// detected on each pad while no pad has been chosen yet.
        /// </summary>
        private GamePadState[] padPreviousStatesForFindPad = new GamePadState[4];
        /// <summary>
        /// Game time in milliseconds before which Update ignores the chosen pad, set 100 ms after
        /// the pad is found.
        /// </summary>
        private double timerAfterFindPadMs;

      
        /// <summary>
        /// Base repeat period in frames: a held input repeats when CurrentFrame is a multiple of
        /// this value times the caller's ratio.
        /// </summary>
        private int frameIntervaleForRepeat = 10;

        public Input(GeoGame game)
        {
            this.game = game;
            padIndexFound = false;
            // Placeholder index; Update throws if it is still this value once a pad counts as
            // found.
            playerIndex = (PlayerIndex)(Utils.Undefined.syst);
        }

        public void InitializePost()
        {
        }


        /// <summary>
        /// Reads the pad with per-axis dead zones. Only callers passing true update the game's
        /// connection flag, so the four-slot scan during pad search does not overwrite it with the
        /// state of other pads.
        /// </summary>
        public GamePadState padGetState(PlayerIndex playerIndex, bool checkForDisconnection)
        {
            GamePadState gpState;
            gpState = GamePad.GetState(playerIndex, GamePadDeadZone.IndependentAxes);
            if (checkForDisconnection) game.state.GamePadConnected = gpState.IsConnected; //check for controller disconnection
            return gpState;
        }
        private bool isPressed(Buttons b)
        {
            return padState.IsButtonDown(b);
        }
        private bool wasPressed(Buttons b)
        {
            return padPreviousState.IsButtonDown(b);
        }
        /// <summary>
        /// Edge test on two snapshots: true only in the frame where the button goes from down to
        /// up. It relies on padPreviousState still holding last frame's state.
        /// </summary>
        private bool justReleased(Buttons b)
        {
            return (padPreviousState.IsButtonDown(b) && !padState.IsButtonDown(b));
        }
        private bool justPressed(Buttons b)
        {
            return (!padPreviousState.IsButtonDown(b) && padState.IsButtonDown(b));
        }

        /// <summary>
        /// Only EXIT, ACTIVATE, BUTTON_Y, BUTTON_X, PAUSE and MENU_BACK have a button; every other
        /// action gets the cast value -1.
        /// </summary>
        private static Buttons padMapping(Action action)
        {
            Buttons b;
           
            switch (action)
            {
                case Action.EXIT:
                    b = Buttons.Back;
                    break;
                case Action.ACTIVATE:
                    b = Buttons.A;
                    break;
                case Action.BUTTON_Y:
                    b = Buttons.Y;
                    break;
                case Action.BUTTON_X:
                    b = Buttons.X;
                    break;
                case Action.PAUSE:
                    b = Buttons.Start;
                    break;
                case Action.MENU_BACK:
                    b = Buttons.B;
                    break;
                default:
                    return (Buttons)(-1) ;
            }
            return b;
        }

        //to enumerate dpad directions
        private enum GamePadPadButton
        {
            Up,Down,Left,Right
        }

       
        /// <summary>
        /// D-pad counterpart of the button release test, used for single-step menu moves.
        /// </summary>
        private bool justReleased(GamePadPadButton button)
        {
            switch (button) {
                case GamePadPadButton.Up:
                    return padPreviousState.DPad.Up==ButtonState.Pressed && padState.DPad.Up==ButtonState.Released;
                case GamePadPadButton.Down:
                    return  padPreviousState.DPad.Down == ButtonState.Pressed && padState.DPad.Down == ButtonState.Released;
                case GamePadPadButton.Left:
                    return padPreviousState.DPad.Left == ButtonState.Pressed && padState.DPad.Left == ButtonState.Released;
                case GamePadPadButton.Right:
                    return padPreviousState.DPad.Right == ButtonState.Pressed && padState.DPad.Right == ButtonState.Released;
            }
            return false;
        }

        private bool isPressed(GamePadPadButton button)
        {
            switch (button)
            {
                case GamePadPadButton.Up:
                    return padState.DPad.Up == ButtonState.Pressed;
                case GamePadPadButton.Down:
                    return padState.DPad.Down == ButtonState.Pressed;
                case GamePadPadButton.Left:
                    return padState.DPad.Left == ButtonState.Pressed;
                case GamePadPadButton.Right:
                    return padState.DPad.Right == ButtonState.Pressed;
            }
            return false;
        }

        /// <summary>
        /// Maps a menu direction to its d-pad direction; with repeat it reports the held state,
        /// otherwise only the release edge. Non-menu actions give false.
        /// </summary>
        private bool padMenu(Action action, bool allowRepeat)
        {
            GamePadPadButton button;
            switch (action)
            {
                case Action.MENU_UP:
                    button = GamePadPadButton.Up;
                    break;
                case Action.MENU_DOWN:
                    button = GamePadPadButton.Down;
                    break;
                case Action.MENU_LEFT:
                    button = GamePadPadButton.Left;
                    break;
                case Action.MENU_RIGHT:
                    button = GamePadPadButton.Right;
                    break;
                default:
                    return false;
            }
            if (allowRepeat)
                return isPressed(button);
            else
                return justReleased(button);
        }
        /// <summary>
        /// Adds timed repeat on top of the plain edge test. With repeat on, a direction fires on
        /// its release and also on every (10 × slowerRepeatRatio)th frame while held: with ratio 1
        /// that is frames 0, 10, 20 and so on. The ratio is only used as a divisor when a repeat
        /// flag is set, so callers pass 0 only with both flags false.
        /// </summary>
        private bool isActionFiredOrFiring(Action action, bool allowRepeatScroll, bool allowRepeatActivate, int slowerRepeatRatio)
        {
            if (allowRepeatActivate && action==Action.ACTIVATE) {
                // Held A repeats on frames that are multiples of the period; the release edge is
                // not checked on this path.
                return (((game.CurrentFrame % (frameIntervaleForRepeat * slowerRepeatRatio)) == 0) && (isPressed(padMapping(action))) );
            }
            
            if (!allowRepeatScroll) return isActionFiredOrFiring(action);

            switch (action)
            {
                case Action.MENU_UP:
                case Action.MENU_DOWN:
                case Action.MENU_LEFT:
                case Action.MENU_RIGHT:
                    if (isActionFiredOrFiring(action)) return true;
                    return (((game.CurrentFrame % (frameIntervaleForRepeat * slowerRepeatRatio)) == 0) && (padMenu(action, allowRepeatScroll)));
                default:
                    return isActionFiredOrFiring(action);
            }
        }

        /// <summary>
        /// Plain per-frame test: menu directions and mapped buttons fire once on release, digital
        /// rotation fires every frame the d-pad direction is held.
        /// </summary>
        private bool isActionFiredOrFiring(Action action)
        {
            switch (action){
                case Action.MENU_DOWN:
                    return justReleased(GamePadPadButton.Down);
                case Action.MENU_UP:
                    return justReleased(GamePadPadButton.Up);
                case Action.MENU_LEFT:
                    return justReleased(GamePadPadButton.Left);
                case Action.MENU_RIGHT:
                    return justReleased(GamePadPadButton.Right);

                case Action.ROTATE_DIGITAL_DOWN:
                    return isPressed(GamePadPadButton.Down);
                case Action.ROTATE_DIGITAL_UP:
                    return isPressed(GamePadPadButton.Up);
                case Action.ROTATE_DIGITAL_LEFT:
                    return isPressed(GamePadPadButton.Left);
                case Action.ROTATE_DIGITAL_RIGHT:
                    return isPressed(GamePadPadButton.Right);
                default:
                    return justReleased(padMapping(action));
            }
        }

        /// <summary>
        /// Scans slots One to Four, keeping a separate previous state for each, and stops at the
        /// first slot with a released button. padState and padPreviousState are borrowed for the
        /// scan, so after a match they hold that pad's states. Slots after the match are not polled
        /// that frame.
        /// </summary>
        private void findPadIndex(GameTime gameTime)
        {
            bool pressed = false;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                padPreviousState = this.padPreviousStatesForFindPad[(int)i];
                padState = padGetState(i, false);
                padPreviousStatesForFindPad[(int)i] = padState;
                //Testing by pressing
                if (!pressed && padPreviousState.Buttons.Start == ButtonState.Pressed && padState.Buttons.Start == ButtonState.Released) pressed = true;
                if (!pressed && padPreviousState.Buttons.A == ButtonState.Pressed && padState.Buttons.A == ButtonState.Released) pressed = true;
                if (!pressed && padPreviousState.Buttons.B == ButtonState.Pressed && padState.Buttons.B == ButtonState.Released) pressed = true;
                if (!pressed && padPreviousState.Buttons.X == ButtonState.Pressed && padState.Buttons.X == ButtonState.Released) pressed = true;
                if (!pressed && padPreviousState.Buttons.Y == ButtonState.Pressed && padState.Buttons.Y == ButtonState.Released) pressed = true;
                if (!pressed && padPreviousState.Buttons.Back == ButtonState.Pressed && padState.Buttons.Back == ButtonState.Released) pressed = true;
                
                if (pressed) {
                    playerIndex = i;
                    break;
                }
            }
            if (pressed)
            {
                padIndexFound = true;
                // Grace period so the release that picked the pad is not also handled as an
                // in-game action.
                timerAfterFindPadMs = gameTime.TotalGameTime.TotalMilliseconds + 100;
            }
        }
        public void Update(GameTime gameTime)
        {
            
            // No input is processed until all content is loaded.
            if (!game.state.statusContentLoad.availableAll) return;
            //Check if we have a valid gamepad.
            if (!this.padIndexFound)
            {
                // Pad search is skipped while the quit-trial timer is running.
                if (game.state.QuitTrialTimer == -1f) findPadIndex(gameTime);
                return;
            }
            if (playerIndex == (PlayerIndex)(Utils.Undefined.syst))
                throw new Exception("player Index == -1");

            //control on flags, must have call back, no exit from a proposition to quit
            if (!game.callBacks.UserSettingsIsLoaded){
                // State is still polled and saved while settings load, so the first handled frame
                // compares against a fresh previous state and does not report a release made
                // during loading.
                padState = padGetState(playerIndex, true);
                UpdatePreviousStates();
                return;
            }
            
            //store current joystick state and poll for changes
            padState = padGetState(playerIndex,true);

            //kbpad phase takes 100 millis before it start reacting
            if (gameTime.TotalGameTime.TotalMilliseconds < timerAfterFindPadMs)
            {
                UpdatePreviousStates();
                return;
            }
            
            // While the quit-trial prompt runs, only ACTIVATE is handled and every other branch is
            // skipped: the first press opens the marketplace, later ones end the process.
            if (game.state.QuitTrialTimer != -1f)
            {
                if (isActionFiredOrFiring(Action.ACTIVATE))
                {
                    if (!game.state.QuitTrialDontProposeSecondTime)
                        game.callBacks.QuitTrialShowMarketPlace();
                    else
                        game.callBacks.ExitProcedureEnd(-1); //quit
                }
                UpdatePreviousStates();
                return;
            }
            
            // Global actions are checked in every state before the mode-specific handling.
            if (isActionFiredOrFiring(Action.EXIT)) 
                    game.menu.Exit();

            if (isActionFiredOrFiring(Action.RECORD))
                game.callBacks.RecordStartStop();
            if (isActionFiredOrFiring(Action.SCREENSHOT))
                new geo.Utils.Screenshot(game.draw.device.GraphicsDevice, GeoGame.GameName);

            
            //Call debug button function even if in debug menu-side or in merlin house
            if (isActionFiredOrFiring(Action.DEBUG2)) game.Debug2ButtonFired();

            //to Pause , menu or between session
            if (isActionFiredOrFiring(Action.PAUSE) ) game.callBacks.SwitchPause();

            // Menu actions go to the menu with the repeat setting of the current screen. The
            // analog stick result is then passed every frame, NONE included, as a separate step.
            if (game.menu.GlobalMenuSwitch)
            {
                foreach (Action a in MenuActions)
                {
                    //events
                    if (isActionFiredOrFiring(a, game.menu.doesCurrentScreenAllowRepeat(), false, 1))
                    {
                        game.menu.HandleInput(a);
                    }
                }
                //previnput state becomes form direct digital event when analog is active
                game.menu.HandleInput(joystickAnalogMenuAction(game.menu.doesCurrentScreenAllowRepeat())); //analog to digital happens here, out of event structure
            }

            else if (game.state.current==GeoGame.State.StateType.START_LEVEL)
            {
                // With both repeat flags false the ratio of 0 is not used as a divisor. ACTIVATE
                // takes priority over MENU_BACK in the same frame.
                if (isActionFiredOrFiring(Action.ACTIVATE, false, false, 0))
                {
                    game.menu.HandleInput(Action.ACTIVATE);
                    game.ActivateChoice(gameTime);
                } else if (isActionFiredOrFiring(Action.MENU_BACK, false, false, 0))
                {
                    game.menu.HandleInput(Action.MENU_BACK);
                    game.callBacks.changeState(GeoGame.State.StateType.BETWEEN_SESSIONS, gameTime);
                }
            }

            else if (game.callBacks.debugMenuIsActive())
            {
                // ACTIVATE may close the debug menu, so the menu is checked again before the rest
                // of its input is handled.
                if (isActionFiredOrFiring(Action.ACTIVATE))
                        game.callBacks.debugMenuActivateChoice(gameTime);
                if (game.callBacks.debugMenuIsActive())
                { //if not exit

                    // In the debug menu, sticks and triggers still drive rotation and zoom, with
                    // no extra stick threshold.
                    bool allowRepeat=game.callBacks.debugMenuAllowRepeat();
                    if (isActionFiredOrFiring(Action.MENU_DOWN, allowRepeat, false, 1))
                        game.callBacks.debugMenuUpdate(Action.MENU_DOWN);
                    if (isActionFiredOrFiring(Action.MENU_UP, allowRepeat, false, 1))
                        game.callBacks.debugMenuUpdate(Action.MENU_UP);
                    if (isActionFiredOrFiring(Action.MENU_LEFT, allowRepeat, false, 1))
                        game.callBacks.debugMenuUpdate(Action.MENU_LEFT);
                    if (isActionFiredOrFiring(Action.MENU_RIGHT, allowRepeat, false, 1))
                        game.callBacks.debugMenuUpdate(Action.MENU_RIGHT);
                    //Analog
                    game.rotation.handleRotationAnalog(padState.ThumbSticks.Left, padState.ThumbSticks.Right);
                    game.zoom.handleZoomAnalog(padState.Triggers.Right, padState.Triggers.Left);
                    if (isActionFiredOrFiring(Action.BUTTON_Y))
                        game.callBacks.debugMenuSwitchOnOff();
                }
            }
            else
            {
                //if upgrades menu active, in the end and debug and pause and aftermoney not allowed to call activate, only in other states
               if(isActionFiredOrFiring(Action.ACTIVATE))
                    game.ActivateChoice(gameTime);

                // Rotation, zoom and the state-specific actions wait until the planet transition
                // ratio reaches exactly 1.
                if (game.planets.transitionRatio == 1f)
                {
                    switch (game.getCurrentState())
                    {
                        case GeoGame.State.StateType.CHOOSING:
                            // When input is blocked, the break skips every remaining action of
                            // this state for the frame.
                            if (!game.isInputAllowed(gameTime)) break; //block interaction underneath merlin screen
                            if (isActionFiredOrFiring(Action.BUTTON_Y))
                                game.callBacks.debugMenuSwitchOnOff();
                            //events
                            if (isActionFiredOrFiring(Action.ROTATE_DIGITAL_UP))
                                game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_UP);
                            if (isActionFiredOrFiring(Action.ROTATE_DIGITAL_DOWN))
                                game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_DOWN);
                            if (isActionFiredOrFiring(Action.ROTATE_DIGITAL_RIGHT))
                                game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_RIGHT);
                            if (isActionFiredOrFiring(Action.ROTATE_DIGITAL_LEFT))
                                game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_LEFT);

                            // Both sticks are passed, but the call depends only on the left
                            // stick's length: a stick at (0.1, 0.1) has length about 0.14 and is
                            // ignored.
                            if (padState.ThumbSticks.Left.Length() > XboxPadDeadZone)
                                game.rotation.handleRotationAnalog(padState.ThumbSticks.Left, padState.ThumbSticks.Right);

                            game.zoom.handleZoomAnalog(padState.Triggers.Right, padState.Triggers.Left);

                            break;
                        case GeoGame.State.StateType.END_SESSION:
                            // MENU_BACK takes priority; BUTTON_X is only checked when MENU_BACK
                            // did not fire.
                            if (isActionFiredOrFiring(Action.MENU_BACK))
                                game.ActivateChoice(gameTime);
                            else if (isActionFiredOrFiring(Action.BUTTON_X))
                                game.menu.endSessionScreen.HandleInput(Action.BUTTON_X,gameTime);
                            break;
                        case GeoGame.State.StateType.START_LEVEL:
                            if (isActionFiredOrFiring(Action.MENU_BACK))
                                game.callBacks.CancelSession(gameTime);

                            break;
                        case GeoGame.State.StateType.NEW_HIGH_SCORE:
                            if (game.menu.keyboardScreen.ScreenState == UI.ScreenManager.ScreenState.Active)
                            {
                                foreach (Action a in VirtualKeyboardActions)
                                {
                                    //events
                                    if (isActionFiredOrFiring(a, false, false, 3))
                                        //final repeatable actions are decided in the virtual keyboard handle action
                                    {
                                        game.menu.keyboardScreen.HandleInput(a);
                                    }
                                }
                                //previnput state becomes form direct digital event when analog is active
                                game.menu.keyboardScreen.HandleInput(joystickAnalogMenuAction(false)); //analog to digital happens here, out of event structure
                            }
                            break;
                    }
                }
            }
            // Keeps this frame's state as the previous state for the next frame's edge tests;
            // every early return after pad search does the same.
            UpdatePreviousStates();
        }

        private void UpdatePreviousStates()
        {
            //for digital devices only (btn press)
            padPreviousState = padState;
        }

        /// <summary>
        /// Order of dispatch to the menu within one frame.
        /// </summary>
        private static Action[] MenuActions = new Action[] { Action.ACTIVATE, Action.MENU_BACK, Action.MENU_UP, Action.MENU_DOWN, Action.MENU_LEFT, Action.MENU_RIGHT };
        private static Action[] VirtualKeyboardActions = new Action[] { Action.ACTIVATE, Action.MENU_BACK, Action.MENU_DOWN, Action.MENU_LEFT, Action.MENU_RIGHT, Action.MENU_UP, Action.BUTTON_X };

        /// <summary>
        /// Convert analog actions to digital to be compatible with cmenu wich works only in digital mode
        /// </summary>
        /// <param name="allowRepeat"></param>
        /// <returns></returns>
        private Action joystickAnalogMenuAction(bool allowRepeat)
        {
            Action action;
            Vector2 stick;
            Vector2 previousStick;
            previousStick = padPreviousState.ThumbSticks.Left;
            stick = padState.ThumbSticks.Left;
            // Direction zone of the left stick in the previous frame.
            action = joystickAnalogMenuIsPressed(previousStick);
            if (!allowRepeat)
            {
                // Without repeat, a direction fires once, in the frame the stick leaves its zone,
                // for example when it returns to center.
                if (action != Action.NONE && joystickAnalogMenuIsPressed(stick) == Action.NONE) return action;
            }
            else
            {
                // With repeat, the current direction is sent every 10th frame, without the
                // caller's ratio.
                if ((game.CurrentFrame % frameIntervaleForRepeat) == 0) return joystickAnalogMenuIsPressed(stick);
            }
            return Action.NONE;
            
        }
        /// <summary>
        /// Classifies a stick vector by angle. Below length 0.33 it gives NONE. acos of the
        /// normalized X gives 0 to 180 degrees: under 30 is right, over 150 is left; otherwise asin
        /// of Y gives up above 60 and down below -60. Example: (0.1, 0.6) has length 0.61,
        /// normalizes to (0.16, 0.99), acos is about 80.5 and asin about 80.5, so MENU_UP.
        /// Diagonals such as (0.5, 0.5) are 45 degrees on both tests and give NONE.
        /// </summary>
        private Action joystickAnalogMenuIsPressed(Vector2 stick){
            Action cmenuaction = Action.NONE;

                        // Zero is caught before Normalize, whose result would otherwise feed acos.
                        if (stick == Vector2.Zero) return cmenuaction;
                        float x1 = stick.X, y1 = stick.Y, l1=stick.Length();
                        Vector2 direction = Vector2.Normalize(stick);
                        x1 = direction.X; y1 = direction.Y;
                        if (l1 > 0.33f)
                        {
                            float angleDeg = MathHelper.ToDegrees((float)Math.Acos(x1));
                            if (Math.Abs(angleDeg - 0f) < 30f)
                                cmenuaction = Action.MENU_RIGHT;
                            else if (Math.Abs(Math.Abs(angleDeg) - 180f) < 30f)
                                cmenuaction = Action.MENU_LEFT;
                            else
                            {
                                angleDeg = MathHelper.ToDegrees((float)Math.Asin(y1));
                                if (Math.Abs(angleDeg - 90f) < 30)
                                    cmenuaction = Action.MENU_UP;
                                else if (Math.Abs(angleDeg - (-90f)) < 30)
                                    cmenuaction = Action.MENU_DOWN;
                            }
                        }
            return cmenuaction;
        }

    }
}
