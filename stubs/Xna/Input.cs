// Stand-in for the XNA Framework 3.1 game pad (Microsoft.Xna.Framework.Input). XNA is not served
// and does not run here. Pad One is driven by standard input, one line a frame: the names of the
// Buttons held, LeftThumbstick=x,y RightThumbstick=x,y LeftTrigger=v RightTrigger=v; "wait N" is
// N frames with nothing held; "unplug"/"plug" disconnect and reconnect the pad; "#" starts a
// comment. The other pads are not connected.
using System;
using System.Globalization;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Imitates XNA's pad state: each GamePad.NextFrame call either counts down a pending wait or
    /// reads one line. It then replaces the single stored state that GetState returns for player
    /// one until the next call. Held button names are OR-ed into one Buttons flag set, which the
    /// button and D-pad structs test bit by bit.
    /// </summary>
    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32,
        LeftShoulder = 256, RightShoulder = 512, A = 4096, B = 8192, X = 16384, Y = 32768
    }

    public enum ButtonState { Released, Pressed }
    public enum GamePadDeadZone { None, IndependentAxes, Circular }

    public struct GamePadButtons
    {
        readonly Buttons held;
        internal GamePadButtons(Buttons held) { this.held = held; }
        ButtonState Of(Buttons b) { return (held & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        public ButtonState A { get { return Of(Buttons.A); } }
        public ButtonState B { get { return Of(Buttons.B); } }
        public ButtonState X { get { return Of(Buttons.X); } }
        public ButtonState Y { get { return Of(Buttons.Y); } }
        public ButtonState Start { get { return Of(Buttons.Start); } }
        public ButtonState Back { get { return Of(Buttons.Back); } }
    }

    public struct GamePadDPad
    {
        readonly Buttons held;
        internal GamePadDPad(Buttons held) { this.held = held; }
        ButtonState Of(Buttons b) { return (held & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        public ButtonState Up { get { return Of(Buttons.DPadUp); } }
        public ButtonState Down { get { return Of(Buttons.DPadDown); } }
        public ButtonState Left { get { return Of(Buttons.DPadLeft); } }
        public ButtonState Right { get { return Of(Buttons.DPadRight); } }
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick) { Left = leftThumbstick; Right = rightThumbstick; }
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float leftTrigger, float rightTrigger) { Left = leftTrigger; Right = rightTrigger; }
        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadState
    {
        readonly Buttons held;

        internal GamePadState(bool isConnected, Buttons held, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
        {
            IsConnected = isConnected;
            this.held = held;
            ThumbSticks = thumbSticks;
            Triggers = triggers;
        }

        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(held); } }
        public GamePadDPad DPad { get { return new GamePadDPad(held); } }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public bool IsButtonDown(Buttons button) { return (held & button) == button; }
    }

    public static class GamePad
    {
        static GamePadState current = new GamePadState(true, 0, new GamePadThumbSticks(), new GamePadTriggers());
        static bool connected = true;
        static int waitFrames;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return playerIndex == PlayerIndex.One ? current : new GamePadState();
        }

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode)
        {
            // The dead-zone mode is ignored in this stub, so the sticks come back exactly as
            // scripted; XNA's GetState applies the chosen dead zone to the stick values.
            return GetState(playerIndex);
        }

        /// <summary>Reads the state of the next frame from standard input; false once the input ends.</summary>
        internal static bool NextFrame()
        {
            Buttons held = 0;
            Vector2 left = Vector2.Zero, right = Vector2.Zero;
            float leftTrigger = 0, rightTrigger = 0;
            if (waitFrames > 0)
                waitFrames--;
            else
            {
                string line = Console.In.ReadLine();
                if (line == null)
                    return false;
                int comment = line.IndexOf('#');
                if (comment >= 0)
                    line = line.Substring(0, comment);
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "wait")
                    waitFrames = int.Parse(words[1], CultureInfo.InvariantCulture) - 1;
                else
                    foreach (string word in words)
                    {
                        string[] pair = word.Split('=');
                        float[] values = pair.Length == 2
                            ? pair[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray() : null;
                        if (word == "unplug") connected = false;
                        else if (word == "plug") connected = true;
                        else if (pair[0] == "LeftThumbstick") left = new Vector2(values[0], values[1]);
                        else if (pair[0] == "RightThumbstick") right = new Vector2(values[0], values[1]);
                        else if (pair[0] == "LeftTrigger") leftTrigger = values[0];
                        else if (pair[0] == "RightTrigger") rightTrigger = values[0];
                        else held |= (Buttons)Enum.Parse(typeof(Buttons), word);
                    }
            }
            current = connected ? new GamePadState(true, held, new GamePadThumbSticks(left, right),
                new GamePadTriggers(leftTrigger, rightTrigger)) : new GamePadState();
            return true;
        }
    }
}
