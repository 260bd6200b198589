/*
 * Holds a screen rectangle plus a rounded-line border around it, and rebuilds the border whenever
 * the rectangle changes. Initialize stores the owning screen and the rectangle, then rebuilds the
 * four outline lines from the viewport height and the manager's line radius. Each Increment method
 * shifts one rectangle field and calls Initialize again, so Initialize must have run once to set
 * screen. Show is only a flag that drawing code reads.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace geo.UI
{
    public abstract partial class GameScreen
    {
        public class Overlay
        {
            private GameScreen screen;
            /// <summary>
            /// Rectangle is a struct, so the Increment methods change this field in place while
            /// rect hands out copies.
            /// </summary>
            Rectangle Rect;
            public Rectangle rect { get { return Rect; } }
            public bool Show;
            public List<RoundLine> outline;

            public void IncrementY(int Y)
            {
                Rect.Y += Y;
                Initialize(Rect, screen);
            }
            public void IncrementHeight(int H)
            {
                Rect.Height += H;
                Initialize(Rect, screen);
            }
            public void IncrementX(int X)
            {
                Rect.X += X;
                Initialize(Rect, screen);
            }
            public Overlay()
            {
                Rect = Rectangle.Empty;
                outline = new List<RoundLine>();
                Show = true;
            }
            public void Initialize(Rectangle r, GameScreen screen)
            {
                this.screen = screen;
                Rect = r;
                InitializeLines(screen.ScreenManager.GraphicsDevice.Viewport.Height, screen.ScreenManager.roundLineRadius);
            }
            private void InitializeLines( int screenHeight, int roundLineRadius )
            {
                List<RoundLine> lines = new List<RoundLine>();

                // offset pushes the border outward by about half the line radius so the stroke
                // sits outside the box; e.g. radius 6 gives offset 4, which puts the left edge at
                // X - 5.
                int offset = roundLineRadius / 2 + 1;
                lines.Add(new RoundLine(rect.X - offset - 1, rect.Y - offset - 1,
                                      rect.X - offset - 1, rect.Y + rect.Height + offset));
                lines.Add(new RoundLine(rect.X - offset - 1, rect.Y - offset - 1,
                                        rect.X + rect.Width + offset, rect.Y - offset - 1));
                lines.Add(new RoundLine(rect.X - offset - 1, rect.Y + rect.Height + offset,
                                        rect.X + rect.Width + offset, rect.Y + rect.Height + offset));
                lines.Add(new RoundLine(rect.X + rect.Width + offset, rect.Y - offset - 1,
                                        rect.X + rect.Width + offset, rect.Y + rect.Height + offset));

                // Lines are built in top-down pixel coordinates and converted in one pass with the
                // screen height; the previous outline list is replaced, not appended to.
                outline = RoundLine.ToScreenCoordinates(screenHeight, lines);
            }
        }
    }
}
