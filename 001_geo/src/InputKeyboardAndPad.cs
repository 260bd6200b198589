using geo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;


/// <summary>
/// All sources of input (pad and keyboard) will be converted to action events before being processed.
/// How it works.
/// Sources : GamePad and Keyboard handled in class Input.
///     Update() -> translateFromIn() -> converts pad/keyboard incoming data into action event -> add(Action).
/// Then, GeoGame:
///     accessible via Input.isAvailable(Action)
///                and Input.isAvailableHighestPriority(Action)
/// </summary>
public class Input
{
    /// <summary>
    /// Per-instance state for the key-repeat throttle. A first press after a release sets release;
    /// the following press within a second sets fastRelease.
    /// </summary>
    private class MyReleaseInfo
    {
        public bool release;
        public bool fastRelease;
        public double timeoutForFastRelease;
        public MyReleaseInfo()
        {
            release = false;
            fastRelease = false;
        }
    }

    //members.
    GamePadState gamePadState;
    KeyboardState keyboardState;
    List<Action> actionsToComeFromIn;
    List<Keys> keysAllowedToRepeat;
    List<Keys> keysToComeFromIn;
    System.Collections.Generic.Dictionary<Action,
                                          Keys> mappingActionToGamePad;
    System.Collections.Generic.Dictionary<Action,
                                          Keys> mappingActionToKeyboard;
    System.Collections.Generic.Dictionary<Keys,
                                          Action> mappingKeyboardToAction;
    System.Collections.Generic.Dictionary<Buttons,
                                          Action> mappingGamePadToAction;
    MyReleaseInfo releaseInfo;
    GeoGame game;
    GameTime gameTime;
    /// <summary>
    /// (PlayerIndex)4 lies outside the four valid pads and means that no pad has been found yet.
    /// PadIndexFound tests for exactly this value.
    /// </summary>
    public PlayerIndex PlayerIndex = (PlayerIndex)4;

