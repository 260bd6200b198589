using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

#region MessageBoxScreen



/** Ecran de message.
 * 
 * Cette classe permet d'afficher un message √† l'√©cran et de mettre le jeu en pause le temps que l'utilisateur appuie
 * sur une touche pour quitter cet √©cran.
 * */
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
	/// <summary>
	/// Pop-up that raises Accepted or Cancelled and then closes itself.
	/// </summary>
	public class MessageBoxScreen : GameScreen {
		private string message;
		public SpriteFont font;
		private MenuScreen.OverlayTypeY positionY;
		
		public string Message
		{
			get { return message; }
			set { message = value; }
		}
		
		public event EventHandler<EventArgs> Accepted;
		public event EventHandler<EventArgs> Cancelled;
		
		public MessageBoxScreen(ScreenManager m, ScreenManager.GameScreenID ID, string message)
				:this(m, ID, message, MenuScreen.OverlayTypeY.Center) {}
		
		public MessageBoxScreen(ScreenManager m, ScreenManager.GameScreenID ID, string message,
		                        MenuScreen.OverlayTypeY positionY) :base(m) {
			this.ID = ID;
			// Saving box appears almost at once (1 ms transition).
			if(ID == ScreenManager.GameScreenID.Saving)
				TransitionOnTime = TimeSpan.FromMilliseconds(1);
			
			this.message = message;
			IsPopup = true;
			
			this.positionY = positionY;
		}
		
		
		public override void resolveStrings(Localization locales) {
			// The Intro box keeps its message unresolved, and Draw never shows it.
			if(ID == ScreenManager.GameScreenID.Intro)
				return;
			
			base.resolveStrings(locales);
			if(message != "")
				message = locales.get(message);
			
			// The two extra line breaks are measured with the text, so the box grows by two lines
			// and the text sits above the centre.
			if(ScreenManager.isOKBackScreen(ID))
				message = message + Utils.newLine + Utils.newLine;
		}
		
		#region Handle Input
		
		/// <summary>
		/// R√©pond √† l'appui d'un bouton.
		/// Dans notre cas le bouton Accept (ENTREE) ou Cancel (ESC) nous font quitter la boite de message.
		/// </summary>
		public override void HandleInput(Input.Action action) {
			if(action == Input.Action.ACTIVATE) {
				// Handlers receive null EventArgs. Disable runs whether or not anyone subscribed.
				if(Accepted != null)
					Accepted(this, null);
				Disable();
			}
			else if(action == Input.Action.MENU_BACK) {
				if(Cancelled != null)
					Cancelled(this, null);
				Disable();
			}
		}
		
		#endregion
		
		#region Draw
		
		/// <summary>
		/// Draws the message box.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			//First call after messages are displayed.
			if(overlay.rect == Rectangle.Empty)
				InitializeOverlayMessageBox();
			base.Draw(gameTime);
			
			if(ID == ScreenManager.GameScreenID.Intro)
				return; // No message.
			
			// Draw this message.
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			font = ScreenManager.Font;

			// Calculate message position. Centered.
			Vector2 messageSize = font.MeasureString(message);
			// Centres text in the overlay: overlay X 100, width 200, text 80 wide gives X = 100 +
			// 100 - 40 = 160.
			Vector2 messagePosition = new Vector2(overlay.rect.X + (int) (overlay.rect.Width * 0.5f) - (int) (messageSize.X * 0.5f),
			                                      overlay.rect.Y + (int) (overlay.rect.Height * 0.5f) - (int) (messageSize.Y* 0.5f));

			Color color;
			
			// Pulsing Text color while the message is displayed before Pressed Any Key:
			if(ID == ScreenManager.GameScreenID.PressAnyKey)
				color = Utils.ColorWhitePulsing(gameTime);
			else
				color = colorText();
			
			spriteBatch.Begin();
			spriteBatch.DrawString(font, message, messagePosition, color);
			spriteBatch.End();
		}
		
		
		/// <summary>
		/// Initialize the overlay for centered messages.
		/// </summary>
		public void InitializeOverlayMessageBox() {
			// Runs only while overlay.rect is Empty, so changing Message later does not resize the
			// box. Size is the measured text plus pad on each side.
			Vector2 pad;
			if(ID == ScreenManager.GameScreenID.PressAnyKey)
				pad = PadSmall;
			else
				pad = PadBig;
			
			int viewportWidth = this.ScreenManager.GraphicsDevice.Viewport.Width;
			int viewportHeight = this.ScreenManager.GraphicsDevice.Viewport.Height;

			Vector2 size = this.ScreenManager.Font.MeasureString(message);
			int width = (int) (size.X) + (int)(2 * pad.X);
			int height = (int) (size.Y) + (int)(2 * pad.Y);
			
			int posX = viewportWidth / 2 - width / 2;
			int posY = (-1);
			switch(positionY) {
			// Any other value falls through to Center.
			default:
			case MenuScreen.OverlayTypeY.Center:
				posY = viewportHeight / 2 - height / 2;
				break;

			case MenuScreen.OverlayTypeY.Down:
				// Uses PadBig.Y as the bottom margin even when the box itself uses PadSmall.
				posY = this.ScreenManager.GraphicsDevice.Viewport.Height - (int) PadBig.Y - height;
				break;
			}
			
			overlay.Initialize(new Rectangle(posX, posY, width, height), this);
		}
		
		#endregion
	}
}
#endregion
