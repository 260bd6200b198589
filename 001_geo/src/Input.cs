/*
 * Reads one gamepad each frame and turns button changes into game actions. Until a pad is chosen,
 * it polls all four pads and takes the first one whose Start, A, B, X, Y or Back is released.
 * After that it reads only that pad and reports connection changes to GeoGame.State. Most actions
 * fire on release by comparing this frame's state with the previous one, so each path through
 * Update saves the previous state; held buttons can repeat on frames paced by the game's frame
 * counter. Input goes to the menu when one is open, otherwise to rotation, zoom and ActivateChoice
 * according to the game state.
 */
namespace geo
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;


    /// <summary>
    /// This class handles all user inputs to the game and translates them
    /// to one of an abstract set of predefined actions in the game.
    /// It supports using a virtual keyboard, and analog joystick for menu navigation,
    /// and functions as an input mediator for callbacks to game instance as well.
    /// </summary>
    public class Input
    {
        private const int debugWinPadIndex = 0;

        /// <summary>
        /// Abstract actions. Several share a physical button (see padMapping) and are told apart by
        /// game state. NONE is returned when no analog menu direction is found.
        /// </summary>
        public enum Action
        {
            ZOOM_IN = 0,
            ZOOM_OUT = 1,
            ROTATE_RIGHT = 2,
            ROTATE_LEFT = 3,
            ROTATE_UP = 4,
            ROTATE_DOWN = 5,

            EXIT   = 6,
            PAUSE  = 7,
            ACTIVATE  = 8,
            SWITCH_DEBUG  = 9,
            DEBUG2  = 10,

            MENU_UP  = 11,
            MENU_DOWN  = 12,
            MENU_LEFT  = 13,
            MENU_RIGHT  = 14,

            MENU_BACK  = 15,
            ROTATE_DIGITAL_UP  = 16,
            ROTATE_DIGITAL_DOWN = 17,
            ROTATE_DIGITAL_LEFT = 18,
            ROTATE_DIGITAL_RIGHT = 19,

            BUTTON_X = 20,

            NONE
        }

        GeoGame              game;

        bool                 padIndexFound; // looking for what existing pads will be activating the game
        PlayerIndex          playerIndex;
        GamePadState         padState, padPreviousState;
        /// <summary>
        /// Game time until which input is ignored after the pad is chosen, so the press that chose
        /// the pad does not also act.
        /// </summary>
        double               timerAfterFindPadMs;
        public bool          PadIndexFound { get { return padIndexFound; } }
        public PlayerIndex   PlayerIndex { get { return playerIndex; } }
        public string        PlayerIndexString { get { return playerIndex.ToString(); } }
        /// <summary>
        /// Previous state of each of the four pads, used only while searching for a pad.
        /// </summary>
        Microsoft.Xna.Framework.Input.GamePadState[] padPreviousStatesForFindPad = new Microsoft.Xna.Framework.Input.GamePadState[ 4 ];

        // avoid repeated menus
        Int32       frameIntervaleForRepeat = 10;

        /// <summary>
        /// Actions checked each frame on the name-entry keyboard.
        /// </summary>
        private static Action[] VirtualKeyboardActions = { 
            Action.ACTIVATE, Action.MENU_BACK, Action.MENU_DOWN, Action.MENU_LEFT, Action.MENU_RIGHT, Action.MENU_UP,
           Action.BUTTON_X};

        private static Action[] MenuActions = { 
            Action.ACTIVATE, Action.MENU_BACK, Action.MENU_UP, Action.MENU_DOWN, Action.MENU_LEFT, Action.MENU_RIGHT };

        public Input(GeoGame game)
        {
            this.game = game;
            padIndexFound = false;
            // Undefined marker. Update throws if a pad was found but this was never set.
            playerIndex = (PlayerIndex)(Utils.Undefined.syst);
        }

        public void InitializePost() {
        }

        // ------------------------------------------------------------------- //

        public GamePadState padGetState(PlayerIndex playerIndex, bool checkForDisconnection)
        {
            GamePadState gpState = GamePad.GetState(playerIndex);
            // Only reads of the chosen pad report connection. The State setter raises the pause
            // events on changes.
            if (checkForDisconnection) game.state.GamePadConnected = gpState.IsConnected;
            return gpState;
        }

        // ------------------------------------------------------------------- //

        private bool isPressed(Buttons b)
        {
            return padState.IsButtonDown(b);
        }
        // ------------------------------------------------------------------- //

        private bool wasPressed(Buttons b)
        {
            return padPreviousState.IsButtonDown(b);
        }
        // ------------------------------------------------------------------- //

        private bool justReleased(Buttons b)
        {
            // Release edge: down last frame and up now. Most actions fire on this.
            return (padPreviousState.IsButtonDown(b) == true) && (padState.IsButtonDown(b) == false);
        }
        // ------------------------------------------------------------------- //

        private bool justPressed(Buttons b)
        {
            return (padPreviousState.IsButtonDown(b) == false) && (padState.IsButtonDown(b) == true);
        }
        // ------------------------------------------------------------------- //

        static private Buttons padMapping(Action action)
        {
            // Actions without a case, including DEBUG2 and the menu directions, fall back to
            // Start. Some buttons serve two actions: A activates and rotates down, B goes back and
            // rotates right, X is BUTTON_X and rotates left, and Y switches debug and rotates up.
            Buttons result = Buttons.Start;

            switch (action)
            {
                case Action.ZOOM_IN:
                    result = Buttons.DPadUp;
                    break;
                case Action.ZOOM_OUT:
                    result = Buttons.DPadDown;
                    break;
                case Action.EXIT:
                    result = Buttons.Back;
                    break;

                case Action.ROTATE_RIGHT:
                    result = Buttons.B;
                    break;
                case Action.ROTATE_LEFT:
                    result = Buttons.X;
                    break;
                case Action.ROTATE_UP:
                    result = Buttons.Y;
                    break;
                case Action.ROTATE_DOWN:
                    result = Buttons.A;
                    break;

                case Action.ACTIVATE:
                    result = Buttons.A;
                    break;

                case Action.SWITCH_DEBUG:
                    result = Buttons.Y;
                    break;

                case Action.PAUSE:
                    result = Buttons.Start;
                    break;

                case Action.MENU_BACK:
                    result = Buttons.B;
                    break;

                case Action.BUTTON_X:
                    result = Buttons.X;
                    break;
                
            }
            return result;
        }
        // ------------------------------------------------------------------- //

        enum GamePadPadButton
        {
            Up, Down, Left, Right
        }
        // ------------------------------------------------------------------- //

        private bool justReleased(GamePadPadButton button)
        {
            switch (button)
            {
                case GamePadPadButton.Up:
                    return padPreviousState.DPad.Up == ButtonState.Pressed
                        && padState.DPad.Up == ButtonState.Released;
                case GamePadPadButton.Down:
                    return padPreviousState.DPad.Down == ButtonState.Pressed
                        && padState.DPad.Down == ButtonState.Released;
                case GamePadPadButton.Left:
                    return padPreviousState.DPad.Left == ButtonState.Pressed
                        && padState.DPad.Left == ButtonState.Released;
                case GamePadPadButton.Right:
                    return padPreviousState.DPad.Right == ButtonState.Pressed
                        && padState.DPad.Right == ButtonState.Released;
            }
            return false;
        }
        // ------------------------------------------------------------------- //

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
        // ------------------------------------------------------------------- //

        private bool padMenu(Action action, bool allowRepeat)
        {
            // D-pad check for menu directions: held when repeating, release edge otherwise. Any
            // other action gives false.
            Input.GamePadPadButton buttonPad;
            switch (action)
            {
                case Action.MENU_UP:
                    buttonPad = Input.GamePadPadButton.Up;
                    break;
                case Action.MENU_DOWN:
                    buttonPad = Input.GamePadPadButton.Down;
                    break;
                case Action.MENU_LEFT:
                    buttonPad = Input.GamePadPadButton.Left;
                    break;
                case Action.MENU_RIGHT:
                    buttonPad = Input.GamePadPadButton.Right;
                    break;
                default:
                    return false;
            }
            if (allowRepeat)
                return isPressed(buttonPad);
            return justReleased(buttonPad);
        }
        // ------------------------------------------------------------------- //

        private bool isActionFiredOrFiring(Input.Action action, bool allowRepeatScroll, bool allowRepeatActivate, int slowerRepeatRatio)
        {
            // With repeat on, activate fires while held on every (10 × slowerRepeatRatio)-th
            // frame. Menu directions fire on release and, while held, on those same frames. With
            // slowerRepeatRatio 3 that is every 30 frames, half a second at 60 frames per second.
            if (allowRepeatActivate && action == Action.ACTIVATE)
            {
                return game.CurrentFrame % (frameIntervaleForRepeat * slowerRepeatRatio) == 0 && isPressed(padMapping(action));
            }
            else if (allowRepeatScroll == false)
            {
                return this.isActionFiredOrFiring(action);
            }
            switch (action)
            {
                case Action.MENU_UP:
                case Action.MENU_DOWN:
                case Action.MENU_LEFT:
                case Action.MENU_RIGHT:
                    if (this.isActionFiredOrFiring(action))
                        return true;
                    return game.CurrentFrame % (frameIntervaleForRepeat * slowerRepeatRatio) == 0 && padMenu(action, allowRepeatScroll);
                case Action.ACTIVATE:
                default:
                    return isActionFiredOrFiring(action);
            }
        }
        // ------------------------------------------------------------------- //

        private bool isActionFiredOrFiring(Input.Action action)
        {
            // Single-frame check. Menu directions fire on D-pad release, digital rotations every
            // frame while held, and other actions on release of their mapped button.
            switch (action)
            {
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
        // ------------------------------------------------------------------- //

        private void findPadIndex(GameTime gameTime)
        {
            // Checks each pad for a release of Start, A, B, X, Y or Back since its last poll and
            // takes the first one found, lowest index first. padState and padPreviousState are
            // overwritten during the scan and end up holding the last pad read.
            bool controllerFound = false;
            for (int i = 0; i < 4; i++)
            {
                padPreviousState = padPreviousStatesForFindPad[i];
                padState = padGetState((PlayerIndex)i, false);
                padPreviousStatesForFindPad[i] = padState;
                if (controllerFound || padPreviousState.Buttons.Start == ButtonState.Pressed
                   && padState.Buttons.Start == ButtonState.Released)
                    controllerFound = true;
                if (controllerFound || padPreviousState.Buttons.A == ButtonState.Pressed
                   && padState.Buttons.A == ButtonState.Released)
                    controllerFound = true;
                if (controllerFound || padPreviousState.Buttons.B == ButtonState.Pressed
                   && padState.Buttons.B == ButtonState.Released)
                    controllerFound = true;
                if (controllerFound || padPreviousState.Buttons.X == ButtonState.Pressed
                   && padState.Buttons.X == ButtonState.Released)
                    controllerFound = true;
                if (controllerFound || padPreviousState.Buttons.Y == ButtonState.Pressed
                   && padState.Buttons.Y == ButtonState.Released)
                    controllerFound = true;
                if (controllerFound || padPreviousState.Buttons.Back == ButtonState.Pressed
                   && padState.Buttons.Back == ButtonState.Released)
                    controllerFound = true;
                if (controllerFound)
                {
                    playerIndex = (PlayerIndex)i;
                    break;
                }
            }
            if (controllerFound)
            {
                padIndexFound = true;
                timerAfterFindPadMs = gameTime.TotalGameTime.TotalMilliseconds + 100;  // wait till finger release from controller
            }
        }
        // ------------------------------------------------------------------- //

        /// <summary>
        /// Handles user input for the game, and translates it into a game action
        /// defined by the abstract Action enum. Also triggerignsputs
        /// to screens, and calls back functions in game instance.
        /// </summary>
        /// <param name="gameTime">Standard XNA parameter, passed to the screans.</param>
        public void Update( GameTime gameTime )
        {
            // Nothing happens before all content is loaded.
            if (game.state.statusContentLoad.availableAll == false)
            {
                return;
            }
            if (padIndexFound == false)
            {
                findPadIndex(gameTime);
                return;
            }
            if ((int)playerIndex == Utils.Undefined.syst)
            {
                throw new Exception("player Index == -1");
            }
            // Reading with the disconnection check may pause the game through EventPadDisconnect.
            padState = padGetState(playerIndex, true);

            // pause and switch pads
            if (gameTime.TotalGameTime.TotalMilliseconds < timerAfterFindPadMs)
            {
                // The previous state is still saved, so releases during the wait do not fire
                // afterwards.
                UpdatePreviousStates();
                return;
            }
            // Exit, the second debug button and pause are checked in every mode, before menu or
            // gameplay handling.
            if (isActionFiredOrFiring(Action.EXIT))
            {
                game.menu.Exit();
            }
            if (isActionFiredOrFiring(Action.DEBUG2))
            {
                game.Debug2ButtonFired();
            }
            if (isActionFiredOrFiring(Action.PAUSE))
            {
                game.callBacks.SwitchPause();
            }

            if (this.game.menu.GlobalMenuSwitch)
            {
                // Menu open: each menu action goes to the menu, repeating if the current screen
                // allows it. One action from the left stick follows, NONE when the stick is idle.
                foreach (Action a in MenuActions)
                {
                    if (this.isActionFiredOrFiring(a, game.menu.doesCurrentScreenAllowRepeat(), false,1))
                    {
                        game.menu.HandleInput(a);
                    }
                }
                game.menu.HandleInput(this.joystickAnalogMenuAction(game.menu.doesCurrentScreenAllowRepeat()));
            }
            else if (game.callBacks.debugMenuIsActive())
            {
                if (this.isActionFiredOrFiring(Action.ACTIVATE))
                {
                    game.callBacks.debugMenuActivateChoice(gameTime);
                }
                if (game.callBacks.debugMenuIsActive())
                {
                    bool repeat = game.callBacks.debugMenuAllowRepeat();
                    if (this.isActionFiredOrFiring(Action.MENU_DOWN, repeat, false, 1))
                    {
                        game.callBacks.debugMenuUpdate(Action.MENU_DOWN);
                    }
                    if (this.isActionFiredOrFiring(Action.MENU_UP, repeat, false, 1))
                    {
                        game.callBacks.debugMenuUpdate(Action.MENU_UP);
                    }
                    if (this.isActionFiredOrFiring(Action.MENU_LEFT, repeat, false, 1))
                    {
                        game.callBacks.debugMenuUpdate(Action.MENU_LEFT);
                    }
                    if (this.isActionFiredOrFiring(Action.MENU_RIGHT, repeat, false, 1))
                    {
                        game.callBacks.debugMenuUpdate(Action.MENU_RIGHT);
                    }
                    game.rotation.handleRotationAnalog(padState.ThumbSticks.Left, padState.ThumbSticks.Right);
                    game.zoom.handleZoomAnalog(padState.Triggers.Right, padState.Triggers.Left);
                    if (this.isActionFiredOrFiring(Action.SWITCH_DEBUG))
                    {
                        game.callBacks.debugMenuSwitchOnOff();
                    }
                }
            }
            else
            {
                // Gameplay: activate is handled in every state, before the skin-transition check.
                if (this.isActionFiredOrFiring(Action.ACTIVATE))
                {
                    game.ActivateChoice(gameTime);
                }
                if (game.planets.transitionRatio != 1.0f)
                {
                    UpdatePreviousStates();
                    return;// Input not allowed while transition
                }

                switch (this.game.getCurrentState())
                {
                    case geo.GeoGame.State.StateType.CHOOSING:
                        // Aiming controls work only once isInputAllowed is true. Digital rotations
                        // act every frame while held, and the analog stick and triggers are
                        // applied after them.
                        if (game.isInputAllowed(gameTime) == false)
                        {
                            break;
                        }
                        if (this.isActionFiredOrFiring(Action.SWITCH_DEBUG))
                        {
                            game.callBacks.debugMenuSwitchOnOff();
                        }
                        if (this.isActionFiredOrFiring(Action.ROTATE_DIGITAL_UP))
                        {
                            game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_UP);
                        }
                        if (this.isActionFiredOrFiring(Action.ROTATE_DIGITAL_DOWN))
                        {
                            game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_DOWN);
                        }
                        if (this.isActionFiredOrFiring(Action.ROTATE_DIGITAL_RIGHT))
                        {
                            game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_RIGHT);
                        }
                        if (this.isActionFiredOrFiring(Action.ROTATE_DIGITAL_LEFT))
                        {
                            game.rotation.handleRotationDigital(Action.ROTATE_DIGITAL_LEFT);
                        }
                        game.rotation.handleRotationAnalog(padState.ThumbSticks.Left, padState.ThumbSticks.Right);
                        game.zoom.handleZoomAnalog(padState.Triggers.Right, padState.Triggers.Left);
                        break;
                    case geo.GeoGame.State.StateType.END_SESSION:
                        // On the end screen, back acts like activate.
                        if (this.isActionFiredOrFiring(Action.MENU_BACK) == false)
                        {
                            break;
                        }
                        game.ActivateChoice(gameTime);
                        break;
                    case geo.GeoGame.State.StateType.START_LEVEL:
                        if (this.isActionFiredOrFiring(Action.MENU_BACK) == false)
                        {
                            break;
                        }
                        // Back on the level start screen cancels the challenge.
                        game.callBacks.CancelSession(gameTime);
                        break;
                    case geo.GeoGame.State.StateType.NEW_HIGH_SCORE:
                        // Keyboard input waits until the screen is fully active, then repeats at a
                        // third of the menu rate.
                        if (game.menu.keyboardScreen.ScreenState != geo.UI.ScreenManager.ScreenState.Active)
                        {
                            break;
                        }
                        foreach (Action a in VirtualKeyboardActions)
                        {
                            if (this.isActionFiredOrFiring(a, true, false, 3))
                            {
                                game.menu.keyboardScreen.HandleInput(a);
                            }
                        }
                        game.menu.keyboardScreen.HandleInput(this.joystickAnalogMenuAction(true));
                        break;
                    default:
                        break;
                }
            }
            // Saved last, so next frame's release checks compare against this frame.
            UpdatePreviousStates();
        }

        void UpdatePreviousStates()
        {
            padPreviousState = padState;
        }

        /*
         * Returns the menu action generated by an analog joystick (thumbstick) rough position.
         * This action generation feature enables menu navigation by an analog joystick.
         */
        Action joystickAnalogMenuAction(bool allowRepeat)
        {
            // Without repeat, a direction fires once when the stick goes from pointing that way
            // last frame to neutral now. With repeat, the current direction fires every 10th
            // frame.
            Vector2 leftLast = padPreviousState.ThumbSticks.Left;
            Vector2 left = padState.ThumbSticks.Left;

            Action action = Action.NONE;
            if (!allowRepeat)
            {
                action = joystickAnalogMenuIsPressed(leftLast);
                if (action != Action.NONE && joystickAnalogMenuIsPressed(left) == Action.NONE)
                {
                    return action;
                }
            }
            else if (game.CurrentFrame % frameIntervaleForRepeat == 0)
            {
                return joystickAnalogMenuIsPressed(left);
            }
            return Action.NONE;
        }
        private Action joystickAnalogMenuIsPressed(Vector2 stick)
        {
            Action action = Action.NONE;
            // A zero stick returns NONE before normalising, which would otherwise divide by zero.
            if (stick == Vector2.Zero)
            {
                return action;
            }
            float x = stick.X;
            float y = stick.Y;
            float length = stick.Length();
            stick = Vector2.Normalize(stick);
            x = stick.X;
            y = stick.Y;
            // Needs a third of full deflection. Directions within 30° of an axis map to that menu
            // action. For example (0.1, 0.9), about 84° up, gives MENU_UP, while a diagonal like
            // (0.7, 0.7) at 45° gives NONE.
            if (length > 0.33f)
            {
                float angle = MathHelper.ToDegrees((float)Math.Acos(x));
                if (Math.Abs(angle - 0) < 30)
                {
                    action = Action.MENU_RIGHT;
                }
                else if (Math.Abs(Math.Abs(angle) - 180) < 30)
                {
                    action = Action.MENU_LEFT;
                }
                else
                {
                    angle = MathHelper.ToDegrees((float)Math.Asin(y));
                    if (Math.Abs(angle - 90) < 30)
                    {
                        action = Action.MENU_UP;
                    }
                    else if (Math.Abs(Math.Abs(angle - (-90))) < 30)
                    {
                        action = Action.MENU_DOWN;
                    }
                }
            }
            return action;
        }
    }
}