    /// <summary>
    /// initialization() must run first, because the loop below adds to keysAllowedToRepeat, which
    /// it allocates.
    /// </summary>
    public Input(GeoGame game)
    {
        int i;

        this.game = game;

        initialization();

        //begin : definition of my actions.
        //declare keyboard <--> action mapping.
        mappingKeyboardToAction = new System.Collections.Generic.Dictionary<Keys, Action>
        {
            { Keys.Enter,  Action.OK },
            { Keys.Space,  Action.ACTIVATE_CHOICE },
            { Keys.Up, Action.ROTATE_DIGITAL_UP },
            { Keys.Down, Action.ROTATE_DIGITAL_DOWN },
            { Keys.Left, Action.ROTATE_DIGITAL_LEFT },
            { Keys.Right, Action.ROTATE_DIGITAL_RIGHT },
            { Keys.Q, Action.QUIT },
            { Keys.B, Action.SWITCH_BACKGROUND },
            { Keys.Escape, Action.PAUSE},
            { Keys.D, Action.DEBUG_MENU}
        };
        //declare keyboard <--> fast release 
        string[] keysAllowedToRepeatAsString = { "Up", "Down", "Left", "Right", "PageUp", "PageDown", "F1", "F2", "F4", "F5", "F9" };
        // Enum.Parse throws on any name that is not a Keys member. The names here match XNA Keys
        // names, ignoring case.
        for (i = 0; i < keysAllowedToRepeatAsString.Length; i++)
        {
            keysAllowedToRepeat.Add(Input.toKeys(keysAllowedToRepeatAsString[i]));
        }

        //declare gamePad <--> action mapping.
        mappingGamePadToAction = new System.Collections.Generic.Dictionary<Buttons, Action>
        {
            { Buttons.B, Action.QUIT },
            { Buttons.X,  Action.QUIT },
            { Buttons.Y, Action.QUIT },
            { Buttons.DPadUp,    Action.ROTATE_DIGITAL_UP },
            { Buttons.DPadDown,  Action.ROTATE_DIGITAL_DOWN },
            { Buttons.DPadLeft,  Action.ROTATE_DIGITAL_LEFT },
            { Buttons.DPadRight, Action.ROTATE_DIGITAL_RIGHT },
            { Buttons.Start, Action.PAUSE},
            { Buttons.LeftShoulder, Action.DEBUG_MENU},
            { Buttons.RightShoulder, Action.DEBUG_MENU},
            { Buttons.RightTrigger, Action.ZOOM_IN},
            { Buttons.LeftTrigger, Action.ZOOM_OUT},
            { Buttons.A, Action.ACTIVATE_CHOICE},
            { Buttons.Back, Action.SWITCH_BACKGROUND}
        };

        //begin : declare information to release buttons.
        releaseInfo = new MyReleaseInfo();
        // These repeat the MyReleaseInfo constructor defaults and also set the timeout to 0, so
        // fast release has already expired on the first Update.
        releaseInfo.release = false;
        releaseInfo.fastRelease = false;
        releaseInfo.timeoutForFastRelease = 0;
        //end   : declare information to release buttons.

        mappingActionToKeyboard = new System.Collections.Generic.Dictionary<Action, Keys>();
        // This builds the reverse map. When two keys map to the same action, the first one
        // enumerated wins, so each action has one key.
        Dictionary<Keys, Action>.Enumerator it;
        it = mappingKeyboardToAction.GetEnumerator();
        while (it.MoveNext())
        {
            KeyValuePair<Keys, Action> current;
            current = it.Current;
            if (!mappingActionToKeyboard.ContainsKey(current.Value))
            {
                mappingActionToKeyboard.Add(current.Value, current.Key);
            }
        }
        // Each Buttons value is stored cast to Keys. Several buttons map to QUIT and DEBUG_MENU,
        // so only the first of each is kept; translateFromIn reads every mapped button instead.
        mappingActionToGamePad = new System.Collections.Generic.Dictionary<Action, Keys>();
        Dictionary<Buttons, Action>.Enumerator itp;
        itp = mappingGamePadToAction.GetEnumerator();
        while (itp.MoveNext())
        {
            KeyValuePair<Buttons, Action> current;
            current = itp.Current;
            if (!mappingActionToGamePad.ContainsKey(current.Value))
            {
                // This cast is only a storage trick. The number is a Buttons flag, not a real
                // keyboard key.
                mappingActionToGamePad.Add(current.Value, (Keys)current.Key);
            }
        }
    } //end Input();

    /// <summary>
    /// Load PlayerIndex, assumes that PlayerIndex is not connected so that no action is triggered.
    /// </summary>
    public void InitializePost()
    {
        int i;
        bool found;
        i = 0;
        found = false;
        PlayerIndex currentIndex;
        // Scans pads 1 to 4 and keeps the first one that is connected. If none is connected,
        // PlayerIndex stays at 4 and PadIndexFound stays false.
        while (i < 4 && !found)
        {
            currentIndex = (PlayerIndex)i;
            GamePadCapabilities capabilities = GamePad.GetCapabilities(currentIndex);
            if (capabilities.IsConnected)
            {
                PlayerIndex = currentIndex;
                found = true;
            }
            i++;
        }
    }


    public string PlayerIndexString
    {
        get
        {
            // Gives a one-based label, so PlayerIndex.One shows as "1". With no pad found the
            // label is "5".
            return ((int)PlayerIndex + 1).ToString();
        }
    }

    /// <summary>
    /// Convert a string "A" into a Keyboard code for the user (aka Keys.A)
    /// </summary>
    /// <param name="str"> The string to be converted.</param>
    /// <returns>The asked Keys.*.</returns>
    public static Microsoft.Xna.Framework.Input.Keys toKeys(string str)
    {
        return (Microsoft.Xna.Framework.Input.Keys)System.Enum.Parse(typeof(Microsoft.Xna.Framework.Input.Keys), str, true);
    }

    public bool PadIndexFound
    {
        get
        {
            return PlayerIndex != (PlayerIndex)4;
        }
    }


    /// <summary>
    /// Update the variables gamePad and keyboard.
    /// Then, create corresponding data in the actionsToComeFromIn.
    /// </summary>
    /// <param name="gameTime">Current game time.</param>
    public void Update(GameTime gameTime)
    {
        this.gameTime = gameTime;
        //re-acquisition of peripherals.
        readPeripherals();
        //auto release feature.
        if (gameTime.TotalRealTime.TotalSeconds > releaseInfo.timeoutForFastRelease)
        {
            releaseInfo.fastRelease = false;
        }
        //begin : create action events.
        translateFromIn();
    }

