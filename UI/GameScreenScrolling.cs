/*
 * Places the up and down scrolling arrows inside the right edge of the main overlay; Draw calls
 * InitializeScrolling once the overlay exists. Both arrows are squares 70% of PadBig.X wide,
 * centred horizontally in the last PadBig.X of the overlay width, and inset from its top and
 * bottom by 4% of the viewport height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    public partial class GameScreen
    {
        protected bool hasScrolling = false;
        public bool allowRepeat = false;
        public bool canScrollUp = false;
        public bool canScrollDown = false;
        public static float ratioArrowSizeToFontPad = 0.7f;
        protected int scrollingOffsetY = 0;
        public Rectangle scrollingUpRect = Rectangle.Empty, scrollingDownRect = Rectangle.Empty;

        public bool HasScrolling { get { return hasScrolling; } }

        private void InitializeScrolling()
        {
            scrollingOffsetY = (int)((float)ScreenManager.GraphicsDevice.Viewport.Height * 0.04f);

            // With PadBig.X at 50 the arrows are 35 px and sit 7 px from the overlay's right edge.
            int arrowSize = (int)( PadBig.X * ratioArrowSizeToFontPad );
            scrollingUpRect.Width = arrowSize;
            scrollingUpRect.Height = scrollingUpRect.Width;
            scrollingUpRect.X = overlay.rect.X + overlay.rect.Width - arrowSize - (int)(PadBig.X * (1.0f - ratioArrowSizeToFontPad) * 0.5f);
            scrollingUpRect.Y = overlay.rect.Y + scrollingOffsetY;
            scrollingDownRect = scrollingUpRect;
            scrollingDownRect.Y = overlay.rect.Y + overlay.rect.Height - arrowSize - scrollingOffsetY;
        }
    }
}
