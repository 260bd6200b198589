/*
 * Shows a controls diagram with three localized labels for rotate, zoom and activate, and closes
 * on MENU_BACK or ACTIVATE. resolveStrings must replace the key strings with their localized text
 * before Draw measures them. On the first Draw the overlay is sized to fit the screen, then the
 * image rectangle and label positions are derived once and reused.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using geo.UI;


namespace geo.UI
{
    public class OptionsControlsScreen: GameScreen
    {
        /// <summary>
        /// Each label starts as a localization key and is overwritten by resolveStrings with the
        /// text.
        /// </summary>
        string Rotate="CONTROLS_ROTATE";
        string Activate = "CONTROLS_ACTIVATE";
        string Zoom = "CONTROLS_ZOOM";

        Vector2 RotatePosition, ZoomPosition, ActivatePosition;
        public OptionsControlsScreen(ScreenManager m) : base(m) {
            title = "SCREEN_TITLE_CONTROLS";
            ID = ScreenManager.GameScreenID.Controls;
            IsPopup = false;
        }
        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            Rotate = locales.get(Rotate);
            Activate = locales.get(Activate);
            Zoom = locales.get(Zoom);
        }
        public override void HandleInput( Input.Action action)
        {

            if (action == Input.Action.MENU_BACK || action == Input.Action.ACTIVATE)
            {
                ScreenManager.Back();
                // The back action also plays the menu's disable sound.
                ScreenManager.gameCallBacks.audioPlayMenuDisable();
            }
        }

        private Rectangle bgRect = Rectangle.Empty;
        public override void Draw(GameTime gameTime)
        {
            if (overlay.rect == Rectangle.Empty) InitializeOverlayControls();
            base.Draw(gameTime);

           
            // A width of 0 means the layout has not been computed; once set, it is not recomputed.
            if (bgRect.Width == 0)
            {
                float factor = (ScreenManager.gameCallBacks.IsLangJapanese ? 0.05f : 0.05f);
                bgRect = overlay.rect;
                // The image uses 90% of the overlay height, moved down by 5% of that reduced
                // height, with its width from the texture ratio, and is centered. Example: a
                // 600-high overlay gives 540, Y plus 27, and a 2:1 texture gives 1080 wide.
                bgRect.Height = (int)(bgRect.Height * 0.9f);
                bgRect.Y += (int)(bgRect.Height * 0.05f);
                bgRect.Width = (int)(bgRect.Height * (((float)ScreenManager.textures.controls.Width) / ScreenManager.textures.controls.Height));
                bgRect.X = overlay.rect.X + overlay.rect.Width / 2 - bgRect.Width / 2;


                int labelsY = bgRect.Y + (int)(bgRect.Height * factor);
                // Each label is centered on a fixed fraction of the image width (16.2%, 51%,
                // 83.4%) by subtracting half its measured width.
                RotatePosition = new Vector2(bgRect.X + (int)(bgRect.Width * 0.162f - ScreenManager.StringD.MeasureString(Rotate).X / 2), labelsY);
                ZoomPosition = new Vector2(bgRect.X + (int)(bgRect.Width * 0.51f - ScreenManager.StringD.MeasureString(Zoom).X / 2), labelsY);
                ActivatePosition = new Vector2(bgRect.X + (int)(bgRect.Width * 0.834f - ScreenManager.StringD.MeasureString(Activate).X / 2), labelsY);
            }
            ScreenManager.spBegin();
            ScreenManager.spDraw(ScreenManager.textures.controls, bgRect, colorAlpha(Color.White));
            ScreenManager.StringD.Draw(Rotate, RotatePosition, colorText());
            ScreenManager.StringD.Draw(Zoom, ZoomPosition, colorText());
            ScreenManager.StringD.Draw(Activate, ActivatePosition, colorText());
            ScreenManager.spEnd();
        }
        private void InitializeOverlayControls()
        {
            int screenWidth, screenHeight;
            int imageWidth, imageHeight;
            int positionX, positionY;
            Viewport vp = ScreenManager.GraphicsDevice.Viewport; 

            screenWidth = vp.Width; screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            imageWidth = 0; imageHeight = 0;

            // Height left after four vertical pads and the title, with the width taken from the
            // texture ratio.
            imageHeight = screenHeight - 4 * (int)(PadBig.Y) - TitleHeight;
            imageWidth = Utils.Textures.WidthFromHeightAndRatio(ScreenManager.textures.controls, imageHeight);
            //Adjust for width
            int maxWidth = screenWidth - 5 * (int)PadBig.X - (int)ScreenManager.OKBackSize.X;
            // If too wide for the room left beside the OK/Back area, the width is clamped and the
            // height recomputed with the same ratio.
            if (imageWidth > maxWidth)
            {
                imageWidth = maxWidth;
                imageHeight = Utils.Textures.HeightFromWidthAndRatio(ScreenManager.textures.controls,imageWidth);

            }
        
            positionX = screenWidth / 2 - imageWidth / 2;
            positionY = screenHeight / 2 - imageHeight / 2;
            // When the image bottom, plus half the title and a pad, reaches the OK/Back row, the
            // image is moved left so it does not overlap.
            if (ScreenManager.OverlapOkBack_dimY((int)(positionY + imageHeight + TitleHeight / 2 + PadBig.Y)))
            { 
                positionX -= ScreenManager.OffsetDontOverlapOKBack(positionX+imageWidth);
            }
            overlay.Initialize(new Rectangle(positionX, positionY, imageWidth, imageHeight), this);
        }
    }
}
