/*
 * Builds a centered summary panel shown before a level starts. Set turns the level number,
 * location list, photo time, border rule and points target into two text columns, a points label,
 * a large points value and a list icon. It then sizes the overlay to fit them and caches every
 * draw position. Draw only replays those cached strings and positions, so Set must run after
 * resolveStrings has localized the labels and before the screen is drawn.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using geo.Location;

namespace geo.UI
{
    public class LevelStartScreen : MessageBoxScreen
    {
        /// <summary>
        /// These fields start as localization keys and resolveStrings overwrites each one in place
        /// with its translated text.
        /// </summary>
        private string level = "LEVEL";
        private string locations = "LOCATIONS";
        private string timeOfPhoto = "TIME_OF_PHOTO";
        private string borders = "BORDERS";
        private string pointsNeeded = "POINTS_FOR_NEXT_LEVEL";
        private string allowed = "ALLOWED";
        private string forbidden = "FORBIDDEN";

        /// <summary>
        /// Four spaces whose measured width is used as the gap between the names column, the values
        /// column and the icon.
        /// </summary>
        private static string deuxPoints = "    ";

        private string messageColumnNames;
        private string messageColumnValues;
        private string messagePointsNeeded;
        private string messagePointsNeededValue;

        private Vector2 posNames;
        private Vector2 posValues;
        private Vector2 posPointsNeeded;
        private Vector2 posPointsNeededValue;
        private Vector2 pad;

        private Texture2D[] iconList;
        private Texture2D currentIcon;
        private Rectangle posIcon;

        Utils.StringDrawer strDraw;
        Utils.StringDrawer strDrawNumbers;

        public LevelStartScreen(ScreenManager m, Texture2D[] texList)
            : base(m, ScreenManager.GameScreenID.LevelStart, "")
        {
            IsPopup = false;
            pad = PadBig;
            // One icon per location list; Set indexes this array by the list ID, so it needs an
            // entry for every ID that can be passed.
            iconList = texList;
           
        }

        public override void resolveStrings(Localization locales)
        {
            // The title is emptied before the base call; Set later builds the real title from the
            // localized level word and the level number.
            title = "";
            base.resolveStrings(locales);
            level = locales.get(level);
            locations = locales.get(locations);
            timeOfPhoto = locales.get(timeOfPhoto);
            borders = locales.get(borders);
            pointsNeeded = locales.get(pointsNeeded);
            allowed = locales.get(allowed);
            forbidden = locales.get(forbidden);
        }

        public void Set(int levelNumber, LocationData.ListID listID, string timeOfPhotoValue, Boolean bordersValue, int pointsNeededValue)
        {
            String locationsValue = ScreenManager.gameCallBacks.ListName(listID);

         
            currentIcon = iconList[(int)listID];

            title = level + " " + levelNumber;

            messageColumnNames = locations + Utils.newLine +
                timeOfPhoto + Utils.newLine +
                borders;

            messageColumnValues = locationsValue + Utils.newLine +
                timeOfPhotoValue + Utils.newLine +
                (bordersValue ? allowed : forbidden);

            messagePointsNeeded = pointsNeeded;
            messagePointsNeededValue = Utils.formatIntegerWithSpaces(pointsNeededValue);

            strDraw = ScreenManager.StringD;
            strDrawNumbers = ScreenManager.StringBigD;
            Rectangle lRect = Rectangle.Empty;
            Vector2 messageColumnNamesSize= strDraw.MeasureString(messageColumnNames),messageColumnValuesSize = strDraw.MeasureString(messageColumnValues);
            // The points line is sized for this fixed number rather than the actual value, so the
            // panel keeps the same room for it from level to level.
            string maxNumber = Utils.formatIntegerWithSpaces(99999);
            

            // Height stacks the taller text column, a line gap, the points label, another gap and
            // the big number, then adds top and bottom padding.
            lRect.Height = (int)(Math.Max(messageColumnNamesSize.Y,
                messageColumnValuesSize.Y)) + strDraw.LineSpacing + ((int)strDraw.MeasureString(messagePointsNeeded).Y) + strDraw.LineSpacing + ((int)strDrawNumbers.MeasureString(maxNumber).Y) + 2 * (int)pad.Y;
            // Width takes the widest of three rows and adds left and right padding. The rows are
            // names, gap, values, gap and icon; the points label; and the big number. For example,
            // columns of 200 and 150 with 20 px gaps and a 64 px icon give 454, which beats a 300
            // px label.
            lRect.Width = (int)(Math.Max(Math.Max(messageColumnNamesSize.X +strDraw.MeasureString(deuxPoints).X + messageColumnValuesSize.X+ strDraw.MeasureString(deuxPoints).X + currentIcon.Width, strDraw.MeasureString(messagePointsNeeded).X), strDrawNumbers.MeasureString(maxNumber).X)) + (int)(2 * pad.X);

            lRect.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - lRect.Width / 2;
            lRect.Y = ScreenManager.GraphicsDevice.Viewport.Height / 2 - lRect.Height / 2;

           
            overlay.Initialize(lRect, this);

            UpdateOverlayTitle();

            posNames.X = overlay.rect.X + pad.X;
            posNames.Y = overlay.rect.Y + pad.Y;

            posValues = posNames;

            posValues.X += (messageColumnNamesSize.X + strDraw.MeasureString(deuxPoints).X);

            posPointsNeeded = posNames;
            posPointsNeeded.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - strDraw.MeasureString(messagePointsNeeded).X / 2;
            // The points label is centered on the screen horizontally and placed one line gap
            // below the names column.
            posPointsNeeded.Y += (messageColumnNamesSize.Y + strDraw.LineSpacing);

            posPointsNeededValue.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - ScreenManager.StringBigD.MeasureString(messagePointsNeededValue).X / 2;
            // The big value sits two thirds of the big font's line spacing below the top of the
            // label.
            posPointsNeededValue.Y = posPointsNeeded.Y + strDrawNumbers.LineSpacing * 0.66f;

            // The icon sits one gap to the right of the values column and is centered on it
            // vertically. For example, values at Y 200 with a height of 90 and a 40 px icon give Y
            // 225.
            posIcon = new Rectangle((int)posValues.X + (int)messageColumnValuesSize.X + (int)strDraw.MeasureString(deuxPoints).X, (int)posValues.Y + (int)messageColumnValuesSize.Y / 2 - currentIcon.Height / 2, currentIcon.Width, currentIcon.Height);
            

        }
        public override void Draw(GameTime gameTime)
        {

            ScreenManager.spBegin();

            DrawTitle(gameTime);

            DrawOverlay(gameTime, overlay, colorOverlay(), false);
            strDraw.Draw(messageColumnNames, posNames, colorText());
            strDraw.Draw(messageColumnValues, posValues, colorText());
            strDraw.Draw(messagePointsNeeded, posPointsNeeded, colorText());
            strDrawNumbers.Draw(messagePointsNeededValue, posPointsNeededValue, colorText());
            ScreenManager.spDraw(currentIcon, posIcon, colorOverlay());
            DrawOKBack(gameTime);

            ScreenManager.spEnd();

        }
    }
}
