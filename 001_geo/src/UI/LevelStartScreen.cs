/*
 * Builds and draws a centered panel that sums up a level before play: setting names in one column,
 * their values in a second column beside them, then the points-needed label with the number below
 * it in the big font. resolveStrings must run before Set, because Set concatenates the localized
 * labels. Set must run before Draw, because it builds the texts, the panel rectangle and every
 * draw position from the current fonts and viewport. Draw only renders what Set stored.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace geo.UI
{
    public class LevelStartScreen : MessageBoxScreen
    {
        /// <summary>
        /// These start as localization keys, and resolveStrings replaces each one with its
        /// translation. It must run only once, because a second call would look up the translated
        /// text as a key.
        /// </summary>
        string level = "LEVEL";
        string locations = "LOCATIONS";
        string timeOfPhoto = "TIME_OF_PHOTO";
        string borders = "BORDERS";
        string pointsNeeded = "POINTS_FOR_NEXT_LEVEL";
        string allowed = "ALLOWED";
        string forbidden = "FORBIDDEN";

        string messageColumnNames;
        string messageColumnValues;
        string messagePointsNeeded;
        string messagePointsNeededValue;    // number, in BIG

        Vector2 posNames;
        Vector2 posValues;
        Vector2 posPointsNeeded;
        Vector2 posPointsNeededValue;
        Vector2 pad;

        /// <summary>
        /// Appended after each name so a gap separates the two columns; Set also adds its width to
        /// the panel width.
        /// </summary>
        static string deuxPoints = "    ";
        
        
        // at left the names of the variables, at right the levelconfig values
        public LevelStartScreen(ScreenManager m) : base(m, geo.UI.ScreenManager.GameScreenID.LevelStart, "")
        {
            IsPopup = false;
            pad = PadBig;
        }

        public override void resolveStrings(Localization locales)
        {
            level = locales.get(level);
            locations = locales.get(locations);
            timeOfPhoto = locales.get(timeOfPhoto);
            borders = locales.get(borders);
            pointsNeeded = locales.get(pointsNeeded);
            allowed = locales.get(allowed);
            forbidden = locales.get(forbidden);
        }

        public void Set(int levelNumber, string locationsValue, string timeOfPhotoValue, bool bordersValue, int pointsNeededValue)
        {
            title = level + " " + levelNumber;

            // Names of variables + values
            messageColumnNames = locations + deuxPoints + Utils.newLine +
                                 timeOfPhoto + deuxPoints + Utils.newLine +
                                 borders + deuxPoints + Utils.newLine;
            
            messageColumnValues = locationsValue + Utils.newLine +
                                  timeOfPhotoValue + Utils.newLine +
                                  (bordersValue ? allowed : forbidden);

            messagePointsNeeded = pointsNeeded;
            messagePointsNeededValue = Utils.formatIntegerWithSpaces(pointsNeededValue);

            // Calculer le rectangle central
            Rectangle rectCenter = Rectangle.Empty;
            Vector2 messageColumnNamesSize = ScreenManager.Font.MeasureString(messageColumnNames);
            Vector2 messageColumnValuesSize = ScreenManager.Font.MeasureString(messageColumnValues);
            // Height is the larger of the names column and the values column plus one label line,
            // then one more label line, two line heights, and padding at top and bottom.
            rectCenter.Height = (int)Math.Max(messageColumnNamesSize.Y, messageColumnValuesSize.Y + ScreenManager.Font.MeasureString(messagePointsNeeded).Y)
                                + (int)ScreenManager.Font.MeasureString(messagePointsNeeded).Y + (int)(2 * ScreenManager.Font.MeasureString("  ").Y)
                                + (int)(2 * pad.Y);
            // Width is the larger of the two columns side by side plus the spacer, or the label
            // alone, plus padding on both sides; for example, names 200, values 150, spacer 20 and
            // label 300 give 370 plus 2 times pad.X.
            rectCenter.Width = (int)Math.Max(messageColumnNamesSize.X + messageColumnValuesSize.X + ScreenManager.Font.MeasureString(deuxPoints).X,
                                             ScreenManager.Font.MeasureString(messagePointsNeeded).X)
                                + (int)(2 * pad.X);
            rectCenter.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - rectCenter.Width / 2;
            rectCenter.Y = ScreenManager.GraphicsDevice.Viewport.Height / 2 - rectCenter.Height / 2;
            // Positions below read overlay.rect, so they must be computed after this Initialize
            // call.
            overlay.Initialize(rectCenter, this);
            UpdateOverlayTitle();

            // computePositionsOfElements
            posNames.X = overlay.rect.X + pad.X;
            posNames.Y = overlay.rect.Y + pad.Y;
            posValues = posNames;
            // The values column starts at the measured width of the names, which already includes
            // the trailing spacer.
            posValues.X += messageColumnNamesSize.X;
            posPointsNeeded = posNames;
            posPointsNeeded.Y += messageColumnNamesSize.Y;
            // CENTER
            posPointsNeededValue.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - ScreenManager.FontBig.MeasureString(messagePointsNeededValue).X / 2F;
            // Placed one and a half normal-font lines below the top of the label.
            posPointsNeededValue.Y = posPointsNeeded.Y + 1.5F* ScreenManager.Font.LineSpacing;
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw opens and closes its own SpriteBatch pass, so it must not be called between
            // another Begin and End.
            ScreenManager.SpriteBatch.Begin();

            DrawTitle(gameTime);

            // Draw Overlay Rect
            DrawOverlay(gameTime, overlay, colorOverlay(), false);

            // Draw text
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageColumnNames, posNames, colorText());
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageColumnValues, posValues, colorText());
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messagePointsNeeded, posPointsNeeded, colorText());
            ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBig, messagePointsNeededValue, posPointsNeededValue, colorText());

            DrawOKBack(gameTime);

            ScreenManager.SpriteBatch.End();
        }
    }
}
