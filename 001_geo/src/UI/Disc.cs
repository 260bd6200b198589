/*
 * A round line whose two ends are the same point, so it is drawn as a disc at Pos.
 */
using Microsoft.Xna.Framework;

namespace geo.UI {
  public class Disc : RoundLine {
    public Disc(Vector2 p) : base(p, p) {
      ;
    }
    
    public Disc(float x, float y) : base(x, y, x, y) {
      ;
    }
    
    public Vector2 Pos { get { return P0; } set { P0 = value; P1 = value; } }
  }
}