    void readPeripherals()
    {
        // Polls while a pad index is held. A lost pad gives up its index, so it is not polled
        // again.
        if (PadIndexFound)
        {
            gamePadState = GamePad.GetState(PlayerIndex);
            if (!gamePadState.IsConnected)
            {
                // Stops vibration on the lost index before that index is discarded.
                GamePad.SetVibration(PlayerIndex, 0, 0);
                PlayerIndex = (PlayerIndex)4;
            }
        }

        keyboardState = Keyboard.GetState();
    }

    /// <summary>
    /// Convert Keyboard/gamePad states into Action events.
    /// </summary>
    void translateFromIn()
    {
        // Goes through the keyboard-mapped actions only. A pad action such as ZOOM_IN, which has
        // no keyboard key, is reached through the analog trigger checks below instead.
        foreach (var aTest in mappingActionToKeyboard.Keys)
        {
            if (keyboardState.IsKeyDown(mappingActionToKeyboard[aTest]) || System.Linq.Enumerable.Any(mappingGamePadToAction, m => m.Value == aTest && gamePadState.IsButtonDown(m.Key)))
            {
                add(aTest);
            }
        }
        // Any stick deflection other than zero counts, with no dead zone applied here.
        if (gamePadState.ThumbSticks.Right.X != 0 || gamePadState.ThumbSticks.Right.Y != 0)
        {
            add(Action.ROTATE_ANALOG_RIGHT_STICK);
        }
        if (gamePadState.ThumbSticks.Left.X != 0 || gamePadState.ThumbSticks.Left.Y != 0)
        {
            add(Action.ROTATE_ANALOG_LEFT_STICK);
        }
        // Triggers are analog. Any pull above zero raises the zoom action, on top of the digital
        // button path.
        if (gamePadState.Triggers.Left != 0)
        {
            add(Action.ZOOM_OUT);
        }
        if (gamePadState.Triggers.Right != 0)
        {
            add(Action.ZOOM_IN);
        }
    } //end translateFromIn()

    public enum Action
    {
        ROTATE_ANALOG_RIGHT_STICK, //Right stick of a dual.
        ROTATE_ANALOG_LEFT_STICK,//Left stick of a dual.
        ROTATE_DIGITAL_UP,
        ROTATE_DIGITAL_DOWN,
        ROTATE_DIGITAL_LEFT,
        ROTATE_DIGITAL_RIGHT,
        QUIT,
        OK,
        PAUSE,
        ACTIVATE_CHOICE,
        ZOOM_IN, //Getting closer.
        ZOOM_OUT, //Getting away.
        GIVE_INFO,//give information about the location which is being stared at.
        GIVE_INFO_OTHER_SIDE,//give information about the location at "the antipode".
        SWITCH_BACKGROUND, //background on/off.
        DEBUG_MENU
    } //end nested enum Action.

    public bool isAvailable(Action aTest)
    {
        return actionsToComeFromIn.Contains(aTest);
    }

    public bool isAvailableHighestPriority(Action aTest)
    {
        // The highest priority action is whichever was added first, so its position in the list is
        // the order of the mapping dictionary and the analog checks.
        return actionsToComeFromIn.Count > 0 && aTest == actionsToComeFromIn[0];
    }

