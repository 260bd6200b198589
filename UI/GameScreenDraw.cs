/*
 * Renders a screen each frame and builds the layout it needs on first use. Draw opens one sprite
 * batch, draws the title (skipped for popups and the question screen), the main overlay and the
 * OK/Back panel, then closes the batch. Any overlay still equal to Rectangle.Empty is initialized
 * just before it is first drawn. InitializeOverlayOKBack sizes the panel from the button icons and
 * the two labels. It places the panel at the lower right of the viewport for normal screens, or
 * inside the bottom of the main overlay for popups, and lays out the buttons and labels left to
 * right within it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using static geo.Utils;

namespace geo.UI
{
    public partial class GameScreen
    {
        public virtual void Draw(GameTime gameTime)
        {
            if (overlay.rect == Rectangle.Empty) InitializeOverlay();

            ScreenManager.spBegin();
            if (!isPopup && ID != ScreenManager.GameScreenID.Question)
            {
                DrawTitle(gameTime);
            }
            // Scrolling arrows are placed once, after the main overlay exists, because their
            // positions come from its rectangle.
            if (hasScrolling && scrollingUpRect.Width == 0)
            {
                InitializeScrolling();
            }
            DrawOverlay(gameTime, overlay, colorOverlay(), false);
            DrawOKBack(gameTime);
            ScreenManager.spEnd();
        }
        protected void DrawTitle(GameTime gameTime)
        {
            if (overlayTitle.rect == Rectangle.Empty) UpdateOverlayTitle();

            DrawOverlay(gameTime, overlayTitle, colorOverlay(), false);

            Utils.StringDrawer sDrawer = title == GeoGame.GameName ? ScreenManager.StringNotLocalized : ScreenManager.StringD;
            
            sDrawer.Draw(title, titlePos, colorText(), 0,
                sDrawer.FontDecalageForHalfHeight(title),
                1.0f, SpriteEffects.None, 0.0f);
            
            if (ID == ScreenManager.GameScreenID.MainMenu)
            {
                this.ScreenManager.spDraw(ScreenManager.textures.gameIconSmall, titleIconRect, colorAlpha(Color.White));
            }
        }
        protected void DrawOverlay(GameTime gameTime, Overlay o, Color c, bool isOverlayOKBack)
        {
            DrawOverlay(gameTime, o, c, isOverlayOKBack, ScreenManager.lineColorDefault);
        }
        protected void DrawOverlay(GameTime gameTime, Overlay o, Color c, bool isOverlayOKBack, Color customBordersColor)
        {
            if (o.Show)
            {
                // Borders fade with TransitionAlpha, while the background uses the colour passed
                // in. For the OK/Back panel, the border is hidden during a fade-out and fully
                // opaque while fading in if the manager reports the panel not already drawn.
                byte alphaForEverything = TransitionAlpha;
                if (isOverlayOKBack)
                {
                    if (ScreenState == ScreenManager.ScreenState.TransitionOff) alphaForEverything = 0;
                    else if (!ScreenManager.wasOKBackAlreadyDrawnAsNotPopup() && ScreenState == ScreenManager.ScreenState.TransitionOn) alphaForEverything = 255;
                }
                Color colorBg = c;
                ScreenManager.spDraw(ScreenManager.textures.blank, o.rect, colorBg);
                ScreenManager.DrawRoundLines(o.outline, gameTime, alphaForEverything, customBordersColor);

                // Scrolling info is drawn with every shown overlay of a scrolling screen,
                // including the title box and the OK/Back panel.
                if (HasScrolling)
                {
                    ScreenManager.DrawScrollingInfo(this, gameTime);
                }
            }
        }

        protected void DrawOKBack(GameTime gameTime)
        {
            // The layout is built before the screen check below, so the panel rectangle that the
            // position properties read exists even on screens that do not draw it.
            if (overlayOKBack.overlay.rect == Rectangle.Empty)
            {
                InitializeOverlayOKBack();
            }

            if (!ScreenManager.isOKBackScreen(ID)) return;

            DrawOverlay(gameTime, overlayOKBack.overlay, colorOKBackOverlay(),true);
            ScreenManager.spDraw(ScreenManager.textures.buttonA, overlayOKBack.OK.rect, colorOKBackButtons());
            ScreenManager.spDraw(ScreenManager.textures.buttonB, overlayOKBack.Back.rect, colorOKBackButtons());
            ScreenManager.StringD.Draw(overlayOKBack.strOK, overlayOKBack.strOKPos, colorOKBackText(), 0,
                ScreenManager.StringD.FontDecalageForHalfHeight(overlayOKBack.strOK),
                1.0f, SpriteEffects.None, 0.0f);
            ScreenManager.StringD.Draw(overlayOKBack.strBack, overlayOKBack.strBackPos, colorOKBackText(), 0,
                ScreenManager.StringD.FontDecalageForHalfHeight(overlayOKBack.strBack),
                1.0f, SpriteEffects.None, 0.0f);
        }
        /// <summary>
        /// Content size of the OK/Back panel: as tall as the tallest of the button and the two
        /// labels, and as wide as button, gap, OK label, gap, button, gap and Back label in a row.
        /// </summary>
        protected Vector2 OkBackScreenEstate()
        {
            int dimY = (int)Math.Max(ButtonHeight, Math.Max(ScreenManager.StringD.MeasureString(overlayOKBack.strOK).Y, ScreenManager.StringD.MeasureString(overlayOKBack.strBack).Y));
            int dimX = ButtonWidth + (int)PadSmall.X + (int)ScreenManager.StringD.MeasureString(overlayOKBack.strOK).X + (int)PadSmall.X +
                      ButtonWidth + (int)PadSmall.X + (int)ScreenManager.StringD.MeasureString(overlayOKBack.strBack).X;
            return new Vector2(dimX, dimY);
        }
        /// <summary>
        /// Buttons are 5% of the viewport height, e.g. 36 px at 720, and their width follows the
        /// texture's aspect ratio.
        /// </summary>
        int ButtonHeight { get { return (int)((float)ScreenManager.GraphicsDevice.Viewport.Height * 0.05f); } }
        int ButtonWidth { get { return Textures.WidthFromHeightAndRatio(ScreenManager.textures.buttonA, ButtonHeight); } }
        public void InitializeOverlayOKBack()
        {
            Rectangle r = new Rectangle();
            Vector2 dim = OkBackScreenEstate();
            r.Width = (int)dim.X;
            r.Height = (int)dim.Y;
            // Non-popup panels get small padding on every side and sit with their right edge at
            // 93% of the viewport width and their bottom at 90% of its height. Popup panels keep
            // the bare content size, are centred within the main overlay, end PadBig.Y above its
            // bottom, and draw no background.
            if (!isPopup)
            {
                r.Width += 2 * (int)PadSmall.X;
                r.Height += 2 * (int)PadSmall.Y;

                Viewport v = this.ScreenManager.GraphicsDevice.Viewport;
                r.X = (int)(v.Width * 0.93f) - r.Width;
                r.Y = (int)(this.ScreenManager.GraphicsDevice.Viewport.Height * 0.9f) - r.Height;
                overlayOKBack.overlay.Show = true;
            }
            else
            {
                r.X = overlay.rect.X + overlay.rect.Width / 2 - r.Width / 2;
                r.Y = overlay.rect.Y + overlay.rect.Height - (int)PadBig.Y - r.Height;
                overlayOKBack.overlay.Show = false;
            }
            overlayOKBack.overlay.Initialize(r,this);

            Rectangle rO = r;
            rO.Width = ButtonWidth;
            rO.Height = ButtonHeight;
            // Buttons are indented by the left padding only when the panel background is shown.
            if (overlayOKBack.overlay.Show) rO.X += (int)PadSmall.X;
            rO.Y += (int)PadSmall.Y;
            overlayOKBack.OK.Initialize(rO,this);

            Rectangle rB = r;
            rB.Width = ButtonWidth;
            rB.Height = ButtonHeight;
            // The Back button starts after the OK button, a gap, the OK label and another gap, in
            // the same order as OkBackScreenEstate.
            rB.X += rO.Width + (int)PadSmall.X + (int)ScreenManager.StringD.MeasureString(overlayOKBack.strOK).X + (int)PadSmall.X;
            if (overlayOKBack.overlay.Show) rB.X += (int)PadSmall.X;
            rB.Y += (int)PadSmall.Y;
            overlayOKBack.Back.Initialize(rB,this);

            // Each label is anchored just right of its button, at the button's vertical middle.
            overlayOKBack.strOKPos = new Vector2(rO.X + rO.Width + (int)PadSmall.X, rO.Y + rO.Height / 2);
            overlayOKBack.strBackPos = new Vector2(rB.X + rB.Width + (int)PadSmall.X, rB.Y + rB.Height / 2);
        }
    }
}
