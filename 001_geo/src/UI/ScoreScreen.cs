/*
 * Draws the in-game panel at the right of the screen as three stacked overlays: the list name and
 * question number, the speed and accuracy sliders with their points, and the running score. The
 * game must call Initialize with the list and the mode before anything is drawn. At each question
 * it must call NewQuestion, which rebuilds the score text, recomputes the layout and clears the
 * previous answer. During play, Update fills the speed slider while the player is choosing, and
 * fills the accuracy slider and distance text while the view moves to the correct place.
 * NotifyShowTimePoints and NotifyShowAccuracyPoints then place the points text over each slider.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using geo.Location;

namespace geo.UI
{
	/** Show current question number and score during the game.
	 * */
	public class ScoreScreen : GameScreen {
    /// <summary>
    /// True in challenge mode: the score box gets a second line for the points still needed, and
    /// the score shown is the challenge total rather than the session total.
    /// </summary>
    private bool isChallenge;    
		private SpriteFont font;
		private Vector2 pad;
    
    // Strings:
    private string listName;

		private Texture2D[] texList;
    private string stringAccuracy;
    private string stringPointsNeeded;
    private string stringScore;
    private string stringTimePts;
    private string stringAccPts;
    
    
    // Speed & accuracy
    private Texture2D texTime, texDistance;
    private Vector2 posTime = Vector2.Zero, posDistance = Vector2.Zero;
    private SliderValue sliderSpeed, sliderAcc;
    /// <summary>
    /// Width shared by both sliders; InitializeOverlayScore sets it, and the Notify methods use it
    /// to center the points text over a slider.
    /// </summary>
    private int slidersWidth;
    
    // Messages
    private string messageScore;
    private string messageNextLevel;
    private string messageLocationNum;
    private string messageOK;
    private string messagePts;
    
    
    // Overlays.
    public GameScreen.Overlay overlayListName, overlayCurrent, overlayScore;
    
    // Positions
    private Rectangle posIconTime, posIconDistance;
    private Vector2 posListName, posMessageScore, posMessageNextLevel, posScore, posNextLevel, posUnits;
    private Vector2 posLocatioNum, posTimePts, posAccuracyPts;
    		
    /// <summary>
    /// Set only by Initialize; until then Draw does nothing.
    /// </summary>
    private bool initialized;// Wait for initialized by the game.
    
    private int messageUnitsWidth;
    /// <summary>
    /// Set by NotifyShowAccuracyPoints for a perfect answer; it makes the accuracy points pulse in
    /// red until NewQuestion clears it.
    /// </summary>
    private bool perfectAccuracy;

    /// <summary>
    /// Only stores resources here; the layout depends on localized strings, the list name and the
    /// mode, which all arrive later.
    /// </summary>
    public ScoreScreen(ScreenManager m, Texture2D[] texList, Texture2D texTime, Texture2D texDistance) :base(m) {
			ID = ScreenManager.GameScreenID.Score;
      font = ScreenManager.Font;
      pad = PadSmall;
      
			this.texList = texList;
      
      this.texTime = texTime;
      this.texDistance = texDistance;
      
      initialized = false;
      sliderSpeed = new SliderValue();
      sliderAcc = new SliderValue();
		}
    
    /// <summary>
    /// These labels are measured by InitializeOverlayScore, so this must run before the first
    /// NewQuestion.
    /// </summary>
    public override void resolveStrings(Localization locales) {
      messageScore = locales.get("SCORE");
      messageNextLevel = locales.get("NEEDED");
      messageLocationNum = locales.get("SCORE_MESSAGE_QUESTION_NUM");
      messageOK = locales.get("OK");
      messagePts = locales.get("POINTS_SMALL");
    }
		
		public override void Draw(GameTime gameTime) {
      if(!initialized) // Wait for initialization.
        return;

      // Colors are picked every frame from the current speed and accuracy, so the text tint
      // follows the values as they change.
      Color speedColor = ScreenManager.colorForSpeed(ScreenManager.session.score.currentSpeed);
			Color accuracyColor = ScreenManager.colorForRatio(ScreenManager.session.score.accuracyRatio(ScreenManager.session.score.currentAccuracy));
      float pointsAccScale;
      Color colorPointsAcc;
      // For a perfect answer the points text pulses with scale = 1 + 0.12·sin(8t), swinging
      // between 0.88 and 1.12 about every 0.79 s.
      if(perfectAccuracy) {
        colorPointsAcc = colorAlpha(Color.Red);
        pointsAccScale = 1 + (float)System.Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) * 0.12f;
      }
      else {
        colorPointsAcc = colorAlpha(Color.Black);
        pointsAccScale = 1;
      }
      
			SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
      spriteBatch.Begin();

      // List and question
      DrawOverlay(gameTime, overlayListName, colorOverlay(), false);
      spriteBatch.DrawString(font, listName, posListName, colorText());
      spriteBatch.DrawString(font, messageLocationNum + " " + ScreenManager.session.messageQuestionNum, posLocatioNum, colorText());
      
      
      // Speed and accuracy icons, slider and value
      DrawOverlay(gameTime, overlayCurrent, colorOverlay(), false);
      // The sliders take the alpha byte of the overlay color, so their transparency matches the
      // overlay.
      sliderSpeed.render(spriteBatch, colorOverlay().A);
      sliderAcc.render(spriteBatch, colorOverlay().A);
      spriteBatch.Draw(texTime, posIconTime, colorOverlay());
      spriteBatch.Draw(texDistance, posIconDistance, colorOverlay());
      // stringAccuracy stays null until Update reaches the move-to-correct state, so the distance
      // and units appear only from then on.
      if(stringAccuracy != null) {
  			spriteBatch.DrawString(font, stringAccuracy, posDistance, colorAlpha(accuracyColor));
        spriteBatch.DrawString(font, ScreenManager.userData.settings.units.ToString(), posUnits, colorText());
      }


      // Score and points needed
      DrawOverlay(gameTime, overlayScore, colorOverlay(), false);
      spriteBatch.DrawString(font, messageScore, posMessageScore, colorText());
      spriteBatch.DrawString(font, stringScore, posScore, colorText());
      if(isChallenge) {
        spriteBatch.DrawString(font, messageNextLevel, posMessageNextLevel, colorText());
        // The value turns green once pointsNeeded is exactly 0.
        spriteBatch.DrawString(font, stringPointsNeeded, posNextLevel,
                               ScreenManager.session.score.pointsNeeded == 0 ? colorAlpha(Color.Green) : colorText());
      }
      // Each points text appears only after its Notify call and disappears at the next
      // NewQuestion.
      if(stringTimePts != null)
        spriteBatch.DrawString(font, stringTimePts, posTimePts, colorText());
      if(stringAccPts != null)
        spriteBatch.DrawString(font, stringAccPts, posAccuracyPts, colorPointsAcc, 0,
                               Vector2.Zero, pointsAccScale, SpriteEffects.None, 0);
        
      spriteBatch.End();
		}

		/// <summary>
		/// Drives the sliders from the game state; in any state not listed, nothing changes.
		/// </summary>
		public override void Update(GameTime gameTime) {
      base.Update(gameTime);
      switch(ScreenManager.gameCallBacks.currentState) {
        case GeoGame.State.StateType.CHOOSING:
          // The slider gets speed points as a fraction of MaxPointsTime, passed through
          // Utils.clampRatio; for example, 250 of 1000 gives 0.25.
          sliderSpeed.Update(Utils.clampRatio((float)ScreenManager.session.score.scoreSpeed / GeoGame.Session.Score.MaxPointsTime));
          break;
        case GeoGame.State.StateType.SOLUTION_DROP_RED_PIN:
          break;
        case GeoGame.State.StateType.SOLUTION_MOVE_TO_CORRECT:
          // Runs only while the move is under way (ratio below 1); once the ratio reaches 1, the
          // last values stay on screen.
          if(ScreenManager.gameCallBacks.MoveToCorrectRatio < 1) {
            stringAccuracy = ScreenManager.session.score.currentAccuracyString;
            // Right-aligns the distance so it ends one pad left of posUnits, which sits at the
            // box's center, so the number and the units read as one line.
            posDistance.X = posUnits.X - (int)pad.X - (int)font.MeasureString(stringAccuracy).X;
            posDistance.Y = posUnits.Y;
            sliderAcc.Update(Utils.clampRatio((float)ScreenManager.session.score.scoreAccuracy / GeoGame.Session.Score.MaxPointsAccuracy));
          }
          break;
      }
		}
    
    /// <summary>
    /// Centers the speed points text over the speed slider: the slider's left edge (icon right plus
    /// pad), plus half the slider width, minus half the text width.
    /// </summary>
    public void NotifyShowTimePoints() {
      stringTimePts = Utils.formatIntegerWithSpaces(ScreenManager.session.score.scoreSpeed) + " " + messagePts;
      posTimePts = new Vector2(posIconTime.X + posIconTime.Width + (int)pad.X + (int)(slidersWidth * 0.5f)
                               - (int) (font.MeasureString(stringTimePts).X / 2),
                              posIconTime.Y + (int) (font.LineSpacing * 0.25f));
    }
    
    public void NotifyShowAccuracyPoints() {
      // A perfect answer shows PointsPerfect with a plus sign instead of the computed accuracy
      // points.
      if(ScreenManager.session.isAccuracyLessThanThresholdForPerfect(ScreenManager.session.score.currentAccuracy)) {
        perfectAccuracy = true;
        stringAccPts = "+ " + Utils.formatIntegerWithSpaces(GeoGame.Session.Score.PointsPerfect);
      } else
        stringAccPts = "+ " + Utils.formatIntegerWithSpaces(ScreenManager.session.score.scoreAccuracy);
      
      // Without a perfect answer, the text is rebuilt as the accuracy points followed by the
      // points label, matching the speed points.
      if(!perfectAccuracy)
        stringAccPts = Utils.formatIntegerWithSpaces(ScreenManager.session.score.scoreAccuracy) + " " + messagePts;
      // Centered over the accuracy slider like the speed points, but lower, at 0.4 of a line below
      // the icon top instead of 0.25.
      posAccuracyPts = new Vector2(posIconDistance.X + posIconDistance.Width + (int)pad.X + (int)(slidersWidth * 0.5f)
                               - (int) (font.MeasureString(stringAccPts).X / 2),
                              posIconDistance.Y + (int) (font.LineSpacing * 0.4f));
    }
    
    /// <summary>
    /// Right-aligns the score one pad from the score box's right edge, on the same row as the score
    /// label; overlayScore and posMessageScore must already be set.
    /// </summary>
    public void UpdateScoreQuestion(string s) {
      stringScore = s;
      posScore = posMessageScore;
      posScore.X = overlayScore.rect.X + overlayScore.rect.Width - (int)pad.X - (int)font.MeasureString(stringScore).X;
    }

    /// <summary>
    /// Lays out the three overlays right-aligned and stacked upward from a fixed bottom line: the
    /// score box at the bottom, speed and accuracy above it, list name and question on top, each
    /// gap twice the round-line radius.
    /// </summary>
    private void InitializeOverlayScore() {
      // Icons are 1.5 lines tall, and each icon's width follows its texture's aspect ratio.
      int iconSize = (int)(1.5f * font.LineSpacing);
      int timeIconWidth = Utils.Textures.WidthFromHeightAndRatio(texTime, iconSize);
      int distanceIconWidth = Utils.Textures.WidthFromHeightAndRatio(texDistance, iconSize);
      
      messageUnitsWidth = (int)font.MeasureString(ScreenManager.userData.settings.units.ToString()).X;
      int messageQuestionWidth = (int)font.MeasureString(messageLocationNum + " " + ScreenManager.session.messageQuestionNum).X;
      int headerWidth = (int)font.MeasureString(listName).X;
      // Each first column reserves room for the icon, a points value measured on a sample string,
      // the points label and three pads.
      int widthTimeFirstColumn = 3 * (int)pad.X + timeIconWidth + (int)font.MeasureString("999").X + (int)font.MeasureString(messagePts).X;
      int widthAccFirstColumn = 3 * (int)pad.X + distanceIconWidth + (int)font.MeasureString("9 999").X + (int)font.MeasureString(messagePts).X;
      // The score line is sized for MaxMax, so the box keeps the same width as the score rises.
      int widthSecondColumn = 3 * (int)pad.X + (int)font.MeasureString(Utils.formatIntegerWithSpaces(GeoGame.Session.Score.MaxMax)).X + (int)font.MeasureString(messageScore).X;
      int widthSecondLigne;
      if(!isChallenge)
      	widthSecondLigne = widthSecondColumn;
      else
      	widthSecondLigne = Math.Max(widthSecondColumn, 3 * (int)pad.X + (int)font.MeasureString("99 999").X + (int)font.MeasureString(messageNextLevel).X);
      // All boxes share the widest of these needs; for example, with pad.X = 10 and a 300-pixel
      // list name, the header alone asks for 320.
      int maxWidth = Math.Max(Math.Max(Math.Max(2 * (int)pad.X + headerWidth, 2 * (int)pad.X + messageQuestionWidth),
                                       Math.Max(widthTimeFirstColumn, widthAccFirstColumn)), widthSecondLigne);
                        
      Rectangle rect = Rectangle.Empty;
			// New overlays are built on every call, so each NewQuestion replaces the previous
			// layout.
			overlayScore = new GameScreen.Overlay();
      overlayCurrent = new GameScreen.Overlay();
			overlayListName = new GameScreen.Overlay();
			
			// overlayScore update with question number and score.
      // Dimensions.
      rect.Width = maxWidth;
      // Placed so the box's right edge sits PadBig.X from the right edge of the viewport.
      rect.X = this.ScreenManager.GraphicsDevice.Viewport.Width - rect.Width - (int) PadBig.X;
      rect.Height = font.LineSpacing + 2 * (int)pad.Y; // Level and points.
			if(isChallenge)
        rect.Height += font.LineSpacing; // points needed to level up
      // The bottom edge sits at a fraction of the viewport height, and the box extends upward from
      // there; with a height of 600 and a ratio of 0.9, the bottom would be at 540.
      rect.Y = (int) (this.ScreenManager.GraphicsDevice.Viewport.Height
                      * GameScreen.decalageYRatioForGamePlayScreens) - rect.Height;
      overlayScore.Initialize(rect, this);

      
      // Overlay speed and accuracy.
      rect.Height = 3 * font.LineSpacing + 2 * (int)pad.Y;
			// Four lines plus padding in total: two icon rows of 1.5 lines each, then a row for
			// the distance and units.
			rect.Height += font.LineSpacing; // speed ans accuracy.
      // Moves up by its own height plus twice the round-line radius; for example, with the score
      // box at Y 500, a new height of 100 and a radius of 3, Y becomes 394.
      rect.Y -= rect.Height + 2 * this.ScreenManager.roundLineRadius;
      overlayCurrent.Initialize(rect, this);

      
      // Overlay MessageQuestion.
      rect.Height = 2 * font.LineSpacing + 2 * (int)pad.Y;
      // Same step again for the two-line list-name box, placed above the speed and accuracy box.
      rect.Y -= rect.Height + 2 * this.ScreenManager.roundLineRadius;
      overlayListName.Initialize(rect, this);
      
      // Strings position
      posListName = new Vector2(rect.X + rect.Width / 2 - headerWidth / 2, rect.Y + (int)pad.Y + (int) (font.LineSpacing * 0.33f));

      // The question line sits one line below the list name, and each is centered in the top box.
      posLocatioNum = posListName;
			posLocatioNum.Y += font.LineSpacing;
      posLocatioNum.X = rect.X + rect.Width / 2 - messageQuestionWidth / 2;
      
      
      // Icons and slider positions
      rect = overlayCurrent.rect;
      // rect now holds the speed and accuracy box; the two icons stack at its left, one icon
      // height apart.
      posIconTime = new Rectangle(rect.X + (int)pad.X, rect.Y + (int)pad.Y, timeIconWidth, iconSize);
      posIconDistance = new Rectangle(rect.X + (int)pad.X, rect.Y + posIconTime.Height + (int)pad.Y, distanceIconWidth,
      														  iconSize);
      // The units start at the box's horizontal center near its bottom, and Update right-aligns
      // the distance against this point.
      posUnits = new Vector2(rect.X + rect.Width / 2, rect.Y + rect.Height - (int)pad.Y - (int) (font.LineSpacing * 0.66f));

      
      // Score and points needed position
      rect = overlayScore.rect;
      // rect now holds the score box.
      posMessageScore = new Vector2(rect.X + (int)pad.X, rect.Y + (int) (font.LineSpacing * 0.66f));
      if(isChallenge) {
      	posMessageNextLevel = posMessageScore;
				posMessageNextLevel.Y += font.LineSpacing;
				posNextLevel = posMessageNextLevel;
				// Needs stringPointsNeeded, which NewQuestion sets before calling this method.
				posNextLevel.X = rect.X + rect.Width - (int)pad.X - (int)font.MeasureString(stringPointsNeeded).X;
      }
      // Recomputes the score position now that the score box exists.
      UpdateScoreQuestion(stringScore);
      
      // Sliders
      slidersWidth = maxWidth - 3 * (int)pad.X - posIconTime.Width;
      // Each slider starts one pad right of its icon; the speed slider is raised by 4 pixels.
      sliderSpeed.Initialize(this.ScreenManager.GraphicsDevice,
                             new Rectangle(posIconTime.X + posIconTime.Width + (int) pad.X, posIconTime.Y - 4,
                                           slidersWidth, posIconTime.Height), null);
      sliderAcc.Initialize(this.ScreenManager.GraphicsDevice,
                           new Rectangle(posIconDistance.X + posIconDistance.Width + (int) pad.X, posIconDistance.Y,
                                         slidersWidth, posIconDistance.Height), null);
    }
    
    /// <summary>
    /// Sets the score and points-needed text for the mode first, because the layout measures them,
    /// then redoes the layout, since the question text width can change.
    /// </summary>
    public void NewQuestion() {
    	if(isChallenge) {
      	// Once no more points are needed, the localized OK text replaces the number.
      	if(ScreenManager.session.score.pointsNeeded > 0)
      		stringPointsNeeded = Utils.formatIntegerWithSpaces(ScreenManager.session.score.pointsNeeded);
      	else
      		stringPointsNeeded = messageOK;
      	stringScore = ScreenManager.session.score.totalScoreChallengeString;
    	} else
    		stringScore = ScreenManager.session.score.totalScoreSessionString;
      InitializeOverlayScore();
      // Cleared so nothing from the last answer shows until Update and the Notify calls fill these
      // values again.
      stringAccuracy = null;
      stringTimePts = null;
      stringAccPts = null;
      perfectAccuracy = false;
    }
    
    /// <summary>
    /// Must be called before NewQuestion, which reads isChallenge and listName, and before anything
    /// is drawn.
    /// </summary>
    public void Initialize(LocationData.ListID listID, bool isChallenge) {
      this.isChallenge = isChallenge;
      listName = ScreenManager.gameCallBacks.ListName(listID);
      
      IsPopup = true;
      initialized = true;
		}
	}
}
