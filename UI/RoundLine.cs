using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace geo.UI
{
    /// <summary>
    /// A segment from P0 to P1 drawn by RoundLineManager as a thick line with round ends. Its
    /// coordinates are those of DrawPerso.ViewProjMatrixForRoundLine: pixels with Y going up from
    /// the bottom of the screen (see ToScreenCoordinates).
    /// </summary>
    public class RoundLine
    {
        public Vector2 P0 { get; set; }
        public Vector2 P1 { get; set; }

        public RoundLine(Vector2 p0, Vector2 p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public RoundLine(float x0, float y0, float x1, float y1)
            : this(new Vector2(x0, y0), new Vector2(x1, y1))
        {
        }

        /// <summary>
        /// Turns lines given in screen pixels (Y going down from the top) into new lines in the
        /// space of ViewProjMatrixForRoundLine, whose camera looks at the screen with Y going up.
        /// Example: with a screen 720 high, Y = 0 becomes 720.
        /// </summary>
        public static List<RoundLine> ToScreenCoordinates(int screenHeight, List<RoundLine> lines)
        {
            List<RoundLine> result = new List<RoundLine>(lines.Count);
            foreach (RoundLine line in lines)
            {
                result.Add(new RoundLine(line.P0.X, screenHeight - line.P0.Y,
                                         line.P1.X, screenHeight - line.P1.Y));
            }
            return result;
        }
    }
}