    /// <summary>
    /// A pad-only action, such as ROTATE_ANALOG_LEFT_STICK or ZOOM_IN, has no keyboard key and is
    /// kept under Keys.None.
    /// </summary>
    public void add(Action action)
    {
        bool ok;
        Keys key;

        if (!mappingActionToKeyboard.TryGetValue(action, out key))
        {
            key = Keys.None;
        }

        ok = false;
        // released() has side effects: it clears the release request and turns fastRelease on. It
        // must therefore be called exactly once for each add.
        if (released(key)/*wait for release of the key is requested at previous execution.*/)
        {
            ok = true; //the action is added.
            // Throttling only applies when sensitivity is below the default of 5. At 5 and above,
            // repeat keys fire on every frame.
            if (game.userData.settings.speedRatioInt < 5)
            {
                lock (keysAllowedToRepeat)
                {
                    if (keysAllowedToRepeat.Contains(key) && releaseInfo.fastRelease)
                    {//userSettings : sensitivity : these lines prevent a slow pressure and a quick pressure to have same effect.
                        // Passes a repeat only when the game tick count modulo 80 is 10 or less.
                        // That lets 11 of the 80 tick values through, about one in seven.
                        if (gameTime.TotalGameTime.Ticks % 80 > 10)
                        {
                            ok = false; //1/4 countable time.
                        }
                    }
                }
            }
        }

        if (ok)
        {
            // Duplicates are refused, so that actionsToComeFromIn and keysToComeFromIn keep
            // matching indices, which remove() relies on.
            if (!actionsToComeFromIn.Contains(action))
            {
                actionsToComeFromIn.Add(action);
                keysToComeFromIn.Add(key);
            }
            else
            {
                Console.Error.WriteLine("==warning== added 2 times :" + action);
            }
        }
    } //end add(Action).


    /// <summary>
    /// Activate fast release.
    /// </summary>
    /// <param name="keys">Keys that has to be released so that re-press is allowed.</param>
    void release(Keys keys)
    {
        // Passing Keys.None resets all release state.
        if (keysEqual(Keys.None, keys))
        {
            releaseInfo.release = false;
            releaseInfo.fastRelease = false;
            releaseInfo.timeoutForFastRelease = 0;
        }
        else
        {
            // Removes the key's pending action now and opens a one-second window for fast repeat.
            remove(keys);
            releaseInfo.release = true;
            releaseInfo.timeoutForFastRelease = gameTime.TotalRealTime.TotalSeconds + 1d;
        }
    }//end release().


    /// <summary>
    /// Is there any reason not to transfer data from gamePad/keyboard to actionsToComeFromIn ?
    /// </summary>
    /// <param name="keys">The key to check is allowed to repeat (i.e moves continuesly rather than step-by-step).</param>
    /// <returns>true iff data from gamePad can be transfered in actionsToComeFromIn.</returns>
    private bool released(Keys keys)
    {
        bool ret;
        if (releaseInfo.release)
        {
            if (releaseInfo.fastRelease)
            {//the user made the effort to quickly press a button and release.
                //so he wants fast steps.
                ret = keysEqual(Keys.None, keys) || keysToComeFromIn.Contains(keys);
            }
            else
            {
                ret = false;
            }

            // The release request is used up whatever the result, so only one press is ever held
            // back.
            release(Keys.None);
            releaseInfo.fastRelease = true;
        }
        else
        {
            ret = true;
        }
        return ret;
    }//end released()

    /// <summary>
    /// To allow continuous step-by-step rotation.
    /// </summary>
    void initialization()
    {
        actionsToComeFromIn = new List<Action>();
        keysToComeFromIn = new List<Keys>();
        keysAllowedToRepeat = new List<Keys>();
        releaseInfo = new MyReleaseInfo();
    }

    /// <summary>
    /// Allow the deletion of 1 key from the structures actionsToComeFromIn and keysToComeFromIn.
    /// </summary>
    /// <param name="keys">The key to be removed.</param>
    public void remove(Keys keys)
    {
        int indexKey;
        indexKey = -1;
        // The key must be in the keyboard map. After that, IndexOf returns -1 when the key is not
        // pending, and RemoveAt(-1) throws.
        if (!mappingKeyboardToAction.ContainsKey(keys))
        {
            Console.WriteLine("==warning== in Input.remove() mapping does not contain key :" + keys);
        }
        else
        {
            indexKey = keysToComeFromIn.IndexOf(keys);
            actionsToComeFromIn.RemoveAt(indexKey);
            keysToComeFromIn.RemoveAt(indexKey);
        }
    } //end remove().

    public static int keysToInt(Keys keys)
    {
        return (int)keys;
    } //end keysToInt();

    public static bool keysEqual(Keys keys1, Keys keys2)
    {
        return (int)keys1 == (int)keys2;
    }
}
