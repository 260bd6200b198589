/*
 * Shows one high score list at a time inside a centred overlay panel, and left/right input cycles
 * through the lists. resolveStrings fills the localized header texts and the two string drawers.
 * updateCurrentList rebuilds the title and five multi-line column strings for the selected list.
 * InitializeOverlayHighScores measures those strings to size the panel and place every column. It
 * runs lazily while the overlay rectangle is still empty, so it needs resolveStrings to have run
 * first; Draw then renders the stored strings at the stored positions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static geo.GeoGame;
using System;
using System.Collections.Generic;

namespace geo.UI
{
    public class HighScoresScreen : GameScreen
    {
        /// <summary>
        /// The name column is sized by measuring a string of this many 'Z' characters.
        /// </summary>
        public static int nbLettersName = 10;

        // List icon at the top of the screen
        Texture2D listIcon;
        // Total width of the title, including the list icon and its padding
        int titleWidth;

        /// <summary>
        /// Both arrows sit inside the overlay title bar, one at each end;
        /// InitializeOverlayHighScores sets them.
        /// </summary>
        Rectangle posArrowLeft;
        Rectangle posArrowRight;

        /// <summary>
        /// Holds the screen title before the list name is appended, so each list change rebuilds
        /// the title instead of adding another " / name".
        /// </summary>
        string titlePrefix;
        UserData userData;

        /// <summary>
        /// This holds only two newlines and is used only to measure the rank column width; no rank
        /// header is drawn.
        /// </summary>
        string messageRank;
        string messagePlayer;
        string messageScore;
        /// <summary>
        /// Both average headers are the first of three stacked header lines; messageLine2* and the
        /// unit strings form lines two and three.
        /// </summary>
        string messageAverageAccStart;
        string messageAverageSpeed;
        string messageNoScoreYet;

        string messageLine2Acc;
        string messageLine2Speed;
        /// <summary>
        /// The accuracy units are rebuilt in updateCurrentList from the current settings, not in
        /// resolveStrings.
        /// </summary>
        string messageSpeedUnits;
        string messageAccuracyUnits;

        /// <summary>
        /// Each column is one newline-joined string drawn at a single position, so the rows line up
        /// through shared line spacing.
        /// </summary>
        string columnRank;
        string columnName;
        string columnScore;
        string columnAvgAcc;
        string columnAvgSpeed;

        /// <summary>
        /// Headers and data share these positions; the data starts lower because of four leading
        /// newlines in each column string.
        /// </summary>
        Vector2 posRanks;
        Vector2 posNames;
        Vector2 posScores;
        Vector2 posAccuracy;
        Vector2 posSpeed;
        Vector2 posNoScoreYet;

        /// <summary>
        /// The second and third header lines sit one and two line spacings below the first.
        /// </summary>
        int YLine2;
        int YLine3;

        bool noScoreYet;
        UserData.HighScores.HSList.ID currentList;

        /// <summary>
        /// strDrawNumbers draws non-localized text such as numbers, names and units; strDraw draws
        /// localized text.
        /// </summary>
        Utils.StringDrawer strDrawNumbers;
        Utils.StringDrawer strDraw;

        public HighScoresScreen(ScreenManager m, UserData userData) : base(m)
        {
            ID = geo.UI.ScreenManager.GameScreenID.HighScores;
            title = "HIGH_SCORES";
            this.userData = userData;
        }

        public override void Enable()
        {
            // Pick first list, the Challenge list
            Enable(UserData.HighScores.HSList.ID.Challenge);
        }

        /// <summary>
        /// The list is rebuilt before base.Enable so the first frame already shows the chosen list.
        /// </summary>
        public void Enable(UserData.HighScores.HSList.ID id)
        {
            currentList = id;
            updateCurrentList();
            base.Enable();
        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);

            // base.resolveStrings runs first, so the prefix is whatever title holds after it.
            titlePrefix = title;

            messageRank = Utils.newLine + Utils.newLine;
            messagePlayer = locales.get("PLAYER");
            messageScore = locales.get("SCORE");
            messageAverageAccStart = locales.get("AVERAGE");
            messageAverageSpeed = locales.get("AVERAGE");
            messageLine2Acc = locales.get("SCORE_MESSAGE_ACCURACY");
            messageLine2Speed = locales.get("SPEED");
            messageSpeedUnits = "(" + locales.get("SCORE_MESSAGE_SECONDS") + ")";
            messageNoScoreYet = locales.get("NO_SCORE_YET");

            strDrawNumbers = ScreenManager.StringNotLocalized;
            strDraw = ScreenManager.StringD;
        }

        /// <summary>
        /// Both MENU_BACK and ACTIVATE leave the screen through the base back handling; neither
        /// matches the switch below.
        /// </summary>
        public override void HandleInput(Input.Action action)
        {
            if (action == Input.Action.MENU_BACK || action == Input.Action.ACTIVATE)
                base.HandleInput(Input.Action.MENU_BACK);

            switch (action)
            {
                case Input.Action.MENU_LEFT:
                    // Decrementing past the first list gives -1, which wraps to the last list;
                    // with three lists, 0 would become 2.
                    currentList--;
                    if (currentList == (UserData.HighScores.HSList.ID)(-1))
                        currentList = (UserData.HighScores.HSList.ID)(UserData.HighScores.nbLists - 1);
                    updateCurrentList();
                    break;
                case Input.Action.MENU_RIGHT:
                    // The modulo wraps the last list back to 0; with three lists, 2 becomes
                    // (2+1)%3 = 0.
                    currentList = (UserData.HighScores.HSList.ID) (((int) currentList + 1) % UserData.HighScores.nbLists);
                    updateCurrentList();
                    break;
            }
        }

        public void updateCurrentList()
        {
            messageAccuracyUnits = "(" + userData.settings.units.ToString() + ")";

            // The layout is built once and then kept; a non-empty rectangle skips any re-measure.
            if (overlay.rect == Rectangle.Empty)
                InitializeOverlayHighScores();

            List<UserData.HighScores.HSList.Score> scoreList = userData.highScores.Get(currentList);
            listIcon = ScreenManager.ListIcon(currentList);

            columnRank = "";
            columnName = "";
            columnScore = "";
            columnAvgAcc = "";
            columnAvgSpeed = "";

            // Starts at first row, newlines are Needed to align the columns
            columnRank += Utils.newLine + Utils.newLine + Utils.newLine + Utils.newLine;
            columnName += Utils.newLine + Utils.newLine + Utils.newLine + Utils.newLine;
            columnScore += Utils.newLine + Utils.newLine + Utils.newLine + Utils.newLine;
            columnAvgAcc += Utils.newLine + Utils.newLine + Utils.newLine + Utils.newLine;
            columnAvgSpeed += Utils.newLine + Utils.newLine + Utils.newLine + Utils.newLine;

            title = titlePrefix + " / " + userData.highScores.ListName(currentList);
            // The title width counts the list icon and its padding. It centres titlePos and sets a
            // minimum overlay width.
            titleWidth = (int)(ScreenManager.StringD.MeasureString(title).X +
                               (listIcon == null ? 0f : PadBig.X + listIcon.Width));
            // Only X changes; the title keeps its vertical position.
            titlePos = new Vector2(overlay.rect.X + overlay.rect.Width/2 - titleWidth/2, titlePos.Y);

            if (scoreList.Count == 0)
            {
                // The message is centred horizontally and placed at the overlay's vertical middle.
                posNoScoreYet = new Vector2(
                    overlay.rect.X + overlay.rect.Width/2 - strDraw.MeasureString(messageNoScoreYet).X/2,
                    overlay.rect.Y + overlay.rect.Height / 2);
                noScoreYet = true;
            }
            else
            {
                noScoreYet = false;
                int rank = 1;
                foreach (UserData.HighScores.HSList.Score score in scoreList)
                {
                    string sep = "";

                    // The last row gets no trailing newline, so no empty line follows it.
                    if (rank != scoreList.Count)
                        sep = Utils.newLine;

                    // Ranks are 1-based and follow the order Get returns.
                    columnRank +=  rank + sep;
                    columnName +=  score.playerName + sep;
                    columnScore +=  Utils.formatIntegerWithSpaces(score.score) + sep;
                    // Accuracy is stored in miles and formatted in the user's chosen units.
                    columnAvgAcc +=  Utils.formatDistance(userData.settings.units, score.averageAccuracyMiles) + sep;
                    columnAvgSpeed +=  Utils.formatSpeed(score.averageSpeedMilliSec) + sep;

                    rank++;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (overlay.rect == Rectangle.Empty)
                InitializeOverlayHighScores();

            ScreenManager.spBegin();
            DrawTitle(gameTime);

            // The icon goes right of the title text after one PadBig.X gap, half a line below the
            // title bar's top.
            if (listIcon != null)
                ScreenManager.spDraw( listIcon,
                    new Rectangle( (int)(titlePos.X + PadBig.X + ScreenManager.StringD.MeasureString(title).X),
                                   overlayTitle.rect.Y + (int) (ScreenManager.StringNotLocalized.LineSpacing * 0.5F),
                                   listIcon.Width,
                                   listIcon.Height),
                    colorOverlay());

            DrawOverlay(gameTime, overlay, colorOverlay(), false);
            DrawOKBack(gameTime);

            // Draw column headers
            strDraw.Draw(messagePlayer, posNames, colorText());
            strDraw.Draw(messageScore, posScores, colorText());
            strDraw.Draw(messageAverageAccStart, posAccuracy, colorText());
            strDraw.Draw(messageAverageSpeed, posSpeed, colorText());

            // Positioned right below the previous column headers
            strDraw.Draw(messageLine2Acc, new Vector2(posAccuracy.X, YLine2), colorText());
            strDraw.Draw(messageLine2Speed, new Vector2(posSpeed.X, YLine2), colorText());

            // The Y position is adjusted for Japanese fonts (bigger than other languages)
            strDrawNumbers.Draw(messageAccuracyUnits, new Vector2(posAccuracy.X, ScreenManager.gameCallBacks.IsLangJapanese ? YLine3 + strDraw.LineSpacing * 0.15F : YLine3), colorText());
            strDraw.Draw(messageSpeedUnits, new Vector2(posSpeed.X, YLine3), colorText());

            // Draw rows and columns (Row = Player (playerName,score,avgAcc,avgSpeed), Column = playerName all Players)
            strDrawNumbers.Draw(columnRank, posRanks, colorText());
            strDrawNumbers.Draw(columnName, posNames, colorText());
            // With no scores, the centred message replaces the score column. The other column
            // strings still draw, but they hold only the leading newlines.
            if (!noScoreYet)
                strDrawNumbers.Draw(columnScore, posScores, colorText());
            else
                strDraw.Draw(messageNoScoreYet, posNoScoreYet, colorText());
            strDrawNumbers.Draw(columnAvgAcc, posAccuracy, colorText());
            strDrawNumbers.Draw(columnAvgSpeed, posSpeed, colorText());

            // Draw left and right arrows
            ScreenManager.spDraw(ScreenManager.textures.arrowRight, posArrowLeft, null,  Utils.ColorWhitePulsing(gameTime), 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
            ScreenManager.spDraw(ScreenManager.textures.arrowRight, posArrowRight, null, Utils.ColorWhitePulsing(gameTime), 0, Vector2.Zero, SpriteEffects.None, 0);

            ScreenManager.spEnd();
        }

        private void InitializeOverlayHighScores()
        {
            Vector2 pad = PadBig;
            string longestName = new String('Z', nbLettersName);

            // The height is two vertical pads plus four header lines and one line per score; with
            // 10 scores, spacing 30 and pad 20, that is 40 + 14*30 = 460.
            int overH = 2*(int)pad.Y +                                  // Overlay Height
                        (4+UserData.HighScores.HSList.nbScore) * ScreenManager.StringNotLocalized.LineSpacing;
            int overW = 2*(int)pad.X + 4*(int)pad.X;                    // Overlay Width = 5 columns, 4 paddings
            // Each column width is the larger of its header text and the widest content expected
            // in it.
            int colRanks = (int)Math.Max(strDraw.MeasureString(messageRank).X,
                                         strDrawNumbers.MeasureString(UserData.HighScores.HSList.nbScore.ToString()).X);
            int colNames = (int)Math.Max(strDraw.MeasureString(messagePlayer).X,
                                         strDrawNumbers.MeasureString(longestName).X);
            int colScore = (int)Math.Max(strDraw.MeasureString(messageScore).X,
                                         strDrawNumbers.MeasureString(Utils.formatIntegerWithSpaces(Session.Score.MaxMax)).X);
            // The accuracy width covers a five-digit sample value, both header lines and the units
            // text.
            int colAcc = (int)(Math.Max(Math.Max(strDraw.MeasureString(messageAverageAccStart).X,
                                                 strDrawNumbers.MeasureString(Utils.formatIntegerWithSpaces(99999)).X),
                                        Math.Max(strDraw.MeasureString(messageLine2Acc).X,
                                                 strDrawNumbers.MeasureString(messageAccuracyUnits).X)));
            // "99.9" is the sample used for the widest speed value, alongside the three header
            // lines.
            int colSpeed = (int)Math.Max(Math.Max(Math.Max(strDraw.MeasureString(messageAverageSpeed).X,
                                                           strDrawNumbers.MeasureString("99.9").X),
                                                  strDraw.MeasureString(messageLine2Speed).X),
                                         strDraw.MeasureString(messageSpeedUnits).X);
            overW += colRanks + colNames + colScore + colAcc + colSpeed;
            // The panel is never narrower than the title plus one PadBig.X on each side.
            overW = Math.Max(overW, titleWidth + 2*(int)PadBig.X);

            Viewport vp = ScreenManager.GraphicsDevice.Viewport;

            // Calculate position
            int overX = vp.Width/2 - overW/2;
            int overY = (ScreenManager.GraphicsDevice.Viewport.Height / 2) - (overH / 2);

            // If the panel's bottom, extended by half the title height and a pad, would overlap
            // the OK/Back buttons vertically, the panel shifts left by the offset ScreenManager
            // returns.
            if (ScreenManager.OverlapOkBack_dimY((int)(overY + overH + TitleHeight / 2 + PadBig.Y)))
                overX -= ScreenManager.OffsetDontOverlapOKBack(overX + overW);

            // UpdateOverlayTitle must follow Initialize, because the arrow positions below read
            // overlayTitle.rect.
            overlay.Initialize(new Rectangle(overX, overY, overW, overH), this);
            UpdateOverlayTitle();

            // Left and Right arrows: pos + size
            int arrowSize = (int) (PadBig.X * (GameScreen.ratioArrowSizeToFontPad));

            // The left arrow is centred within a PadBig.X-wide strip at the title bar's left edge;
            // with PadBig.X 40 and ratio 0.5 it is 20 px wide, inset 10 px.
            Vector2 posArrow = new Vector2((overlayTitle.rect.X + (int)(PadBig.X * (1-GameScreen.ratioArrowSizeToFontPad) *0.5F)),
                                           overlayTitle.rect.Y + overlayTitle.rect.Height/2 - arrowSize/2);
            posArrowLeft = new Rectangle((int)(posArrow.X), (int)(posArrow.Y), arrowSize, arrowSize);

            // The right arrow mirrors the left: it is inset by the same amount from the title
            // bar's right edge.
            posArrow.X = overlayTitle.rect.X + overlayTitle.rect.Width - arrowSize - (int)(PadBig.X * (1-GameScreen.ratioArrowSizeToFontPad) *0.5F);
            posArrowRight = new Rectangle((int)(posArrow.X), (int)(posArrow.Y), arrowSize, arrowSize);

            // Text initial Y pos
            overY = overlay.rect.Y;
            int currenty = overY + (int)pad.Y;

            // Each column starts after the previous column's width plus one pad.
            posRanks = new Vector2(overX + PadBig.X, currenty);
            posNames = new Vector2(posRanks.X + colRanks + (int)pad.X, currenty);
            posScores = new Vector2(posNames.X + colNames + (int)pad.X, currenty);
            posAccuracy = new Vector2(posScores.X + colScore + (int)pad.X, currenty);
            posSpeed = new Vector2(posAccuracy.X + colAcc + (int)pad.X, currenty);
            // These use StringNotLocalized line spacing, the same spacing that advances the
            // newline-based data columns.
            YLine2 = currenty + ScreenManager.StringNotLocalized.LineSpacing;
            YLine3 = YLine2 + ScreenManager.StringNotLocalized.LineSpacing;
        }
    }
}
