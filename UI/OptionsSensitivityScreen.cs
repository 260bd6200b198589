/*
 * Lets the user pick a sensitivity from 1 to 9 on a horizontal slider: left and right actions step
 * the setting, and Draw places a red marker over the tick for the current value. The layout is
 * built lazily on the first Draw. The overlay comes first, from the viewport and the localized
 * message, then the message, slider, marker and ticks are placed from the overlay. The marker's X
 * is recomputed only when the stored speed ratio changes. Disabling the screen starts a background
 * save when the settings report that they need one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    class OptionsSensitivityScreen : GameScreen
    {
        /// <summary>
        /// One numbered tick: a 5-pixel-wide bar centered on decalageX and as tall as the slider,
        /// with its label centered on the same X at decalageY.
        /// </summary>
        public class TraitVertical
        {
            public int number;
            public string str;
            public Rectangle rect;
            public Vector2 strPos;

            public TraitVertical(int i, int decalageX, int decalageY, SpriteFont font, int viewPortWidth
                , int sliderHeight, int sliderY)
            {
                number = i;
                str = i.ToString();
                strPos = new Vector2((float)decalageX - font.MeasureString(str).X / 2f, (float)decalageY);
                rect = Rectangle.Empty;
                rect.Width = 5;
                rect.Height = sliderHeight;
                rect.X = decalageX - rect.Width / 2;
                rect.Y = sliderY;
            }
        }

        private string message = "OPTIONS_SENSITIVITY_MESSAGE";
        private string currentString;

        private Vector2 messagePos = Vector2.Zero;
        private Vector2 currentStringPos = Vector2.Zero;

        private Rectangle sliderRect = Rectangle.Empty;
        private Rectangle buttonRect = Rectangle.Empty;

        private List<TraitVertical> traitsVerticaux;

        /// <summary>
        /// -1 means no value has been read yet; previousS stays -1 during the first UpdatePos, so
        /// the marker is placed then unless speedRatio itself returns -1.
        /// </summary>
        private float currentS = -1;
        private float previousS = -1;

        public OptionsSensitivityScreen(ScreenManager m) : base(m)
        {
            title = "SENSITIVITY";
            ID = ScreenManager.GameScreenID.Sensitivity;
        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            message = locales.get(message);
        }

        public override void HandleInput(Input.Action action)
        {
            switch (action)
            {
                case Input.Action.MENU_LEFT:
                    // The sound plays only when settingChanged reports that the step changed the
                    // value.
                    if (ScreenManager.settingChanged(GeoGame.UserData.Settings.ID.Sensitivity, -1))
                        ScreenManager.gameCallBacks.audioPlayMenuEnable();
                    break;
                case Input.Action.MENU_RIGHT:
                    if (ScreenManager.settingChanged(GeoGame.UserData.Settings.ID.Sensitivity, 1))
                        ScreenManager.gameCallBacks.audioPlayMenuEnable();
                    break;
                // Confirm and back both leave the screen the same way.
                case Input.Action.ACTIVATE:
                case Input.Action.MENU_BACK:
                    ScreenManager.Back();
                    ScreenManager.gameCallBacks.audioPlayMenuDisable();
                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The overlay is set up first because InitializePos reads overlay.rect; an empty rect
            // and a zero message position mark work not yet done.
            if (overlay.rect == Rectangle.Empty) InitializeOverlaySensitivity();
            base.Draw(gameTime);
            if (messagePos == Vector2.Zero) InitializePos();
            UpdatePos();

            ScreenManager.spBegin();

            ScreenManager.StringD.Draw(message, messagePos, colorText());
            ScreenManager.spDraw(ScreenManager.textures.sensitivitySlider, sliderRect, colorAlpha(Color.White));

            foreach (TraitVertical trait in traitsVerticaux)
            {
                ScreenManager.StringNotLocalized.Draw(trait.str, trait.strPos, colorText());
                ScreenManager.spDraw(ScreenManager.textures.blank, trait.rect, colorAlpha(Color.Black));
            }
            ScreenManager.spDraw(ScreenManager.textures.sensitivityButton, buttonRect, colorAlpha(Color.Red));

            ScreenManager.spEnd();
        }

        private void InitializePos()
        {
            Vector2 size = ScreenManager.StringD.MeasureString(message);
            messagePos.X = overlay.rect.X + overlay.rect.Width / 2 - size.X / 2f;
            messagePos.Y = overlay.rect.Y + overlay.rect.Height * 0.25f - size.Y / 1f;

            sliderRect = overlay.rect;
            sliderRect.Width = (int)((float)sliderRect.Width * 0.66f);
            // Height follows the slider texture's aspect ratio at 66% of the overlay width.
            sliderRect.Height = (int)((float)sliderRect.Width * ((float)ScreenManager.textures.sensitivitySlider.Height / (float)ScreenManager.textures.sensitivitySlider.Width));
            sliderRect.X += (overlay.rect.Width / 2) - (sliderRect.Width / 2);
            sliderRect.Y += (int)((float)overlay.rect.Height * 0.4f);

            buttonRect = sliderRect;
            // The marker is three slider heights tall and raised by one slider height, so its
            // center lines up with the slider's center.
            buttonRect.Height = buttonRect.Height * 3;
            buttonRect.Y = buttonRect.Y - (int)((float)buttonRect.Height * 1f / 3f);
            buttonRect.Width = (int)((float)buttonRect.Height * ((float)ScreenManager.textures.sensitivityButton.Width / (float)ScreenManager.textures.sensitivityButton.Height));

            currentStringPos.Y = buttonRect.Y + buttonRect.Height + (int)((float)ScreenManager.GraphicsDevice.Viewport.Height * 0.02f);

            traitsVerticaux = new List<TraitVertical>();

            // Ticks for values 1 to 9 use the same mapping as the marker, so the marker sits on
            // the tick of the current value.
            for (int i = 1; i <= 9; ++i)
            {
                traitsVerticaux.Add(new TraitVertical(i, decalageInSlider(i), buttonRect.Y + buttonRect.Height + (int)((float)ScreenManager.GraphicsDevice.Viewport.Height * 0.02f), ScreenManager.StringNotLocalized.SpriteFont, ScreenManager.GraphicsDevice.Viewport.Width
                , sliderRect.Height, sliderRect.Y));
            }
        }
        private void UpdatePos()
        {
            // Keeps the last value so the marker moves only when the setting changes between
            // frames.
            if (currentS != -1) previousS = currentS;
            currentS = ScreenManager.userData.settings.speedRatio();

            if (currentS != previousS)
            {
                currentString = ScreenManager.userData.settings.speedRatioInt.ToString();
                // Centers the marker on the X that decalageInSlider gives for the integer setting.
                buttonRect.X = decalageInSlider(ScreenManager.userData.settings.speedRatioInt) - (int)(buttonRect.Width / 2f);
                currentStringPos.X = buttonRect.X + buttonRect.Width / 2 - ScreenManager.StringD.MeasureString(currentString).X / 2f;
            }
        }

        /// <summary>
        /// convert speedint to relative position
        /// </summary>
        /// <param name="speedInt">from 1 to 9</param>
        /// <returns>the decalateX relative to the sliderRect.X position</returns>
        private int decalageInSlider(int speedInt)
        {
            // Values step by a tenth of the slider width. With a sliderRect.X of 100 and a width
            // of 400, value 1 maps to 140, 5 to 300 and 9 to 460, leaving a tenth of the width
            // empty at each end.
            return sliderRect.X + (int)((float)(speedInt) * (float)sliderRect.Width * 0.1f);
        }

        private void InitializeOverlaySensitivity()
        {
            int viewPortWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            int viewPortHeight = ScreenManager.GraphicsDevice.Viewport.Height;

            int overlayWidth = (int)((float)viewPortWidth * 0.5f);
            // The overlay is at least wide enough for the message plus PadBig.X on both sides.
            overlayWidth = (int)Math.Max((float)overlayWidth, ScreenManager.StringD.MeasureString(message).X + 2f * PadBig.X);
            int overlayHeight = (int)((float)viewPortHeight * 0.33f);
            int Xpositionoverlay = viewPortWidth / 2 - overlayWidth / 2;
            int Ypositionoverlay = viewPortHeight / 2 - overlayHeight / 2;
            // If OverlapOkBack_dimY reports an overlap for the overlay's bottom plus half the
            // title height and PadBig.Y, the overlay moves left by what OffsetDontOverlapOKBack
            // returns for its right edge.
            if (ScreenManager.OverlapOkBack_dimY((int)(Ypositionoverlay + overlayHeight + TitleHeight / 2 + PadBig.Y)))
            {
                Xpositionoverlay -= ScreenManager.OffsetDontOverlapOKBack(Xpositionoverlay + overlayWidth);
            }
            overlay.Initialize(new Rectangle(Xpositionoverlay, Ypositionoverlay, overlayWidth, overlayHeight), this);
        }

        public override void Disable()
        {
            // Leaving the screen starts a background save only when SettingsRequireSaving is set.
            if (ScreenManager.gameCallBacks.SettingsRequireSaving)
            {
                ScreenManager.gameCallBacks.backgroundLaunchSaveSettings();
            }
            base.Disable();
        }
    }//class
}//namespace
