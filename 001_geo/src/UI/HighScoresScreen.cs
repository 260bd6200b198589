using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameScreenID = geo.UI.ScreenManager.GameScreenID;
using HighScores = geo.GeoGame.UserData.HighScores;
using HSList = geo.GeoGame.UserData.HighScores.HSList;

namespace geo.UI
{
	public class HighScoresScreen : GameScreen
	{
		//local variables
		private Texture2D listIcon=null;
		private int titleWidth;
		private Rectangle posArrowLeft;
		private Rectangle posArrowRight;
		private string titlePrefix;

		//exterally bound variables
		GeoGame.UserData userData;

		//pre-localized page content
		String messageRank;
		String messagePlayer;
		String messageScore;
		String messageAverageAccStart;
		String messageAverageSpeed;
		String messageNoScoreYet;

		//data columns
		String columnRank;
		String columnName;
		String columnScore;
		String columnAvgAcc;
		String columnAvgSpeed;

		Vector2 posRanks;
		Vector2 posNames;
		Vector2 posScores;
		Vector2 posAccuracy;
		Vector2 posSpeed;

		//the list being displayed
		HSList.ID currentList;

		public HighScoresScreen(ScreenManager m, GeoGame.UserData userData)
			: base(m)
		{
			ID = GameScreenID.HighScores;
			this.title = "HIGH_SCORES";
			this.userData = userData;
		}

		public override void Enable()
		{
			Enable (HSList.ID.Challenge); //default to challenge list
		}

		public void Enable(HSList.ID id)
		{
			currentList = id;
			// Columns and title are rebuilt before the screen becomes visible, so Draw never shows
			// a previous list's content.
			updateCurrentList();
			base.Enable();
		}

		public override void resolveStrings(Localization locales)
		{
			base.resolveStrings(locales);

			// title still holds the resolved base title here; it is kept as a prefix because
			// updateCurrentList overwrites title with prefix plus list name.
			titlePrefix = title; //prefix

			//static column titles
			messageRank = Utils.newLine + Utils.newLine;
			messagePlayer = locales.get("PLAYER")+"   "+Utils.newLine + Utils.newLine;
			messageScore = locales.get("SCORE")+"    "+Utils.newLine + Utils.newLine;
			messageAverageAccStart = locales.get("AVERAGE")+Utils.newLine+
				locales.get("SCORE_MESSAGE_ACCURACY")+Utils.newLine;
			messageAverageSpeed = locales.get("AVERAGE")+Utils.newLine+locales.get("SPEED")+Utils.newLine+
				"("+locales.get("SCORE_MESSAGE_SECONDS")+")";
			messageNoScoreYet = locales.get("NO_SCORE_YET");
		}

        public override void HandleInput(Input.Action action)
        {
			// Confirm is treated as back, so either key closes the screen; left and right still
			// fall through to the switch below.
			if (action == Input.Action.MENU_BACK || action == Input.Action.ACTIVATE)
			{
				base.HandleInput(Input.Action.MENU_BACK);
			}

			switch (action)
			{
				//next/previous score page
				case Input.Action.MENU_LEFT:
					// Stepping back from the first list wraps to the last: casting -1 back to the
					// enum is caught below and replaced with nbLists-1, so list ids must run
					// 0..nbLists-1 with no gaps.
					currentList = currentList-1;
					if (currentList == (HSList.ID)(-1)) currentList = (HSList.ID)(HighScores.nbLists-1);
					updateCurrentList();
					break;
				case Input.Action.MENU_RIGHT:
					// Modulo wraps forward from the last list to the first, e.g. with 3 lists id 2
					// becomes (2+1)%3 = 0.
					currentList = (HSList.ID)((((int)currentList)+1)%HighScores.nbLists);
					updateCurrentList();
					break;
			}
        }

