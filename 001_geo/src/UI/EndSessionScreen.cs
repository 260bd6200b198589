/*
 * Shows the end-of-round score summary: a label column, a value column with colour-coded accuracy
 * and speed figures, totals, and any new high-score ranks. resolveStrings caches localized labels;
 * EndSession, which depends on them, ranks the score, builds every string and colour, sizes and
 * centres the overlay, and then enables the screen. For a challenge that ended in game over,
 * EndSession also builds a red side panel to the left of the main overlay. Draw steps down one
 * line per value, so its line steps must stay in step with the newline layout of
 * messageColumnNames built in EndSession.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GeoGame;
using GeoGame.Session;
using GeoGame.UserData;
using geo.Location;
namespace geo.UI {
    public class EndSessionScreen : MessageBoxScreen {
        public EndSessionScreen(ScreenManager m)
            : base(m, ScreenManager.GameScreenID.EndSession, "") {
            IsPopup = false;
        }
        /// <summary>
        /// Must run before EndSession, which concatenates these cached labels. messageFor is padded
        /// with spaces so it reads between the rank and the list name.
        /// </summary>
        public override void resolveStrings(Localization locales) {
            accuracy = locales.get("SCORE_MESSAGE_ACCURACY");
            best = locales.get("BEST");
            average = locales.get("AVERAGE");
            timeWithUnits = locales.get("TIME_WITH_UNITS");
            time = locales.get("SCORE_MESSAGE_TIME");
            worst = locales.get("WORST");
            titlePrefix = locales.get("SCORE_TITLE_PREFIX");
            points = locales.get("POINTS");
            total = locales.get("TOTAL");
            pointsForNextLevel = locales.get("POINTS_FOR_NEXT_LEVEL");
            gameOver = locales.get("GAME_OVER");
            youNeeded = locales.get("YOU_NEEDED");
            messagePoints = locales.get("POINTS");
            messageHighScore = locales.get("HIGH_SCORE");
            messageChallenge = locales.get("CHALLENGE");
            messageFor = " " + locales.get("FOR") + " ";
        }
        public void EndSession(string sessionName, Score finalScore, LaunchInfo launchInfo, LocationData.ListID sessionListID, HighScores highScores)
        {
            isChallenge = launchInfo.isChallenge;
            score = finalScore;
            title = titlePrefix + " " + sessionName;
            // Cleared so that a game-over panel from an earlier round is not drawn; it is rebuilt
            // below only for a lost challenge.
            this.overlayGameOver = null;
            // A rank no greater than nbScore counts as a new entry; for example, rank 3 builds
            // "<high score> #3 <for> <list name>".
            highScoreRankSession = highScores.getRank(false, sessionListID, finalScore.totalScoreSession);
            // new high score for list ?
            if (highScoreRankSession <= HighScores.HSList.nbScore) {
                stringNewHighScoreList = messageHighScore + " #" + highScoreRankSession + messageFor + ScreenManager.gameCallBacks.ListName(sessionListID);
            }
            else {
                // Null means no list high score; both the layout and Draw skip null lines.
                this.stringNewHighScoreList = null;
            }
            // new high score for challenge ?
            if (isChallenge && finalScore.Gameover) {
                // Challenge scores are always ranked against the Challenge high-score list,
                // whatever list this round used.
                highScoreRankChallenge = highScores.getRank(true, (LocationData.ListID)(Utils.Undefined.syst), finalScore.totalScoreChallenge);
                if (highScoreRankChallenge <= HighScores.HSList.nbScore) {
                    this.stringNewHighScoreChallenge = messageHighScore + " #" + highScoreRankChallenge + messageFor + messageChallenge;
                }
                else {
                    this.stringNewHighScoreChallenge = null;
                }
            }
            else {
                // Outside a lost challenge no challenge rank is computed, so
                // highScoreRankChallenge keeps its previous value.
                this.stringNewHighScoreChallenge = null;
            }
            font = ScreenManager.Font;
            // titles message
            messageColumnNames = accuracy + " (" + ScreenManager.gameCallBacks.unitsString + ")" + Utils.newLine +
                                 "  " + best + Utils.newLine +
                                 "  " + worst + Utils.newLine +
                                 "  " + average + Utils.newLine +
                                 "  " + points + Utils.newLine + Utils.newLine +
                                 timeWithUnits + Utils.newLine +
                                 "  " + best + Utils.newLine +
                                 "  " + worst + Utils.newLine +
                                 "  " + average + Utils.newLine +
                                 "  " + points + Utils.newLine + Utils.newLine +
                                 (launchInfo.isChallenge ? sessionName : total);
            // Widest indented label in pixels; it fixes where the value column starts in both the
            // layout and Draw.
            int labelColumnWidth = (int) ScreenManager.Font.MeasureString(
                "  " + best + Utils.newLine +
                "  " + worst + Utils.newLine +
                "  " + average + Utils.newLine +
                "  " + accuracy + Utils.newLine +
                "  " + points + Utils.newLine +
                "  " + time).X;

            // Values message
            if (launchInfo.isChallenge) {
                // In a challenge the line after the blank in the label column is the session name,
                // followed by the challenge total two lines later. Draw places the two big totals
                // to match.
                this.messageColumnNames = this.messageColumnNames + Utils.newLine + Utils.newLine + total;
                this.messagePointsTotalChallenge = Utils.formatIntegerWithSpaces(finalScore.totalScoreChallenge);
            }
            this.messageAccBest = finalScore.bestAccuracyString;
            // Accuracy colours come from the ratio that accuracyRatio returns, passed to
            // colorForRatio. Speed colours come from the raw speed through colorForSpeed.
            this.colorAccBest = ScreenManager.colorForRatio(finalScore.accuracyRatio(finalScore.bestAccuracy));
            this.messageAccWorst = finalScore.worstAccuracyString;
            this.colorAccWorst = ScreenManager.colorForRatio(finalScore.accuracyRatio(finalScore.worstAccuracy));
            this.messageAccAverage = finalScore.averageAccuracyString;
            this.colorAccAverage = ScreenManager.colorForRatio(finalScore.accuracyRatio(finalScore.averageAccuracy));
            this.messageSpeedBest = finalScore.bestSpeedString;
            this.colorSpeedBest = ScreenManager.colorForSpeed(finalScore.bestSpeed);
            this.messageSpeedWorst = finalScore.worstSpeedString;
            this.colorSpeedWorst = ScreenManager.colorForSpeed(finalScore.worstSpeed);
            this.messageSpeedAverage = finalScore.averageSpeedString;
            this.colorSpeedAverage = ScreenManager.colorForSpeed(finalScore.averageSpeed);
            // Shown as "earned / maximum"; for example, with 10 questions and 100 points per
            // perfect answer, 750 points reads "750 / 1000".
            this.messagePointsAccuracy = finalScore.totalScoreAccuracy.ToString() + " / " + (Score.MaxQuestions * Score.PointsPerfect);
            this.messagePointsTime = finalScore.totalScoreSpeed.ToString() + " / " + (Score.MaxQuestions * Score.MaxPointsTime);
            // The list total is accuracy points plus speed points.
            this.messagePointsTotalThisList = Utils.formatIntegerWithSpaces(finalScore.totalScoreAccuracy + finalScore.totalScoreSpeed);
            // Used only for measuring. The leading newline matches the header row, and the three
            // newlines after the accuracy points span the blank line and time header in the label
            // column.
            string messageValues = Utils.newLine + messageAccBest + Utils.newLine + messageAccWorst + Utils.newLine + messageAccAverage + Utils.newLine +
                    messagePointsAccuracy + Utils.newLine + Utils.newLine + Utils.newLine +
                    messageSpeedBest + Utils.newLine + messageSpeedWorst + Utils.newLine + messageSpeedAverage + Utils.newLine + messagePointsTime + Utils.newLine;

            // Do the overlay
            Rectangle rectOverlay = Rectangle.Empty;
            Vector2 measureMessageColumnNames = this.ScreenManager.Font.MeasureString(messageColumnNames);
            Vector2 measureMessageValues = this.ScreenManager.Font.MeasureString(messageValues);
            // Width is three paddings plus label column plus values; height is two paddings plus
            // the taller of the two texts. The overlay is centred on the viewport.
            rectOverlay.Width = (int)(PadBig.X + labelColumnWidth + PadBig.X + measureMessageValues.X + PadBig.X);
            rectOverlay.Height = (int)(PadBig.Y * 2 + Math.Max(measureMessageColumnNames.Y, measureMessageValues.Y));
            rectOverlay.X = this.ScreenManager.GraphicsDevice.Viewport.Width / 2 - rectOverlay.Width / 2;
            rectOverlay.Y = this.ScreenManager.GraphicsDevice.Viewport.Height / 2 - rectOverlay.Height / 2;
            this.offsetColumnValues = labelColumnWidth;

            // Each high-score line may widen the overlay to fit the line with padding, and adds
            // one line of height.
            if (this.stringNewHighScoreList != null) {
                rectOverlay.Width = (int)Math.Max(rectOverlay.Width, this.font.MeasureString(this.stringNewHighScoreList).X + PadBig.X * 2);
                rectOverlay.Height = rectOverlay.Height + this.font.LineSpacing;
            }
            if (this.isChallenge && this.stringNewHighScoreChallenge != null) {
                rectOverlay.Width = (int)Math.Max(rectOverlay.Width, this.font.MeasureString(this.stringNewHighScoreChallenge).X + PadBig.X * 2);
                rectOverlay.Height = rectOverlay.Height + this.font.LineSpacing;
            }

            // Commit all
            overlay.Initialize(rectOverlay, this);
            UpdateOverlayTitle();

            // Game Over
            if (isChallenge && finalScore.Gameover) {
                this.stringGO1 = gameOver;
                this.stringGO2 = youNeeded;
                this.stringGO3 = Utils.formatIntegerWithSpaces(launchInfo.PointsNeeded) + " " + messagePoints;
                this.overlayGameOver = new GameScreen.Overlay();
                // rectOverlay
                int heightGO = 2 * (int)PadBig.Y + 3 * font.LineSpacing;
                int widthGO = (int)Math.Max(Math.Max(font.MeasureString(this.stringGO1).X,
                                                     font.MeasureString(this.stringGO2).X),
                                                     font.MeasureString(this.stringGO3).X) + 2 * (int)PadBig.X;
                int xGO, yGO;
                xGO = overlay.rect.X - widthGO - (int)PadBig.X;
                yGO = ScreenManager.GraphicsDevice.Viewport.Height / 2 - heightGO / 2;
                overlayGameOver.Initialize(new Rectangle(xGO, yGO, widthGO, heightGO), this);
                // positions
                this.posGOStr1 = new Vector2(xGO + widthGO / 2 - (int)(font.MeasureString(this.stringGO1).X / 2f),
                                               yGO + (int)PadBig.Y + (int)(font.LineSpacing * 0.33f));
                // Each string is centred by subtracting half its measured width from the panel
                // centre. The first sits a third of a line below the top padding, and the next
                // ones follow one line spacing apart.
                this.posGOStr2 = new Vector2(xGO + widthGO / 2 - (int)(font.MeasureString(this.stringGO2).X / 2f),
                                               this.posGOStr1.Y + font.LineSpacing);
                this.posGOStr3 = new Vector2(xGO + widthGO / 2 - (int)(font.MeasureString(this.stringGO3).X / 2f),
                                               posGOStr2.Y + font.LineSpacing);
            }

            // Called last, once every field Draw reads has been set.
            Enable();
        }
        #region Draw
        public override void Draw(GameTime gameTime) {
            ScreenManager.SpriteBatch.Begin();
            DrawTitle(gameTime);
            // The game-over panel is drawn with a red border, before the main overlay.
            if (this.overlayGameOver != null) {
                DrawOverlay(gameTime, this.overlayGameOver, colorOverlay(), false, Color.Red);
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, this.stringGO1, this.posGOStr1, colorText(true));
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, this.stringGO2, this.posGOStr2, colorText(true));
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, this.stringGO3, this.posGOStr3, colorText(true));
            }
            DrawOverlay(gameTime, overlay, colorOverlay(), false);
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageColumnNames,
                new Vector2(overlay.rect.X + PadBig.X, overlay.rect.Y + PadBig.Y), colorText());
            // The value column x equals the overlay x plus padding, label width and padding,
            // matching the width computed in EndSession.
            Vector2 posValues = new Vector2(overlay.rect.X + PadBig.X + this.offsetColumnValues + PadBig.X, overlay.rect.Y + PadBig.Y);
            // The first step skips the header row, which has no value.
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageAccBest, posValues, colorAlpha(this.colorAccBest));
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageAccWorst, posValues, colorAlpha(this.colorAccWorst));
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageAccAverage, posValues, colorAlpha(this.colorAccAverage));
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messagePointsAccuracy, posValues, colorText());
            // Three steps in total move past the blank line and the time header, to the speed best
            // row.
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageSpeedBest, posValues, colorAlpha(this.colorSpeedBest));
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageSpeedWorst, posValues, colorAlpha(this.colorSpeedWorst));
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messageSpeedAverage, posValues, colorAlpha(this.colorSpeedAverage));
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, messagePointsTime , posValues, colorText());
            // Two steps reach the total row after the blank line.
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            posValues.Y = posValues.Y + ScreenManager.Font.LineSpacing;
            // Raised by a third of the big font's line spacing so the larger total text lines up
            // with its label row.
            posValues.Y = posValues.Y - ScreenManager.FontBig.LineSpacing * 0.33f;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBig, messagePointsTotalThisList, posValues, colorText());
            if (isChallenge) {
                // The challenge total goes two lines lower, on the row of the extra total label
                // added in challenge mode.
                posValues.Y = posValues.Y + 2 * ScreenManager.Font.LineSpacing;
                ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBig, messagePointsTotalChallenge, posValues, colorText());
            }
            // New high scores
            posValues.X = overlay.rect.X + PadBig.X;
            // High-score lines return to the left padding, one blank line below the totals, one
            // line apart.
            posValues.Y = posValues.Y + this.font.LineSpacing;
            if (stringNewHighScoreList != null) {
                posValues.Y = posValues.Y + this.font.LineSpacing;
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, this.stringNewHighScoreList, posValues, colorTextSelected());
            }
            if (stringNewHighScoreChallenge != null) {
                posValues.Y = posValues.Y + this.font.LineSpacing;
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, this.stringNewHighScoreChallenge, posValues, colorTextSelected());
            }
            DrawOKBack(gameTime);
            ScreenManager.SpriteBatch.End();
        }
        #endregion
        #region Fields
        // points
        private Score score;

        // highscores
        private int highScoreRankSession;
        /// <summary>
        /// Set only for a challenge that ended in game over.
        /// </summary>
        private int highScoreRankChallenge;

        private bool isChallenge;
        /// <summary>
        /// Null unless a challenge ended in game over; Draw checks it before drawing the panel.
        /// </summary>
        private GameScreen.Overlay overlayGameOver;

        // Locales
        string accuracy;
        string best;
        string average;
        string timeWithUnits;
        string time;
        string worst;
        string titlePrefix;
        string points;
        string total;
        string pointsForNextLevel;
        string gameOver;
        string youNeeded;
        /// <summary>
        /// Label column width in pixels, set by EndSession and read by Draw.
        /// </summary>
        int offsetColumnValues;
        string messageColumnNames;
        string messageSpeedBest;
        string messageSpeedWorst;
        string messageSpeedAverage;
        string messageAccBest;
        string messageAccWorst;
        string messageAccAverage;
        string messagePointsAccuracy;
        string messagePointsTime;
        string messagePointsTotalThisList;
        string messagePointsTotalChallenge;
        string messagePoints;
        string messageHighScore;
        string messageFor;
        string messageChallenge;
        /// <summary>
        /// Null when the score did not place in the list's high scores.
        /// </summary>
        string stringNewHighScoreList;
        string stringNewHighScoreChallenge;
        Color colorSpeedBest;
        Color colorSpeedWorst;
        Color colorSpeedAverage;
        Color colorAccBest;
        Color colorAccWorst;
        Color colorAccAverage;
        Vector2 posGOStr1;
        Vector2 posGOStr2;
        Vector2 posGOStr3;
        string stringGO1;
        string stringGO2;
        string stringGO3;
        #endregion
    }
}
