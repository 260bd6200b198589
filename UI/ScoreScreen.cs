/*
 * Draws the in-game score panel as three overlays stacked upward near the right edge of the
 * viewport. The top one shows the list name and question number, the middle one the speed and
 * accuracy sliders with their point labels, and the bottom one the running score plus, in
 * challenge mode, the points still needed. Initialize must run first, since Draw returns early
 * until it sets the string drawers. NewQuestion then builds the score strings, rebuilds all
 * geometry and clears the per-question labels. Update feeds the sliders from the session score
 * depending on game state, and the Notify methods fill in point labels when called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using geo.Location;

namespace geo.UI
{
    /**
    The screen display score during game.
    */
    public class ScoreScreen : GameScreen
    {
        /// <summary>
        /// Chooses the challenge layout, which adds a row for points needed and uses challenge
        /// totals instead of session totals.
        /// </summary>
        bool isChallenge;
        Utils.StringDrawer strDraw;
        /// <summary>
        /// Numbers use the non-localized drawer and labels the localized one, both assigned in
        /// Initialize.
        /// </summary>
        Utils.StringDrawer strDrawNumbers;
        /// <summary>
        /// Points to whichever drawer matches the text: the numbers drawer for an amount, the label
        /// drawer for the localized OK.
        /// </summary>
        Utils.StringDrawer strDrawPointsNeeded;
        Vector2 pad;

        string listName;

        Vector2 posTime      = Vector2.Zero;
        Vector2 posDistance  = Vector2.Zero;

        /// <summary>
        /// A null value means the label is not shown yet. Draw skips the accuracy, time-points and
        /// accuracy-points strings while they are null, and NewQuestion sets them back to null.
        /// </summary>
        string stringAccuracy;
        string stringPointsNeeded;
        string stringScore;
        string stringTimePts;
        string stringAccPts;

        Texture2D texTime;
        Texture2D texDistance;

        SliderValue sliderSpeed;
        SliderValue sliderAcc;
        int slidersWidth;

        string messageScore;
        string messageNextLevel;
        string messageLocationNumPrefix;
        string messageOK;
        string messagePts;

        public Overlay overlayListName;
        public Overlay overlayCurrent;
        public Overlay overlayScore;

        Rectangle posIconTime;
        Rectangle posIconDistance;
        Vector2 posListName;
        Vector2 posMessageScore;
        Vector2 posMessageNextLevel;
        Vector2 posScore;
        Vector2 posNextLevel;
        Vector2 posUnits;
        Vector2 posLocatioNumPrefix;
        Vector2 posLocationNumValue;
        Vector2 posTimePts;
        Vector2 posAccuracyPts;

        /// <summary>
        /// Set by Initialize; Draw returns early until then, because the drawers are still null.
        /// </summary>
        bool initialized;
        int messageUnitsWidth;

        /// <summary>
        /// Set when the answer is within the perfect threshold; it turns the accuracy points red
        /// and pulsing. It stays set until NewQuestion clears it.
        /// </summary>
        bool perfectAccuracy;
        //////////////////////////////////////////////////////////////////
        public ScoreScreen(ScreenManager m, Texture2D texTime, Texture2D texDistance):base(m)
        {
            ID = ScreenManager.GameScreenID.Score;
            pad= PadSmall;
            this.texTime        = texTime;
            this.texDistance    = texDistance;
            initialized         = false;
            sliderSpeed  = new SliderValue();
            sliderAcc    = new SliderValue();
        }

        //////////////////////////////////////////////////////////////////
        public override void resolveStrings(Localization locales)
        {
            // German uses the POINTS key for the score label, and every other language uses SCORE.
            if(locales.CurrentLang == Localization.LangID.German)
            {
                messageScore            = locales.get("POINTS");
            }
            else
            {
                messageScore            = locales.get("SCORE");
            }

            messageNextLevel            = locales.get("NEEDED"        );
            messageLocationNumPrefix    = locales.get("LOCATION" ) +" ";
            messageOK                   = locales.get("OK"            );
            // When the Japanese flag is set, the small points suffix is taken in English.
            messagePts                  = locales.get("POINTS_SMALL", ScreenManager.gameCallBacks.IsLangJapanese? Localization.LangID.English : locales.CurrentLang);
        }

        ////////////////////////////////////////////////////////////////////
        public override void Draw(GameTime gameTime)
        {
            if(!initialized) return;

            ////////////////////////////////////////////////
            ScreenManager.colorForSpeed(ScreenManager.session.score.currentSpeed);

            //////////////////////////////////////////
            Color stringDistColor = ScreenManager.colorForRatio(ScreenManager.session.score.accuracyRatio(ScreenManager.session.score.currentAccuracy));

            //////////////////////
            /// perfect accuracy
            float scaleAcc;
            Color colorAcc;
            if(perfectAccuracy)
            {
                colorAcc = colorAlpha(Color.Red);
                // The scale swings between 0.88 and 1.12, with sin at 8 radians per second, about
                // 1.27 pulses per second.
                scaleAcc = 1 + ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds*8)*0.12f);
            }
            else
            {
                colorAcc = colorAlpha(Color.Black);
                scaleAcc = 1;
            }

            /////////////////////////////////////////
            ScreenManager.spBegin();
            DrawOverlay(gameTime, overlayListName, colorOverlay(), false);
            strDraw.Draw(listName,                posListName       , colorText());
            strDraw.Draw(messageLocationNumPrefix,posLocatioNumPrefix, colorText());
            strDrawNumbers.Draw(ScreenManager.session.messageQuestionNum, posLocationNumValue, colorText());

            DrawOverlay(gameTime, overlayCurrent, colorOverlay(), false);
               sliderSpeed.render(ScreenManager, colorOverlay().A);
               sliderAcc.render(ScreenManager, colorOverlay().A);
            ScreenManager.spDraw(texTime    ,posIconTime    , colorOverlay());
            ScreenManager.spDraw(texDistance,posIconDistance, colorOverlay());

            if(stringAccuracy != null)
            {
                strDrawNumbers.Draw(stringAccuracy                      ,posDistance, colorAlpha(stringDistColor));
                strDrawNumbers.Draw(ScreenManager.userData.settings.units.ToString(), posUnits    , colorText());
            }


            DrawOverlay(gameTime, overlayScore, colorOverlay(), false);
                strDraw.Draw(messageScore, posMessageScore, colorText());
                strDrawNumbers.Draw(stringScore, posScore, colorText());
                
                if(isChallenge)
                {
                    strDraw.Draw(messageNextLevel, posMessageNextLevel, colorText());
                    // The needed value turns green once pointsNeeded reaches zero.
                    strDrawPointsNeeded.Draw(stringPointsNeeded, posNextLevel, ScreenManager.session.score.pointsNeeded==0 ? colorAlpha(Color.Green) : colorText());
                }

            if(stringTimePts != null)
            {
                strDrawNumbers.Draw(stringTimePts   ,posTimePts      , colorText());
            }
            if(stringAccPts  != null)
            {
                strDrawNumbers.Draw(stringAccPts    ,posAccuracyPts  , colorAcc, 0, Vector2.Zero, scaleAcc, SpriteEffects.None, 0);
            }

            ScreenManager.spEnd();
        }

        //update //////////////////////////////////////////
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            switch(ScreenManager.gameCallBacks.currentState)
            {
                /////////////////////////
                case GeoGame.State.StateType.CHOOSING:
                    // While choosing, the speed slider follows scoreSpeed as a fraction of
                    // MaxPointsTime, passed through Utils.clampRatio.
                    sliderSpeed.Update(Utils.clampRatio((float)ScreenManager.session.score.scoreSpeed / (float)GeoGame.Session.Score.MaxPointsTime));
                    break;

                case GeoGame.State.StateType.SOLUTION_MOVE_TO_CORRECT:
                    // The accuracy text and slider update only while MoveToCorrectRatio is below
                    // 1, so they keep their last values afterwards.
                    if(ScreenManager.gameCallBacks.MoveToCorrectRatio < 1)
                    {
                        stringAccuracy               =  ScreenManager.session.score.currentAccuracyString;
                        // Right-aligns the distance so it ends one pad left of the units label.
                        posDistance.X                =  posUnits.X - (int)pad.X - (int)strDrawNumbers.MeasureString(stringAccuracy).X;
                        posDistance.Y                =  posUnits.Y;
                        sliderAcc.Update(Utils.clampRatio((float)ScreenManager.session.score.scoreAccuracy / (float)GeoGame.Session.Score.MaxPointsAccuracy));
                    }
                    break;
            }
        }

        //////////////////////////////////////////////////////////////////
        public void NotifyShowTimePoints() // to show "185 pts"
        {
            stringTimePts = Utils.formatIntegerWithSpaces(ScreenManager.session.score.scoreSpeed)+ " "+messagePts;
            // Centres the label over the speed slider: the slider starts one pad right of the
            // icon, so adding half the slider width and subtracting half the text width centres
            // it. Y is the slider's middle, raised by half the height measured on "300".
            posTimePts    = new Vector2(posIconTime.X + posIconTime.Width + (int)pad.X + (int)(slidersWidth*0.5f) - (int)(strDrawNumbers.MeasureString(stringTimePts).X/2),
                                        sliderSpeed.MeanY - strDrawNumbers.FontDecalageForHalfHeight("300").Y);
        }

        //////////////////////////////////////////////////////////////////
        public void NotifyShowAccuracyPoints() // to show "1 098 pts"
        {
            // For a perfect answer the text is "+ " followed by PointsPerfect. Otherwise the check
            // below replaces it with the accuracy amount and the points suffix.
            if(ScreenManager.session.isAccuracyLessThanThresholdForPerfect(ScreenManager.session.score.currentAccuracy))
            {
                perfectAccuracy = true;
                stringAccPts    = "+ "+Utils.formatIntegerWithSpaces(GeoGame.Session.Score.PointsPerfect);
            }
            else
            {
                stringAccPts    = "+ "+Utils.formatIntegerWithSpaces(ScreenManager.session.score.scoreAccuracy);
            }

            if (!perfectAccuracy)
                stringAccPts    = Utils.formatIntegerWithSpaces(ScreenManager.session.score.scoreAccuracy)+ " "+messagePts;
            posAccuracyPts  = new Vector2(posIconDistance.X + posIconDistance.Width + (int)pad.X + (int)(slidersWidth*0.5f) - (int)(strDrawNumbers.MeasureString(stringAccPts).X/2),
                                          sliderAcc.MeanY - strDrawNumbers.FontDecalageForHalfHeight("1500").Y);
        }

        //////////////////////////////////////////////////////////////////
        public void UpdateScoreQuestion(string s)
        {
            // Right-aligns the score inside overlayScore on the same row as its label, so
            // overlayScore must already be built.
            stringScore  = s;
            posScore     = posMessageScore;
            posScore.X   = overlayScore.rect.X + overlayScore.rect.Width - (int)pad.X - (int)strDrawNumbers.MeasureString(stringScore).X;
        }

        //////////////////////////////////////////////////////////////////
        private void InitializeOverlayScore()
        {
            // Icons are 1.5 line heights tall, with widths kept in each texture's aspect ratio.
            int  iconSize = (int)(1.5f * strDrawNumbers.LineSpacing);
            int  widthTexTime = Utils.Textures.WidthFromHeightAndRatio(texTime, iconSize);
            int  widthTexDist = Utils.Textures.WidthFromHeightAndRatio(texDistance, iconSize);
            messageUnitsWidth        = (int)strDrawNumbers.MeasureString(ScreenManager.userData.settings.units.ToString()).X;

            int  wLocationNum        = (int)strDraw.MeasureString(messageLocationNumPrefix).X     +
                                       (int)strDrawNumbers.MeasureString(ScreenManager.session.messageQuestionNum).X;

            int  wTopTitle           = (int)strDraw.MeasureString(listName).X;
            // The shared width is the largest of the title row, location row, status rows, sized
            // for "999" and "9 999", and score rows, sized for MaxMax. All three overlays use it.
            int  width               = System.Math.Max(2*(int)pad.X + wTopTitle, 2*(int)pad.X + wLocationNum);

            int  wMessageStatus      = System.Math.Max(3*(int)pad.X + widthTexTime + (int)strDrawNumbers.MeasureString("999").X   + (int)strDraw.MeasureString(messagePts).X,
                                                       3*(int)pad.X + widthTexDist + (int)strDrawNumbers.MeasureString("9 999").X + (int)strDraw.MeasureString(messagePts).X);
            int  wMessageScore       = 3 * (int)pad.X + (int)strDrawNumbers.MeasureString(Utils.formatIntegerWithSpaces(GeoGame.Session.Score.MaxMax)).X + (int)strDraw.MeasureString(messageScore).X;
            int  wMessageNextLevel;
            if(isChallenge)
            {
                wMessageNextLevel =  System.Math.Max(wMessageScore, 3 * (int)pad.X + (int)strDrawNumbers.MeasureString("99 999").X + (int)strDraw.MeasureString(messageNextLevel).X);
            }
            else
            {
                wMessageNextLevel = wMessageScore;
            }
            int w                    = System.Math.Max(System.Math.Max(width, wMessageStatus), wMessageNextLevel);


            /////////////
            Rectangle r = Rectangle.Empty;

            // New overlays are made for each question, so the sizes follow the current list name
            // and question number.
            overlayScore    = new Overlay();
            overlayCurrent  = new Overlay();
            overlayListName = new Overlay();

            /////////////
            // overlayScore
            r.Width  = w;
            // The right edge sits at 93% of the viewport width, and the bottom edge at
            // decalageYRatioForGamePlayScreens of its height. The other overlays stack upward from
            // here.
            r.X      = (int)(ScreenManager.GraphicsDevice.Viewport.Width * 0.93f) - r.Width;
            r.Height = strDrawNumbers.LineSpacing + 2 * (int)pad.Y;
            if(isChallenge) r.Height += strDrawNumbers.LineSpacing;
            r.Y = (int)(ScreenManager.GraphicsDevice.Viewport.Height*decalageYRatioForGamePlayScreens) - r.Height;
            overlayScore.Initialize(r, this);

            /////////////
            // overlayStatus
            r.Height = 3*strDrawNumbers.LineSpacing + 2 * (int)pad.Y;
            // The status overlay is four lines tall plus padding.
            r.Height += strDrawNumbers.LineSpacing;
            // Each overlay sits its own height plus two round-line radii above the previous top. r
            // keeps the same X and Width.
            r.Y      = r.Y - (r.Height + 2* ScreenManager.roundLineRadius);
            overlayCurrent.Initialize(r, this);

            /////////////
            // overlayList
            r.Height = 2*strDrawNumbers.LineSpacing + 2 * (int)pad.Y;
            r.Y      = r.Y - (r.Height + 2* ScreenManager.roundLineRadius);
            overlayListName.Initialize(r, this);

            /////////
            posListName        = new Vector2(r.X + (r.Width/2) - (wTopTitle/2),
                                            r.Y + (int)pad.Y + (int)(strDrawNumbers.LineSpacing * (ScreenManager.gameCallBacks.IsLangJapanese? 0.1f : 0)));

            posLocatioNumPrefix = posListName;
            posLocatioNumPrefix.Y += strDrawNumbers.LineSpacing;
            posLocatioNumPrefix.X = r.X + (r.Width/2) - (wLocationNum/2);

            posLocationNumValue = posLocatioNumPrefix;
            posLocationNumValue.X += strDraw.MeasureString(messageLocationNumPrefix).X;
            if(ScreenManager.gameCallBacks.IsLangJapanese) posLocationNumValue.Y += strDraw.LineSpacing * 0.08f;

            /////////////
            r = overlayCurrent.rect; // for overlayStatus
            posIconTime     = new Rectangle(r.X + (int)pad.X, r.Y                      + (int)pad.Y, widthTexTime, iconSize);
            posIconDistance = new Rectangle(r.X + (int)pad.X, r.Y + posIconTime.Height+ (int)pad.Y, widthTexDist, iconSize);
            // The units label sits two-thirds of the way across, near the bottom of the status
            // overlay.
            posUnits        = new Vector2(r.X + (int)(r.Width*0.66f), r.Y+r.Height - (int)pad.Y - (int) (strDrawNumbers.LineSpacing*0.75f));

            /////////////
            r = overlayScore.rect; // for overlayScore
            posMessageScore = new Vector2(r.X + (int)pad.X, r.Y + (int) (ScreenManager.gameCallBacks.IsLangJapanese? strDrawNumbers.LineSpacing*0.52f : pad.Y));

            if(isChallenge)
            {
                posMessageNextLevel = posMessageScore;
                posMessageNextLevel.Y += strDrawNumbers.LineSpacing;
                posNextLevel              = posMessageNextLevel;
                // Uses stringPointsNeeded, so NewQuestion must set it before this method runs.
                posNextLevel.X            = r.X + r.Width - (int)pad.X - (int)strDrawPointsNeeded.MeasureString(stringPointsNeeded).X;
            }

            // Re-positions the score now that overlayScore has its rectangle.
            UpdateScoreQuestion(stringScore);

            /////////////
            // slider
            slidersWidth = w - 3 * (int)pad.X - posIconTime.Width;
            sliderSpeed.Initialize(ScreenManager.GraphicsDevice, new Rectangle(posIconTime.X + posIconTime.Width + (int)pad.X, posIconTime.Y-4, slidersWidth, posIconTime.Height), null);
            sliderAcc.Initialize(ScreenManager.GraphicsDevice, new Rectangle(posIconDistance.X + posIconDistance.Width + (int)pad.X, posIconDistance.Y, slidersWidth, posIconDistance.Height), null);
        }

        ///////////////////////////////////////////////////////////////////
        public void NewQuestion()
        {
            // The strings are set before InitializeOverlayScore, because the widths and positions
            // depend on them.
            if(isChallenge)
            {
                if(ScreenManager.session.score.pointsNeeded > 0)
                    {
                        stringPointsNeeded = Utils.formatIntegerWithSpaces(ScreenManager.session.score.pointsNeeded);
                        strDrawPointsNeeded= strDrawNumbers;
                    }
                else
                    {
                        stringPointsNeeded = messageOK;
                        strDrawPointsNeeded= strDraw;
                    }

                stringScore   = ScreenManager.session.score.totalScoreChallengeString;
            }
            else
            {
                stringScore   = ScreenManager.session.score.totalScoreSessionString;

            }

            InitializeOverlayScore();
            // Clears the per-question labels so Draw hides them until Update or the Notify methods
            // fill them again.
            stringAccuracy = null;
            stringTimePts  = null;
            stringAccPts   = null;
            perfectAccuracy= false;
        }

        //////////////////////////////////////////////////////////////////
        public void Initialize(LocationData.ListID listID, bool isChallenge)
        {
            this.isChallenge = isChallenge;
            listName         = ScreenManager.gameCallBacks.ListName(listID);
            IsPopup          = true;
            initialized      = true;
            // Sets the drawers that Draw and InitializeOverlayScore measure with, so this must run
            // before NewQuestion.
            strDrawNumbers   = ScreenManager.StringNotLocalized;
            strDraw          = ScreenManager.StringD;
        }
    }
}
