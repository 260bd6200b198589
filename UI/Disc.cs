using Microsoft.Xna.Framework;


namespace geo.UI
{
    /**
    A point with circle around it that can be displayed in graphic screens.
    A Disc is a RoundLine with same start and end points.
    */
    public class Disc : RoundLine
    {
        /////////////////////////////////////////////////////////////////////////////
        public Disc(Vector2 p) : base(p,p   ) {}

        /////////////////////////////////////////////////////////////////////////////
        public Disc(float x,float y) : base(x,y,x,y) {}
        /// <summary>
        /// Setting Pos moves both end points, so start and end stay equal.
        /// </summary>
        public Vector2 Pos { get{ return P0;} set{P0=value; P1=value;} }
    }
}
