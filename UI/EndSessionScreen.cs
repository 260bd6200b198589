/*
 * Builds and draws the end-of-session score panel. It shows accuracy and speed figures with their
 * colours, points against their maximum and totals. It adds any new high-score ranks, an extra box
 * when a challenge ends in game over, and a retry prompt outside challenges. resolveStrings must
 * run before Set, because Set joins the cached labels and measures text with the string drawers it
 * stores. Set computes every string, colour and rectangle once and then enables the screen. Draw
 * lays the values out row by row against the label column, and the BUTTON_X handler asks the game
 * to retry.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using geo.Location;

namespace geo.UI
{
    // score screen at the end of a session (or when game over !)
    public class EndSessionScreen : MessageBoxScreen
    {
        GeoGame.Session.Score score;
        /// <summary>
        /// Rank of the session total among the high scores of its list; a rank above HSList.nbScore
        /// means it did not enter the list.
        /// </summary>
        int highScoreRankSession;
        int highScoreRankChallenge;
        bool isChallenge;
        /// <summary>
        /// Null unless the last Set was for a challenge that ended in game over; Draw tests it to
        /// decide whether to draw the extra box.
        /// </summary>
        GameScreen.Overlay overlayGameOver;
        string accuracy, best, average, speedWithUnits, worst;
        string titlePrefix;
        string points, total, pointsForNextLevel;
        string gameOver, youNeeded;
        /// <summary>
        /// Width of the label column alone, without the accuracy title, used as the x offset of the
        /// values column.
        /// </summary>
        int offsetColumnValues;
        Utils.StringWithMultipleDrawer messageTitleAccuracy;
        string messageColumnNames;
        string messageSpeedBest, messageSpeedWorst, messageSpeedAverage;
        string messageAccBest, messageAccWorst, messageAccAverage;
        string messagePointsAccuracy, messagePointsTime, messagePointsTotalThisList, messagePointsTotalChallenge;
        string messagePoints;
        string messageHighScore, messageChallenge;
        string stringNewHighScoreListPrefix, stringNewHighScoreChallengePrefix, stringNewHighScoreListValue, stringNewHighScoreChallengeValue;
        string messageTitleSpeed;
        Color colorSpeedBest, colorSpeedWorst, colorSpeedAverage, colorAccBest, colorAccWorst, colorAccAverage;
        Vector2 posGOStr1, posGOStr2, posGOStr3;
        string stringGO1, stringGO2;
        Utils.StringWithMultipleDrawer stringGO3;
        Texture2D texRetry;
        string stringRetry;
        Vector2 posStringRetry;
        Rectangle posTexRetry;
        Utils.StringDrawer strDraw, strDrawNumbers;

        public EndSessionScreen(ScreenManager m, Texture2D texRetry) :
            base(m, ScreenManager.GameScreenID.EndSession, "")
        {
            this.IsPopup = false; // complete window, easier for stats readability
            this.title = "";
            this.texRetry = texRetry;
        }

        public override void resolveStrings(geo.Localization locales)
        {
            base.resolveStrings(locales);
            accuracy = locales.get("SCORE_MESSAGE_ACCURACY");
            best = locales.get("BEST");
            average = locales.get("AVERAGE");
            speedWithUnits = locales.get("SPEED_WITH_UNITS");
            worst = locales.get("WORST");
            titlePrefix = locales.get("SCORE_TITLE_PREFIX");
            points = locales.get("POINTS");
            total = locales.get("TOTAL");
            pointsForNextLevel = locales.get("POINTS_FOR_NEXT_LEVEL");
            gameOver = locales.get("GAME_OVER");
            youNeeded = locales.get("YOU_NEEDED");
            messagePoints = locales.get("POINTS");
            // Spanish and French use the SCORE entry for the high-score lines; other languages use
            // HIGH_SCORE.
            if (locales.CurrentLang == geo.Localization.LangID.Spanish
                || locales.CurrentLang == geo.Localization.LangID.French)
                messageHighScore = locales.get("SCORE");
            else
                messageHighScore = locales.get("HIGH_SCORE");
            messageChallenge = locales.get("CHALLENGE");
            stringRetry = locales.get("RETRY");
            // strDraw draws localized words and strDrawNumbers draws digits and values, so lines
            // mixing both are drawn in two calls or through a StringWithMultipleDrawer.
            strDraw = ScreenManager.StringD;
            strDrawNumbers = ScreenManager.StringNotLocalized;
        }

        public void Set(string sessionName, GeoGame.Session.Score finalScore, GeoGame.LaunchInfo launchInfo, LocationData.ListID sessionListID,
            GeoGame.UserData.HighScores highScores)
        {
            isChallenge = launchInfo.isChallenge;
            score = finalScore;
            title = titlePrefix + " " + sessionName;
            // Cleared so that a game-over box from an earlier Set does not carry into a session
            // that has none.
            overlayGameOver = null;

            // high scores
            highScoreRankSession = highScores.getRank(false, sessionListID, finalScore.totalScoreSession);
            // A null prefix means no high-score line is drawn and no row is reserved for it.
            if (highScoreRankSession <= GeoGame.UserData.HighScores.HSList.nbScore)
            {
                stringNewHighScoreListPrefix = ScreenManager.gameCallBacks.ListName(sessionListID) + " " + messageHighScore;
                stringNewHighScoreListValue = " #" + highScoreRankSession;
            }
            else
                stringNewHighScoreListPrefix = null;
            if (isChallenge && finalScore.Gameover)
            {
                // The challenge rank is only looked up when the challenge ended in game over;
                // otherwise no challenge line is shown.
                highScoreRankChallenge = highScores.getRank(true, (LocationData.ListID)(Utils.Undefined.syst), finalScore.totalScoreChallenge);
                if (highScoreRankChallenge <= GeoGame.UserData.HighScores.HSList.nbScore)
                {
                    stringNewHighScoreChallengePrefix = messageChallenge + " " + messageHighScore;
                    stringNewHighScoreChallengeValue = " #" + highScoreRankChallenge;
                }
                else
                    stringNewHighScoreChallengePrefix = null;
            }
            else
                stringNewHighScoreChallengePrefix = null;

            messageTitleAccuracy = new Utils.StringWithMultipleDrawer();
            messageTitleAccuracy.Initialize_3items(accuracy + " (", ScreenManager.gameCallBacks.unitsString, ")", strDraw, strDrawNumbers, strDraw);

            // Twelve label rows: best, worst, average and points for accuracy; two blank rows, the
            // second holding the speed title drawn in Draw; the same four for speed; a blank row;
            // then the session name in a challenge or the total label otherwise.
            messageColumnNames =
                "  " + best + geo.Utils.newLine
                + "  " + worst + geo.Utils.newLine
                + "  " + average + geo.Utils.newLine
                + "  " + points + geo.Utils.newLine
                + geo.Utils.newLine
                + geo.Utils.newLine
                + "  " + best + geo.Utils.newLine
                + "  " + worst + geo.Utils.newLine
                + "  " + average + geo.Utils.newLine
                + "  " + points + geo.Utils.newLine
                + geo.Utils.newLine
                + (launchInfo.isChallenge ? sessionName : total);
            messageTitleSpeed = speedWithUnits;

            // values aligment
            Vector2 sizeColumnNames = strDraw.MeasureString(messageColumnNames, strDrawNumbers.LineSpacing);
            // The label width is measured here, before the challenge rows are appended, and later
            // becomes offsetColumnValues.
            int offsetColumnX = (int)sizeColumnNames.X;
            if (launchInfo.isChallenge)
            {
                // In a challenge, a blank row and the total label follow, so the challenge total
                // lands two rows under the list total.
                messageColumnNames = messageColumnNames
                    + geo.Utils.newLine + geo.Utils.newLine
                    + total;
                messagePointsTotalChallenge = geo.Utils.formatIntegerWithSpaces(finalScore.totalScoreChallenge);
            }

            // accuracies
            messageAccBest = finalScore.bestAccuracyString;
            // Each accuracy and speed value gets a colour from ScreenManager, based on its
            // accuracy ratio or its speed.
            colorAccBest = ScreenManager.colorForRatio(finalScore.accuracyRatio(finalScore.bestAccuracy));
            messageAccWorst = finalScore.worstAccuracyString;
            colorAccWorst = ScreenManager.colorForRatio(finalScore.accuracyRatio(finalScore.worstAccuracy));
            messageAccAverage = finalScore.averageAccuracyString;
            colorAccAverage = ScreenManager.colorForRatio(finalScore.accuracyRatio(finalScore.averageAccuracy));
            // speeds
            messageSpeedBest = finalScore.bestSpeedString;
            colorSpeedBest = ScreenManager.colorForSpeed(finalScore.bestSpeed);
            messageSpeedWorst = finalScore.worstSpeedString;
            colorSpeedWorst = ScreenManager.colorForSpeed(finalScore.worstSpeed);
            messageSpeedAverage = finalScore.averageSpeedString;
            colorSpeedAverage = ScreenManager.colorForSpeed(finalScore.averageSpeed);
            // points
            messagePointsAccuracy =
                geo.Utils.formatIntegerWithSpaces(finalScore.totalScoreAccuracy) + " / "
                + geo.Utils.formatIntegerWithSpaces(GeoGame.Session.Score.MaxQuestions * GeoGame.Session.Score.PointsPerfect);
            // Points read as earned over maximum, the maximum being MaxQuestions times the
            // per-question cap; with 10 questions worth 100 points each, the maximum would read
            // 1000. The list total adds the accuracy and speed points.
            messagePointsTime =
                geo.Utils.formatIntegerWithSpaces(finalScore.totalScoreSpeed) + " / "
                + geo.Utils.formatIntegerWithSpaces(GeoGame.Session.Score.MaxQuestions * GeoGame.Session.Score.MaxPointsTime);
            messagePointsTotalThisList = geo.Utils.formatIntegerWithSpaces(finalScore.totalScoreAccuracy + finalScore.totalScoreSpeed);

            // stringFull is only measured, never drawn; its leading newline reserves the title
            // row, matching the row Draw steps over before the first value.
            string stringFull = geo.Utils.newLine
                + messageAccBest + geo.Utils.newLine
                + messageAccWorst + geo.Utils.newLine
                + messageAccAverage + geo.Utils.newLine
                + messagePointsAccuracy + geo.Utils.newLine + geo.Utils.newLine + geo.Utils.newLine
                + messageSpeedBest + geo.Utils.newLine
                + messageSpeedWorst + geo.Utils.newLine
                + messageSpeedAverage + geo.Utils.newLine
                + messagePointsTime + geo.Utils.newLine;

            Rectangle r = Rectangle.Empty;
            // The label size is widened to the accuracy title and given one extra row for that
            // title, while offsetColumnX keeps the width of the labels alone.
            sizeColumnNames.X = Math.Max(sizeColumnNames.X, messageTitleAccuracy.ScreenEstate.X);
            sizeColumnNames.Y += strDrawNumbers.LineSpacing;
            Vector2 sizeValues = strDrawNumbers.MeasureString(stringFull);
            // Width is padding, plus the widest of labels-plus-padding-plus-values, the accuracy
            // title and the speed title, plus padding; labels 200, values 150 and padding 20 with
            // narrower titles give 20 + 370 + 20 = 410.
            r.Width = (int)(PadBig.X + Math.Max(Math.Max(sizeColumnNames.X + PadBig.X + sizeValues.X, messageTitleAccuracy.ScreenEstate.X), strDraw.MeasureString(messageTitleSpeed).X) + PadBig.X);
            // Height is three paddings plus the taller of the two columns; a challenge adds two
            // rows for its total.
            r.Height = (int)(3 * PadBig.Y + Math.Max(sizeColumnNames.Y, sizeValues.Y));
            if (isChallenge)
                r.Height += 2 * strDrawNumbers.LineSpacing;
            // Centring uses the size known at this point; the rows added below extend the box
            // right and down from this corner.
            r.X = (ScreenManager.GraphicsDevice.Viewport.Width / 2) - r.Width / 2;
            r.Y = (ScreenManager.GraphicsDevice.Viewport.Height / 2) - r.Height / 2;

            offsetColumnValues = offsetColumnX;

            // Each shown high-score line may widen the box to fit its prefix and rank, and adds
            // one row.
            if (stringNewHighScoreListPrefix != null)
            {
                r.Width = (int)Math.Max(r.Width, strDraw.MeasureString(stringNewHighScoreListPrefix).X + strDrawNumbers.MeasureString(stringNewHighScoreListValue).X + 2 * PadBig.X);
                r.Height += strDrawNumbers.LineSpacing;
            }
            if (isChallenge && stringNewHighScoreChallengePrefix != null)
            {
                r.Width = (int)Math.Max(r.Width, strDraw.MeasureString(stringNewHighScoreChallengePrefix).X + strDrawNumbers.MeasureString(stringNewHighScoreChallengeValue).X + 2 * PadBig.X);
                r.Height += strDrawNumbers.LineSpacing;
            }

            // space for the retry button
            if (!isChallenge)
                r.Height += 2 * strDrawNumbers.LineSpacing;

            // The box moves left by OffsetDontOverlapOKBack of its right edge before the overlay
            // takes the rectangle.
            r.X -= ScreenManager.OffsetDontOverlapOKBack(r.X + r.Width);
            overlay.Initialize(r, this);
            UpdateOverlayTitle();

            if (isChallenge && finalScore.Gameover)
            {
                stringGO1 = gameOver;
                stringGO2 = youNeeded;
                stringGO3 = new Utils.StringWithMultipleDrawer();
                stringGO3.Initialize_2items(
                    geo.Utils.formatIntegerWithSpaces(launchInfo.PointsNeeded) + " ",
                    messagePoints, strDrawNumbers, strDraw);
                overlayGameOver = new GameScreen.Overlay();
                // The game-over box holds three text lines plus vertical padding, and is as wide
                // as its widest line plus horizontal padding.
                int heightGO = 2 * (int)PadBig.Y + 3 * strDraw.LineSpacing;
                int widthGO = (int)Math.Max(Math.Max(strDraw.MeasureString(stringGO1).X,
                    strDraw.MeasureString(stringGO2).X), stringGO3.ScreenEstate.X)
                    + 2 * (int)PadBig.X;
                // The game-over box ends at 93% of the viewport width and is centred vertically;
                // on a 1280-wide viewport its right edge is near 1190.
                int x = (int)((ScreenManager.GraphicsDevice.Viewport.Width * 0.93f) - widthGO);
                int y = ScreenManager.GraphicsDevice.Viewport.Height / 2 - heightGO / 2;
                // diffX is the gap between the score panel's right edge and this box, less one
                // padding; a negative value means the two would sit closer than one padding.
                int diffX = (int)(x - PadBig.X - (overlay.rect.X + overlay.rect.Width));
                if (diffX < 0) IncrementX(diffX); // not enough space, move everything more left
                overlayGameOver.Initialize(new Rectangle(x, y, widthGO, heightGO), this);
                // Each line is centred horizontally in the box; the first starts a third of a line
                // below the top padding, and each following line is one full line lower.
                posGOStr1 = new Vector2(x + widthGO / 2 - (int)(strDraw.MeasureString(stringGO1).X / 2),
                    y + (int)PadBig.Y + (int)(strDraw.LineSpacing * 0.33f));
                posGOStr2 = new Vector2(x + widthGO / 2 - (int)(strDraw.MeasureString(stringGO2).X / 2),
                    posGOStr1.Y + strDraw.LineSpacing);
                posGOStr3 = new Vector2(x + widthGO / 2 - (int)(stringGO3.ScreenEstate.X / 2),
                    posGOStr2.Y + strDraw.LineSpacing);
            }
            // Enable runs only after every string and rectangle has been set.
            Enable();
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.spBegin();

            DrawTitle(gameTime);
            // The game-over box is drawn before the main panel, with Color.Red passed to
            // DrawOverlay.
            if (overlayGameOver != null)
            {
                DrawOverlay(gameTime, overlayGameOver, colorOverlay(), false, Color.Red);
                strDraw.Draw(stringGO1, posGOStr1, colorText(true));
                strDraw.Draw(stringGO2, posGOStr2, colorText(true));
                stringGO3.Draw(posGOStr3, colorText(true));
            }

            DrawOverlay(gameTime, overlay, colorOverlay(), false);

            // Draw the score popup
            messageTitleAccuracy.Draw(new Vector2(
                overlay.rect.X + PadBig.X,
                overlay.rect.Y + PadBig.Y), colorText());
            // Labels use the number font's line spacing so that each label row lines up with its
            // value row.
            strDraw.Draw(messageColumnNames,
                new Vector2(overlay.rect.X + PadBig.X,
                    overlay.rect.Y + PadBig.Y + strDrawNumbers.LineSpacing), colorText(), strDrawNumbers.LineSpacing);

            // Values start one padding to the right of the label column, on the row below the
            // accuracy title, which is the same first row as the labels.
            Vector2 posValuesColumns = new Vector2(overlay.rect.X + PadBig.X + offsetColumnValues + PadBig.X,
                    overlay.rect.Y + PadBig.Y);
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messageAccBest, posValuesColumns, colorAlpha(colorAccBest));
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messageAccWorst, posValuesColumns, colorAlpha(colorAccWorst));
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messageAccAverage, posValuesColumns, colorAlpha(colorAccAverage));
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messagePointsAccuracy, posValuesColumns, colorText());
            // Two row steps reach the speed title row, which starts at the left edge like the
            // accuracy title.
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            Vector2 posTitleSpeed = posValuesColumns;
            posTitleSpeed.X = overlay.rect.X + PadBig.X;
            strDraw.Draw(messageTitleSpeed, posTitleSpeed, colorText());
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messageSpeedBest, posValuesColumns, colorAlpha(colorSpeedBest));
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messageSpeedWorst, posValuesColumns, colorAlpha(colorSpeedWorst));
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messageSpeedAverage, posValuesColumns, colorAlpha(colorSpeedAverage));
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            strDrawNumbers.Draw(messagePointsTime, posValuesColumns, colorText());
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            posValuesColumns.Y += strDrawNumbers.LineSpacing;
            // After the speed points, two steps reach the total row, and the big font is raised by
            // a third of its own line spacing to sit on that row.
            posValuesColumns.Y -= ScreenManager.StringBigD.LineSpacing * 0.33f;
            ScreenManager.StringBigD.Draw(messagePointsTotalThisList, posValuesColumns, colorText());
            if (isChallenge)
            {
                // Two rows down matches the blank row and total label that Set appends for
                // challenges.
                posValuesColumns.Y += 2 * strDrawNumbers.LineSpacing;
                ScreenManager.StringBigD.Draw(messagePointsTotalChallenge, posValuesColumns, colorText());
            }

            // High scores
            posValuesColumns.X = overlay.rect.X + PadBig.X;
            // High-score lines start at the left edge, one and a half rows below the last total,
            // each one a further row down.
            posValuesColumns.Y += 1.5f * strDrawNumbers.LineSpacing;
            if (stringNewHighScoreListPrefix != null)
            {
                posValuesColumns.Y += strDrawNumbers.LineSpacing;
                strDraw.Draw(stringNewHighScoreListPrefix, posValuesColumns, colorTextSelected());
                // The rank is drawn in the number font, just after the measured width of its
                // prefix.
                strDrawNumbers.Draw(stringNewHighScoreListValue, new Vector2(posValuesColumns.X + strDraw.MeasureString(stringNewHighScoreListPrefix).X, posValuesColumns.Y), colorTextSelected());
            }
            if (stringNewHighScoreChallengePrefix != null)
            {
                posValuesColumns.Y += strDrawNumbers.LineSpacing;
                strDraw.Draw(stringNewHighScoreChallengePrefix, posValuesColumns, colorTextSelected());
                strDrawNumbers.Draw(stringNewHighScoreChallengeValue, new Vector2(posValuesColumns.X + strDraw.MeasureString(stringNewHighScoreChallengePrefix).X, posValuesColumns.Y), colorTextSelected());
            }

            if (!isChallenge)
            {
                posValuesColumns.Y += 2 * strDrawNumbers.LineSpacing;
                // The retry prompt is centred on the panel's middle; its width is the icon width
                // plus a small padding plus the text width.
                posValuesColumns.X = overlay.rect.X + overlay.rect.Width / 2;

                // retry button
                int widthRetry = texRetry.Width + (int)PadSmall.X // icon
                    + (int)strDraw.MeasureString(stringRetry).X;
                // The icon is centred vertically on the row, and the text starts one small padding
                // after it at the icon's mid-height, with FontDecalageForHalfHeight passed to the
                // draw call.
                posTexRetry = new Rectangle(
                    (int)posValuesColumns.X - widthRetry / 2, (int)posValuesColumns.Y - texRetry.Height / 2,
                    texRetry.Width, texRetry.Height);
                posStringRetry = new Vector2(
                    posTexRetry.X + posTexRetry.Width + PadSmall.X,
                    posTexRetry.Y + posTexRetry.Height / 2);

                ScreenManager.spDraw(texRetry, posTexRetry, colorOverlay());
                strDraw.Draw(stringRetry, posStringRetry, colorText(),
                    0, strDraw.FontDecalageForHalfHeight(stringRetry),
                    1.0f, SpriteEffects.None, 0);
            }

            DrawOKBack(gameTime);

            ScreenManager.spEnd();
        }

        /// <summary>
        /// This overload takes gameTime and passes it to CustomGameRetry; BUTTON_X retries and any
        /// other action is ignored here.
        /// </summary>
        public void HandleInput(Input.Action action, GameTime gameTime)
        {
            switch (action)
            {
                case Input.Action.BUTTON_X:
                    ScreenManager.gameCallBacks.CustomGameRetry(gameTime);
                    break;
            }
        }

        public override void Disable()
        {
            // The menu-disable sound plays before the base class disables the screen.
            ScreenManager.gameCallBacks.audioPlayMenuDisable();
            base.Disable();
        }
    }
}