		//update content of columns for current score list
		public void updateCurrentList()
		{
			List<HSList.Score> ScoreList = userData.highScores.Get(currentList);

			listIcon = ScreenManager.ListIcon(currentList);

			columnRank=""; columnName=""; columnScore=""; columnAvgAcc=""; columnAvgSpeed="";

			//add headers
			columnRank += messageRank + Utils.newLine + Utils.newLine;
			columnName += messagePlayer + Utils.newLine + Utils.newLine;
			columnScore += messageScore + Utils.newLine + Utils.newLine;
			columnAvgAcc += messageAverageAccStart + "(" + userData.settings.units + ")" + Utils.newLine
				+Utils.newLine;
			columnAvgSpeed += messageAverageSpeed + Utils.newLine + Utils.newLine;

			//title
			title = titlePrefix + " / " + userData.highScores.ListName(currentList);
			// The title width includes the list icon and its padding, so centring below and the
			// overlay width both allow room for the icon.
			titleWidth = (int)(ScreenManager.Font.MeasureString (title).X 
				+ (listIcon != null ? PadBig.X + listIcon.Width : 0));

			titlePos = new Vector2(
				overlay.rect.X + overlay.rect.Width/2 - titleWidth/2,
				titlePos.Y);

			// With no scores, only the score column gets the message, pushed down by nbScore/2
			// blank lines so it sits about halfway down the score area.
			if (ScoreList.Count == 0) //there are no high scores for this score set
			{

				for (int i=0; i< HSList.nbScore/2; i++) columnScore+=Utils.newLine;
				columnScore+=messageNoScoreYet;
				return;
			}

			//fill in the columns with the scores we found for the current score set
			int rank = 1;
			foreach(HSList.Score score in ScoreList)
			{
				string newLine = "";
				// The last row gets no trailing line break, so each column's measured height
				// covers only the real rows.
				if (rank != ScoreList.Count) newLine = Utils.newLine;

				columnRank += rank+newLine;
				columnName += score.playerName+newLine;
				columnScore += Utils.formatIntegerWithSpaces(score.score) + newLine;
				columnAvgAcc += Utils.formatDistance(userData.settings.units,score.averageAccuracyMiles) + newLine;
				columnAvgSpeed += Utils.formatSpeed(score.averageSpeedMilliSec)+ newLine;
				rank+=1;
			}
		}

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = ScreenManager.SpriteBatch;
			SpriteFont font = ScreenManager.Font;

			//pre-calculated page components
			if (overlay.rect == Rectangle.Empty) InitializeOverlayHighScores();

			//draw
			sb.Begin();

			//draw lsit icon next to the title
			DrawTitle (gameTime); //predeclared title

			if (listIcon != null)
			{
				// The icon is placed one pad to the right of the title text, half a line below the
				// top of the title bar.
				sb.Draw(listIcon,
					new Rectangle((int)(titlePos.X+PadBig.X+font.MeasureString(title).X),
						overlayTitle.rect.Y+(int)(ScreenManager.Font.LineSpacing*0.5f),
						listIcon.Width,
						listIcon.Height),
					colorOverlay());
			}

			//do a big box
			DrawOverlay (gameTime, overlay, colorOverlay (),false);

			//draw OK (return to main menu)
			DrawOKBack (gameTime);

			//draw ranks, names, scores and so on (the columns, as they were stored previously)
			sb.DrawString(font,columnRank,posRanks,colorText());
			sb.DrawString(font,columnName,posNames,colorText());
			sb.DrawString(font,columnScore,posScores,colorText());
			sb.DrawString(font,columnAvgAcc,posAccuracy,colorText());
			sb.DrawString(font,columnAvgSpeed,posSpeed,colorText());

			//draw pulsing arrows like the ones you see next to a Button
			sb.Draw(ScreenManager.textures.arrowRight,
				posArrowLeft,
				null,
				Utils.ColorWhitePulsing(gameTime),0,Vector2.Zero,SpriteEffects.FlipHorizontally,0);

			sb.Draw(ScreenManager.textures.arrowRight,
				posArrowRight,
				null,
				Utils.ColorWhitePulsing(gameTime),0,Vector2.Zero,SpriteEffects.None,0);

