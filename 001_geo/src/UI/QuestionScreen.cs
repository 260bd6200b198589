/*
 * Shows a quiz prompt on a gameplay screen. NewQuestion picks localized name and detail text for
 * the question type, appends a formatted population when one is known, word-wraps the name, then
 * sizes and places the panel and works out where each text goes. Draw renders both strings over
 * the overlay set up in NewQuestion, and draws nothing while no name message has been set. The
 * label prefixes start as localization keys, so resolveStrings must run before NewQuestion for the
 * labels to appear translated.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace geo.UI
{
	public class QuestionScreen : GameScreen
	{
		public enum Type
		{
			NameCountryContinent,
			NameCountry,
			NameProvince
		}
		
		private Type type;
	
		private string locName;
		
		private string country;
		
		private string continent;
		
		private string province;
		
		private string messageLocName;
		
		private string messageLocDetails;
		
		private SpriteFont font;
		
		private Vector2 pad;
		
		private int startPosX;
		
		/// <summary>
		/// Each prefix holds a localization key until resolveStrings replaces it with its
		/// translation.
		/// </summary>
		private string prefixCountry = "COUNTRY";
		
		private string prefixContinent = "CONTINENT";
		
		private string prefixState = "STATE";
		
		private string prefixPopulation = "POPULATION";
		
		private Vector2 messageLocNamePos = Vector2.Zero;
		
		private Vector2 messageLocDetailsPos = Vector2.Zero;
		
		public QuestionScreen(ScreenManager m) : base(m)
		{
			ID = ScreenManager.GameScreenID.Question;
			font = ScreenManager.Font;
			pad = PadSmall;
		}
	
		public override void resolveStrings(Localization locales)
		{
			prefixCountry = locales.get(prefixCountry);
			prefixContinent = locales.get(prefixContinent);
			prefixState = locales.get(prefixState);
			prefixPopulation = locales.get(prefixPopulation);
		}
		
		public override void HandleInput(geo.Input.Action action)
		{
		}
		
		/**
		 * pop is the number of inhabitants, -1 when unknown.
		 */
		public void NewQuestion( Type type,
				int locNameID, int countryID, int continentID, int provinceID,
				int pop,
				Localization locales)
		{
			this.type = type;
			
			Rectangle rect;
			int desiredWidth, desiredHeight, x, y;
			// Each case sets only the fields its type uses; the other location fields keep their
			// earlier values.
			switch(type)
			{
			case Type.NameCountry :
				this.locName = locales.get(locNameID);
				this.country = locales.get(countryID);
				this.messageLocName = this.locName;
				this.messageLocDetails = this.prefixCountry+" : "+this.country;
				break;
			case Type.NameCountryContinent:
				this.locName = locales.get(locNameID);
				this.country = locales.get(countryID);
				this.continent = locales.get(continentID);
				this.messageLocName = this.locName;
				this.messageLocDetails = this.prefixCountry+" : "+this.country+Utils.newLine
					+ this.prefixContinent+" : "+this.continent;
				break;
			case Type.NameProvince:
				this.locName = locales.get(locNameID);
				this.province = locales.get(provinceID);
				this.messageLocName = this.locName;
				this.messageLocDetails = this.prefixState+" : "+this.province;
				break;
			}
			
			
			// A population of -1 means unknown, so no population line is added.
			if(pop!=-1){
				this.messageLocDetails = this.messageLocDetails+Utils.newLine+this.prefixPopulation+" : "+formatPop(pop);
			}
			
			
			int maxWidth = ScreenManager.QuestionMaxWidth;
			
			//wordWrap
			messageLocName = Utils.WrapStringWidth(messageLocName, font, maxWidth);
			
			
			// Only the name is wrapped to the maximum width; the details text is measured as
			// built.
			Vector2 messageLocNameSize = font.MeasureString(messageLocName);
			Vector2 messageLocDetailsSize = font.MeasureString(messageLocDetails);
			
			// For example, with a 200x30 name, 150x60 details and a 10x8 pad, the panel is 220
			// wide and 30+60+24 = 114 high.
			desiredWidth = (int)Math.Max(messageLocNameSize.X,messageLocDetailsSize.X) + 2* (int)pad.X;
			desiredHeight = (int)messageLocNameSize.Y + (int)messageLocDetailsSize.Y + 3 * (int)pad.Y;
			
			Viewport viewP = ScreenManager.GraphicsDevice.Viewport;
			x = viewP.Width/2 - desiredWidth/2;
			
			
			//placed so that it doesnt overlap with score
			x = ScreenManager.QuestionX_SoThatItDoesNotCoverScore(x,desiredWidth);
			
			// The panel's bottom edge sits at this fraction of the viewport height.
			y = (int)(ScreenManager.GraphicsDevice.Viewport.Height * decalageYRatioForGamePlayScreens) - desiredHeight;
			rect = new Rectangle(x,y,desiredWidth, desiredHeight);
			
			overlay.Initialize(rect, this);
			
			
			
			
			startPosX = x;
			messageLocNamePos.X = rect.X + rect.Width/2 - (int)(messageLocNameSize.X/2);
			// The three vertical pads are split as 1.5 above the name, 1 between the texts and 0.5
			// below the details.
			messageLocNamePos.Y =rect.Y + (int)(1.5f * pad.Y);
			// The name is centred horizontally, while the details are left-aligned one pad in from
			// the panel edge.
			messageLocDetailsPos.X = rect.X + (int)pad.X;
			messageLocDetailsPos.Y = messageLocNamePos.Y + (int)messageLocNameSize.Y + pad.Y;
		}
		
		public override void Draw(GameTime gameTime)
		{
			if(messageLocName==null)
				return;
			
			base.Draw(gameTime);
			
	        ScreenManager.SpriteBatch.Begin();
			ScreenManager.SpriteBatch.DrawString(font, messageLocName, messageLocNamePos, colorText());
			ScreenManager.SpriteBatch.DrawString(font, messageLocDetails, messageLocDetailsPos, colorText());
	        ScreenManager.SpriteBatch.End();
			
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		/// <summary>
		/// For example, 2500000 gives "2.5 Millions" (decimal separator from the current culture)
		/// and 12345 gives "12.345". Exactly 1000000 falls to the thousands branch and gives
		/// "1000.000", while exactly 1000 gives "1000".
		/// </summary>
		private static string formatPop(int p)
		{
			if(p > 1000000)
				return ((float)p/1000000f).ToString("0.0")+" Millions";
			 
			if(p > 1000)
			{
				int left = p/1000;
				// The remainder is padded to three digits, so 12005 gives "12.005".
				return ""+left.ToString()+"."+(p-left*1000).ToString("000");
			}
			
			return p.ToString();
		}
	}
}
