/*
 * Shows the about screen: two localized messages and an image near the top of a box centred on the
 * viewport and then shifted left by OffsetDontOverlapOKBack. Only the second message scrolls, line
 * by line. The box is built lazily on the first Draw, since it needs the viewport and the string
 * drawer, and until then Update skips its scroll checks. startLine is the shared scroll state:
 * HandleInput moves it, Update derives the scroll arrows from it, Draw wraps the second message
 * starting at it, and resetScrolling sets it back to zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace geo.UI
{
    // CREDITS
    class Credits : GameScreen
    {
        string messagePart1 = "MESSAGE_CREDITS_PART1";
        Vector2 messagePart1Pos = Vector2.Zero;
        string messagePart2 = "MESSAGE_CREDITS_PART2";
        /// <summary>
        /// Vertical distance from the first message to the second; InitializeOverlayCredits sets it
        /// to the first message's height plus padding.
        /// </summary>
        int messagePart2OffsetY = -1;
        int startLine;
        Rectangle overlayMyName = Rectangle.Empty;
        Utils.StringDrawer strDraw;

        public Credits(ScreenManager m)
            : base(m)
        {
            this.ID = ScreenManager.GameScreenID.Credits;
            this.title = "ABOUT";
            this.allowRepeat = true;
            this.hasScrolling = true;
        }

        public override void resolveStrings(geo.Localization locales)
        {
            base.resolveStrings(locales);
            title = title + " / " + locales.get("GAME_NAME");
            // messagePart1 and messagePart2 start as lookup keys and are replaced here by the
            // localized text.
            messagePart1 = locales.getMessageCredits(messagePart1);
            messagePart2 = locales.getMessageCredits(messagePart2);
        }

        public override void Draw(GameTime gameTime)
        {
            if (overlay.rect == Rectangle.Empty)
                InitializeOverlayCredits();
            base.Draw(gameTime);

            // While the scroll-up arrow sits at its base position it is moved down to the top of
            // the second message; the equality test shifts it only while it is still there.
            if (scrollingUpRect.Y == overlay.rect.Y + scrollingOffsetY)
            {
                scrollingUpRect.Y += messagePart2OffsetY - scrollingOffsetY;
            }

            string messageP1 = Utils.WrapStringHeight(messagePart1, strDraw, overlay.rect.Height - (int)(2f * PadBig.Y), 0);
            // The second message gets the height left between its top and the bottom padding, and
            // is wrapped from startLine, which is how scrolling hides its first lines.
            string messageP2 = Utils.WrapStringHeight(messagePart2, strDraw, (int)(overlay.rect.Y + overlay.rect.Height - PadBig.Y - (messagePart1Pos.Y + messagePart2OffsetY)), startLine);

            ScreenManager.spBegin();
            strDraw.Draw(messageP1, messagePart1Pos, colorText());
            strDraw.Draw(messageP2, messagePart1Pos + new Vector2(0, messagePart2OffsetY), colorText());
            ScreenManager.spDraw(ScreenManager.textures.myNameHorizontal, overlayMyName, colorAlpha(Color.White));
            ScreenManager.spEnd();
        }

        void InitializeOverlayCredits()
        {
            strDraw = ScreenManager.StringD;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;
            int height = ScreenManager.GraphicsDevice.Viewport.Height;
            // The box takes 55% of the viewport width and 72% of its height; on 1280x720 that is
            // 704x518, at x 288 and y 101 before the OK/Back shift.
            int maxWidthMessage = (int)(width * 0.55f);
            int maxHeightMessage = (int)(height * 0.72f);
            int widthCurrentMessage = (int)strDraw.MeasureString(messagePart1).X + (int)(2f * PadBig.X);
            if (widthCurrentMessage > maxWidthMessage)
                messagePart1 = Utils.WrapStringWidth(messagePart1, strDraw, maxWidthMessage - (int)(2f * PadBig.X));
            int x = width / 2 - maxWidthMessage / 2;
            x -= ScreenManager.OffsetDontOverlapOKBack(x + maxWidthMessage);
            int y = height / 2 - maxHeightMessage / 2;

            overlay.Initialize(new Rectangle(x, y, maxWidthMessage, maxHeightMessage), this);
            UpdateOverlayTitle();

            // From here positions use the overlay's rectangle rather than the local y.
            y = overlay.rect.Y;
            messagePart1Pos.X = x + PadBig.X;
            messagePart1Pos.Y = y + PadBig.Y;

            widthCurrentMessage = (int)strDraw.MeasureString(messagePart2).X + (int)(2f * PadBig.X);
            if (widthCurrentMessage > maxWidthMessage)
                messagePart2 = Utils.WrapStringWidth(messagePart2, strDraw, maxWidthMessage - (int)(2f * PadBig.X));

            overlayMyName.Width = (int)(maxWidthMessage - 2 * PadBig.X);
            overlayMyName.Height = Utils.Textures.HeightFromWidthAndRatio(ScreenManager.textures.myNameHorizontal,
                overlayMyName.Width);
            overlayMyName.X = x + (int)PadBig.X;
            // The image sits one and a half lines of the unlocalized font below the top padding.
            overlayMyName.Y = y + (int)(PadBig.Y
                + 1.5 * ScreenManager.StringNotLocalized.LineSpacing);

            messagePart2OffsetY = (int)strDraw.MeasureString(messagePart1).Y + (int)PadBig.Y;
        }

        public override void HandleInput(Input.Action action)
        {
            base.HandleInput(action);
            if (action == Input.Action.ACTIVATE)
            {
                ScreenManager.Back();
                ScreenManager.gameCallBacks.audioPlayMenuDisable();
            }
            else
            {
                if (action == Input.Action.MENU_UP)
                {
                    if (startLine > 0) startLine--;
                }
                else if (action == Input.Action.MENU_DOWN)
                {
                    // Scrolling down is allowed only while the second message, read from
                    // startLine, still needs wrapping to fit the remaining height.
                    if (Utils.WrapStringHeight_IsItNecessary(messagePart2, strDraw, overlay.rect.Height - (int)(2f * PadBig.Y) - messagePart2OffsetY, startLine))
                        startLine++;
                }
            }
        }

        public override void resetScrolling()
        {
            base.resetScrolling();
            startLine = 0;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (overlay.rect == Rectangle.Empty) return;
            canScrollDown = Utils.WrapStringHeight_IsItNecessary(messagePart2, strDraw, overlay.rect.Height - (int)(2f * PadBig.Y) - messagePart2OffsetY, startLine);
            canScrollUp = startLine > 0;
        }

        public override void Enable()
        {
            ScreenManager.gameCallBacks.UpdatePresence(GamerPresenceMode.WatchingCredits);
            base.Enable();
        }

        public override void Disable()
        {
            ScreenManager.gameCallBacks.UpdatePresence(GamerPresenceMode.AtMenu);
            base.Disable();
        }
    }
}