			sb.End();
        }

		//pre-calculate the apperance of the high score overlay with allocated space, positions of all the font strings
		private void InitializeOverlayHighScores()
		{
			SpriteFont font = ScreenManager.Font; //use  the main font

			Vector2 pad = PadBig;

			// A name of nbLettersName Z characters stands for the widest name a player can enter.
			string sampleName = ""; for (int i=0; i< nbLettersName; i++) sampleName+="Z";
			
			// Height allows a padding band above and below plus nbScore rows and four header
			// lines; the headers use two lines of text and two blank lines.
			int height = (2*(int)pad.Y + (4+HSList.nbScore)*font.LineSpacing);

			int width = 
				2*(int)pad.X +  //inner pads around color overlay
				4*(int)pad.X;  //padding between columns

			//determine which is widest string in each column pair (title + some number)
			//this determines where the next column will start -> we don't overlap
			int colRanks = (int)Math.Max(font.MeasureString(columnRank).X, font.MeasureString (HSList.nbScore.ToString()).X);
			int colNames = (int)Math.Max(font.MeasureString(columnName).X, font.MeasureString (sampleName).X);
			int colScore = (int)Math.Max(font.MeasureString(columnScore).X, font.MeasureString (Utils.formatIntegerWithSpaces(GeoGame.Session.Score.MaxMax)).X);
			int colAcc = (int)Math.Max(font.MeasureString(columnAvgAcc).X, font.MeasureString (Utils.formatIntegerWithSpaces(99999)).X);
			int colSpeed = (int)Math.Max(font.MeasureString(columnAvgSpeed).X, font.MeasureString ("99.9").X);

			width += colRanks+colNames+colScore+colAcc+colSpeed;

			// The overlay widens if needed so the title plus a pad on each side fits.
			width = Math.Max(width,titleWidth + (int)(2*PadBig.X)); //title must fit

			//overlay started
			int x = 2 * (int)PadBig.X;
			int y = ScreenManager.GraphicsDevice.Viewport.Height / 2 - height/2;
			overlay.Initialize(new Rectangle(x, y, width, height),this);

			//setup title overlay segment
			UpdateOverlayTitle();

			//setup back arrows
			int arrowSize = (int)(PadBig.X*ratioArrowSizeToFontPad);
			// The arrow is smaller than the pad, and is centred inside the pad space at each end
			// of the title bar.
			Vector2 arrowPos = new Vector2(overlayTitle.rect.X+ (int)(PadBig.X*(1-ratioArrowSizeToFontPad)*0.5f), 
				overlayTitle.rect.Y + overlayTitle.rect.Height/2 - arrowSize/2);
			posArrowLeft = new Rectangle((int)arrowPos.X,(int)arrowPos.Y,arrowSize,arrowSize);

			arrowPos.X = overlayTitle.rect.X+ overlayTitle.rect.Width - arrowSize - (int)(PadBig.X*(1-ratioArrowSizeToFontPad)*0.5f);
			posArrowRight = new Rectangle((int)arrowPos.X,(int)arrowPos.Y,arrowSize,arrowSize);
			
			//calculate positions for the columns
			y = overlay.rect.Y;
			int columnsY = y + (int)pad.Y;

			posRanks = new Vector2(x+PadBig.X,columnsY);
			
			// Each column starts after the previous column's reserved width plus one pad, matching
			// the four inter-column pads counted in width.
			posNames = new Vector2(posRanks.X+colRanks+(int)pad.X,columnsY);
			posScores = new Vector2(posNames.X+colNames+(int)pad.X,columnsY);
			posAccuracy = new Vector2(posScores.X+colScore+(int)pad.X,columnsY);
			posSpeed = new Vector2(posAccuracy.X+colAcc+(int)pad.X,columnsY);
		}

		//number of letters the name can contain
		public static int nbLettersName = 10;
	}
}
