/*
 * Full-screen page that draws a controls image with four localized labels laid over it, and leaves
 * on either back or activate. On the first Draw the overlay is sized from the viewport if it is
 * still empty. The image rectangle and label positions are then computed once and cached, with an
 * empty bgRect as the trigger. Every later frame only redraws the cached layout.
 */
namespace geo.UI
{
    using geo.UI;
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    internal class OptionsControlsScreen : GameScreen
    {
        /// <summary>
        /// Each string holds a localization key until resolveStrings replaces it with display text.
        /// </summary>
        string Rotate = "CONTROLS_ROTATE";
        string NavigateMenu = "CONTROLS_NAVIGATE_MENU";
        string Quit = "CONTROLS_QUIT";
        string Activate = "CONTROLS_ACTIVATE";
        string Skip = "CONTROLS_SKIP";
        string Back = "BACK";
        string Zoom = "CONTROLS_ZOOM";

        Vector2 RotatePosition; Vector2 ZoomPosition; Vector2 ActivatePosition; Vector2 BackPosition;
        /// <summary>
        /// A zero width marks the layout as not yet computed in Draw.
        /// </summary>
        Rectangle bgRect = Rectangle.Empty;

        public OptionsControlsScreen(ScreenManager m) : base(m)
        {
            title = "SCREEN_TITLE_CONTROLS";
            this.ID = ScreenManager.GameScreenID.Controls;
            this.IsPopup = false;
        }
        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            Rotate = locales.get(Rotate);
            NavigateMenu = locales.get(NavigateMenu);
            Quit = locales.get(Quit);
            Activate = locales.get(Activate);
            Skip = locales.get(Skip);
            Back = locales.get(Back);
            Zoom = locales.get(Zoom);
        }
        public override void HandleInput(geo.Input.Action action)
        {
            if (action == geo.Input.Action.MENU_BACK ||
                action == Input.Action.ACTIVATE)
            {
                // Both back and activate leave the screen, so any confirm press dismisses it.
                ScreenManager.Back();
            }
        }
        public override void Draw(GameTime gameTime)
        {
            if (overlay.rect == Rectangle.Empty)
            {
                UpdateOverlayControls();
            }
            base.Draw(gameTime);
            if(bgRect.Width == 0) {
                bgRect = this.overlay.rect;
                // The image is shrunk to 90% of the overlay height, moved down 5% of that reduced
                // height, widened to keep the texture's aspect ratio and centered in the viewport.
                // With an 800-high overlay: height 720, Y offset 36.
                bgRect.Height = (int)(bgRect.Height * 0.90f); bgRect.Y += (int)(bgRect.Height * 0.05f); bgRect.Width = (int)(((float)bgRect.Height * ((float)ScreenManager.textures.controls.Width / (float)ScreenManager.textures.controls.Height))); bgRect.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - bgRect.Width / 2;
                // Labels sit at fixed fractions of the image width (0.18, 0.485, 0.75, 0.925),
                // centered on half their measured width. Their full text height is subtracted so
                // each label's bottom rests at 11.5% of the image height.
                RotatePosition = new Vector2(bgRect.X + ((int)(bgRect.Width * 0.18f - this.ScreenManager.Font.MeasureString(Rotate).X / 2)), bgRect.Y + ((int)(bgRect.Height * 0.115f - this.ScreenManager.Font.MeasureString(Rotate).Y / 1)));
                ZoomPosition = new Vector2(bgRect.X + ((int)(bgRect.Width * 0.485f - this.ScreenManager.Font.MeasureString(Zoom).X / 2)), bgRect.Y + ((int)(bgRect.Height * 0.115f - this.ScreenManager.Font.MeasureString(Zoom).Y / 1)));
                ActivatePosition = new Vector2(bgRect.X + ((int)(bgRect.Width * 0.750f - this.ScreenManager.Font.MeasureString(Activate).X / 2)), bgRect.Y + ((int)(bgRect.Height * 0.115f - this.ScreenManager.Font.MeasureString(Activate).Y / 1)));
                BackPosition = new Vector2(bgRect.X + ((int)(bgRect.Width * 0.925f - this.ScreenManager.Font.MeasureString(Back).X / 2)), bgRect.Y + ((int)(bgRect.Height * 0.115f - this.ScreenManager.Font.MeasureString(Back).Y / 1)));
            }
            SpriteBatch batch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            batch.Begin();
            batch.Draw(this.ScreenManager.textures.controls, bgRect, colorAlpha(Color.White));
            batch.DrawString(font, Rotate, RotatePosition, colorText());
            batch.DrawString(font, Zoom, ZoomPosition, colorText());
            batch.DrawString(font, Activate, ActivatePosition, colorText());
            batch.DrawString(font, Back, BackPosition, colorText());
            batch.End();
        }
        public void UpdateOverlayControls()
        {
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            int screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            int width = (int)(screenWidth * 0.55f);
            // Overlay is 55% by 75% of the viewport, centered. On 1280x720 this gives 704x540 at
            // (288, 90).
            int height = (int)(screenHeight * 0.75);
            int x = screenWidth / 2 - width / 2;
            int y = screenHeight /2 - height / 2;
            this.overlay.Initialize(new Rectangle(x,y,width,height), this);
        }
    }
}
