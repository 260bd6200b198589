using System;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    /// <summary>
    /// The program's helper library: small maths, colours, timers and text formats here, and the
    /// nested library types (Textures, StringDrawer, LoadSave, Threading, Record, ...) in the other
    /// Utils.*.cs files.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// The line break inside drawn text. SpriteFont and BitmapFont both start a new line on it.
        /// </summary>
        public const string newLine = "\n";

        private const double MileInKm = 1.609344;

        // The default pulse of ColorWhitePulsing, and its speed in radians per second (a period of
        // about 1.3 s).
        private const float pulsingAlphaMin = 0.4f;
        private const float pulsingAlphaMax = 1.0f;
        private const double pulsingSpeed = 5.0;

        /// <summary>
        /// The value of "undefined" for ids and enums, compared as (SomeEnum)(Undefined.syst).
        /// </summary>
        public static class Undefined
        {
            public const int syst = -1;
        }

        #region ratios

        /// <summary>
        /// One frame of a transition that takes nbFrames frames from 0 to 1. The last step lands on
        /// exactly 1.0f, so callers may test the ratio with == 1.0f: from 0, nbFrames calls give 1.
        /// </summary>
        public static float incrementRatio(float ratio, int nbFrames)
        {
            ratio += 1.0f / nbFrames;
            // Half a step of tolerance absorbs the float error summed over the steps.
            if (ratio >= 1.0f - 0.5f / nbFrames)
                ratio = 1.0f;
            return ratio;
        }

        /// <summary>
        /// One frame of a transition that takes nbFrames frames from 1 to 0. The last step lands on
        /// exactly 0.
        /// </summary>
        public static float decrementRatio(float ratio, int nbFrames)
        {
            ratio -= 1.0f / nbFrames;
            if (ratio <= 0.5f / nbFrames)
                ratio = 0.0f;
            return ratio;
        }

        public static float clampRatio(float ratio)
        {
            return MathHelper.Clamp(ratio, 0.0f, 1.0f);
        }

        #endregion

        #region timers

        /// <summary>
        /// Starts a timer of the given length and returns its deadline: the game time in
        /// milliseconds at which it ends. Game time starts at 0, so the deadline is never -1, the
        /// value callers keep for "no timer".
        /// </summary>
        public static float launchTimer(GameTime gameTime, float seconds)
        {
            return (float)(gameTime.TotalGameTime.TotalMilliseconds + seconds * 1000.0);
        }

        /// <summary>
        /// True once the game time has reached a deadline returned by launchTimer.
        /// </summary>
        public static bool isTimerElapsed(double timer, GameTime gameTime)
        {
            return gameTime.TotalGameTime.TotalMilliseconds >= timer;
        }

        #endregion

        #region maths and colours

        /// <summary>
        /// The same angle in [-pi, pi]. Example: 3pi/2 gives -pi/2.
        /// </summary>
        public static float WrapAngleRad(float angle)
        {
            return (float)Math.IEEERemainder(angle, 2.0 * Math.PI);
        }

        /// <summary>
        /// Per-channel blend, alpha included: amount 0 gives a, 1 gives b.
        /// </summary>
        public static Color LerpColor(Color a, Color b, float amount)
        {
            amount = clampRatio(amount);
            return new Color(
                (byte)Math.Round(MathHelper.Lerp(a.R, b.R, amount)),
                (byte)Math.Round(MathHelper.Lerp(a.G, b.G, amount)),
                (byte)Math.Round(MathHelper.Lerp(a.B, b.B, amount)),
                (byte)Math.Round(MathHelper.Lerp(a.A, b.A, amount)));
        }

        /// <summary>
        /// White whose alpha pulses in time between 0.4 and 1.
        /// </summary>
        public static Color ColorWhitePulsing(GameTime gameTime)
        {
            return ColorWhitePulsing(gameTime, pulsingAlphaMin, pulsingAlphaMax);
        }

        /// <summary>
        /// White whose alpha pulses in time between alphaMin and alphaMax.
        /// </summary>
        public static Color ColorWhitePulsing(GameTime gameTime, float alphaMin, float alphaMax)
        {
            float wave = 0.5f + 0.5f * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * pulsingSpeed);
            return new Color(1.0f, 1.0f, 1.0f, MathHelper.Lerp(alphaMin, alphaMax, wave));
        }

        /// <summary>
        /// Each of position and size eased from a to b, as MathHelper.SmoothStep does.
        /// </summary>
        public static Rectangle SmoothStep(Rectangle a, Rectangle b, float amount)
        {
            return new Rectangle(
                (int)MathHelper.SmoothStep(a.X, b.X, amount),
                (int)MathHelper.SmoothStep(a.Y, b.Y, amount),
                (int)MathHelper.SmoothStep(a.Width, b.Width, amount),
                (int)MathHelper.SmoothStep(a.Height, b.Height, amount));
        }

        public static Vector3 SmoothStepVector3(Vector3 a, Vector3 b, float amount)
        {
            return Vector3.SmoothStep(a, b, amount);
        }

        public static double MileToKm(double miles)
        {
            return miles * MileInKm;
        }

        #endregion

        #region formats

        /// <summary>
        /// Digits grouped by three with spaces: 1234567 gives "1 234 567", -1234 gives "-1 234".
        /// </summary>
        public static string formatIntegerWithSpaces(int number)
        {
            string digits = Math.Abs((long)number).ToString(CultureInfo.InvariantCulture);
            StringBuilder result = new StringBuilder();
            if (number < 0)
                result.Append('-');
            for (int i = 0; i < digits.Length; i++)
            {
                if (i > 0 && (digits.Length - i) % 3 == 0)
                    result.Append(' ');
                result.Append(digits[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// A distance given in miles, as a whole number in the chosen units, without the unit
        /// (callers show it in a header). Example: 100 miles gives "160" in Km.
        /// </summary>
        public static string formatDistance(GeoGame.UserData.Settings.Units units, double miles)
        {
            if (units == GeoGame.UserData.Settings.Units.Km)
                return formatIntegerWithSpaces((int)MileToKm(miles));
            return formatIntegerWithSpaces((int)miles);
        }

        /// <summary>
        /// A time given in milliseconds, as seconds with one decimal: 2345 gives "2.3" (with the
        /// culture's decimal separator, as the session's own speed strings).
        /// </summary>
        public static string formatSpeed(float milliSeconds)
        {
            return (milliSeconds / 1000.0f).ToString("0.0");
        }

        /// <summary>
        /// Reads a number written with a '.' decimal point, whatever the machine's culture.
        /// </summary>
        public static float ParseFloat(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits s on separator into at most count parts, the last part holding the rest.
        /// Example: ("123 C", ' ', 2) gives {"123", "C"}.
        /// </summary>
        public static string[] splitString(string s, char separator, int count)
        {
            return s.Split(new char[] { separator }, count);
        }

        public static string RemoveTrailingWhiteChars(string s)
        {
            return s.TrimEnd();
        }

        /// <summary>
        /// Every occurrence of c replaced by replacement, which may be longer than one character.
        /// </summary>
        public static string ReplaceChar(string s, char c, string replacement)
        {
            return s.Replace(c.ToString(), replacement);
        }

        #endregion
    }
}
