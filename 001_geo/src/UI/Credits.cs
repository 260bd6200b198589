/*
 * An about screen that shows two localized messages and an image inside a centred overlay, and
 * scrolls the second message line by line. resolveStrings replaces the key strings with localized
 * text. The first Draw lays out the overlay lazily through UpdateOverlayCredits, which wraps both
 * messages to the overlay width. startLine is the scroll position: HandleInput and resetScrolling
 * change it. Update and the MENU_DOWN input use the same fit test to decide whether further
 * scrolling is possible.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    class Credits : GameScreen
    {
        /// <summary>
        /// Index of the first line of the second message that is drawn; 0 means it is scrolled to
        /// the top.
        /// </summary>
        int startLine;
        string messagePart1 = "MESSAGE_CREDITS_PART1";
        string messagePart2 = "MESSAGE_CREDITS_PART2";
        Vector2 messagePart1Pos = Vector2.Zero;
        /// <summary>
        /// Vertical distance in pixels from the first message's position to the second message. It
        /// stays -1 until UpdateOverlayCredits runs.
        /// </summary>
        int messagePart2OffsetY = -1;
        Rectangle overlayMyName = Rectangle.Empty;

        #region Initialization
        public Credits(ScreenManager m) : base(m)
        {
            ID = ScreenManager.GameScreenID.Credits;
            title = "ABOUT";
            this.allowRepeat = true;
            this.hasScrolling = true;
        }
        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            this.title = this.title + " " + locales.get("GAME_NAME");
            this.messagePart1 = locales.getMessageCredits(this.messagePart1);
            this.messagePart2 = locales.getMessageCredits(this.messagePart2);
        }
        #endregion
        #region Overlays
        public override void Draw(GameTime gameTime)
        {
            // Layout is deferred until the first draw, when the localized strings and the font are
            // available; an empty overlay rectangle means it has not been done yet.
            if (overlay.rect == Rectangle.Empty)
            {
                UpdateOverlayCredits();
            }
            base.Draw(gameTime);
            // Moves the scroll-up indicator from its default spot to the top of the second
            // message. After the move the equality no longer holds, so the shift is applied only
            // once.
            if (scrollingUpRect.Y == overlay.rect.Y+scrollingOffsetY) {
                scrollingUpRect.Y += this.messagePart2OffsetY - scrollingOffsetY;
            }
            string messageTrim = Utils.WrapStringHeight(this.messagePart1, this.ScreenManager.Font, overlay.rect.Height - (int)(2f * PadBig.Y), 0);
            string message2Trim = Utils.WrapStringHeight(this.messagePart2, this.ScreenManager.Font, overlay.rect.Height - (int)(2f * PadBig.Y) - this.messagePart2OffsetY, this.startLine);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageTrim, this.messagePart1Pos, colorText());
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, message2Trim, this.messagePart1Pos + new Vector2(0, this.messagePart2OffsetY), colorText());
            // The image rectangle is computed in UpdateOverlayCredits: two text lines below the
            // top padding, across the padded inner width.
            ScreenManager.SpriteBatch.Draw(ScreenManager.textures.myName, this.overlayMyName, colorAlpha(Color.White));
            ScreenManager.SpriteBatch.End();
        }
        public void UpdateOverlayCredits()
        {
            int screenWidth, screenHeight; 
            int rectCreditsWidth, rectCreditsHeight;
            int widthCurrentMessage;
            int rectCreditsTopLeft_x, rectCreditsTopLeft_y;
            screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            // Overlay takes 55% of the viewport width and 79% of its height; for example, 800x480
            // gives 440x379.
            rectCreditsWidth = (int)(screenWidth * 0.55f);
            rectCreditsHeight = (int)(screenHeight * 0.79);

            // Measured width includes padding on both sides. The text is rewrapped only when it
            // overflows, and the wrapped text replaces the field.
            widthCurrentMessage = (int)ScreenManager.Font.MeasureString(this.messagePart1).X + (int)(2f * PadBig.X);
            if (widthCurrentMessage > rectCreditsWidth) {
                this.messagePart1 = Utils.WrapStringWidth(this.messagePart1, this.ScreenManager.Font, rectCreditsWidth - (int)(2f * PadBig.X));
            }


            rectCreditsTopLeft_x = screenWidth / 2 - rectCreditsWidth / 2;
            rectCreditsTopLeft_y = screenHeight / 2 - rectCreditsHeight / 2;
            overlay.Initialize(new Rectangle(rectCreditsTopLeft_x, rectCreditsTopLeft_y, rectCreditsWidth, rectCreditsHeight), this);
            UpdateOverlayTitle();
            // Y is read back from the overlay after UpdateOverlayTitle, so text positions follow
            // the overlay's final rectangle instead of the centred value computed above.
            rectCreditsTopLeft_y = overlay.rect.Y;
            this.messagePart1Pos.X = rectCreditsTopLeft_x + PadBig.X;
            this.messagePart1Pos.Y = rectCreditsTopLeft_y + PadBig.Y;

            widthCurrentMessage = (int)ScreenManager.Font.MeasureString(this.messagePart2).X + (int)(2f * PadBig.X);
            if (widthCurrentMessage > rectCreditsWidth) {
                this.messagePart2 = Utils.WrapStringWidth(this.messagePart2, this.ScreenManager.Font, rectCreditsWidth - (int)(2f * PadBig.X));
            }
            overlayMyName.Width = (int)(rectCreditsWidth - 2f * PadBig.X);
            // Height keeps the image's aspect ratio; for example, a 400-pixel width with a 200x50
            // image gives a height of 100.
            overlayMyName.Height = (int)(overlayMyName.Width * ((float)ScreenManager.textures.myName.Height / (float)ScreenManager.textures.myName.Width));
            overlayMyName.X = rectCreditsTopLeft_x + (int)PadBig.X;
            overlayMyName.Y = rectCreditsTopLeft_y + (int)PadBig.Y  + 2 * ScreenManager.Font.LineSpacing;
            // The second message starts one padding below the full measured height of the
            // (possibly wrapped) first message.
            this.messagePart2OffsetY = (int)ScreenManager.Font.MeasureString(this.messagePart1).Y + (int)PadBig.Y;
        }
        #endregion
        #region Input
        public override void HandleInput(Input.Action action)
        {
            base.HandleInput(action);
            if (action == Input.Action.ACTIVATE) {
                ScreenManager.Back();
            }
            else if (action == Input.Action.MENU_UP) {
                // Clamps scrolling at the top so startLine never goes negative.
                if (startLine > 0) {
                    startLine--;
                }
            } else if (action == Input.Action.MENU_DOWN) {
                // Scrolls down only while the second message, starting from the current line,
                // still does not fit in the remaining height.
                if (Utils.WrapStringHeight_IsItNecessary(this.messagePart2, this.ScreenManager.Font, overlay.rect.Height - (int)(2f * PadBig.Y) - this.messagePart2OffsetY, this.startLine)) {
                    startLine++;
                }
            }
        }
        public override void resetScrolling()
        {
            base.resetScrolling();
            this.startLine = 0;
        }
        #endregion
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Same fit test as MENU_DOWN, so the scroll indicators agree with what input allows.
            this.canScrollDown = Utils.WrapStringHeight_IsItNecessary(this.messagePart2, this.ScreenManager.Font, overlay.rect.Height - (int)(2f * PadBig.Y) - this.messagePart2OffsetY, this.startLine);
            this.canScrollUp = this.startLine > 0;
        }
    }
}
