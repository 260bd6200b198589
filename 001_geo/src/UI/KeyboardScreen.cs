/*
 * Shows a centred modal overlay holding a virtual keyboard for entering a name, with a footer of
 * three button hints. Input reaches the keyboard only while the screen is active, and callers read
 * the typed text and completion state through Value and Finished. resolveStrings must run before
 * Draw, because it fills the labels and the footer width used to centre them.
 * InitializeKeyboardScreen must also run before drawing, because it initialises the keyboard and
 * sizes the overlay from it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using geo.Input;
using Action = geo.Input.Action;

namespace geo.UI
{
	public class KeyboardScreen : GameScreen
	{
		Utils.UI.VirtualKeyboard keyboard; 
		string buttonOk;
		string buttonDelete;
		string buttonFinish;
		/// <summary>
		/// Total footer width in pixels, set in resolveStrings and 0 until then.
		/// </summary>
		int buttonFooterWidth;

		public String Value
		{
			get
			{
				return keyboard.Value;
			}
		}

		public bool Finished 
		{
			get
			{
				return keyboard.Finished;
			}
		}
			
		public KeyboardScreen(ScreenManager m,  
				Texture2D texKeySmall, Texture2D texKeyLarge) : base(m) 
		{ 
			ID = ScreenManager.GameScreenID.Keyboard;
			title = "ENTER_YOUR_NAME";

			keyboard = new Utils.UI.VirtualKeyboard(texKeySmall, texKeyLarge);
		}

		public override void Draw(GameTime gameTime)
		{ 
			ScreenManager.SpriteBatch.Begin (); 

			DrawOverlay (gameTime, overlay, colorOverlay(), false);

			DrawTitle (gameTime);

			// The keyboard is placed at the overlay's top-left corner, inset by PadBig.
			keyboard.render(ScreenManager, gameTime,overlay.rect.X + (int)PadBig.X, overlay.rect.Y + (int)PadBig.Y, TransitionAlpha);
 
			// The footer starts half its width left of the screen centre and sits one line plus
			// PadBig above the overlay's bottom. Each label is drawn a third of a line below its
			// icon's top.
			Vector2 pos = new Vector2( ScreenManager.GraphicsDevice.Viewport.Width/2-buttonFooterWidth/2, overlay.rect.Y + overlay.rect.Height - PadBig.Y - ScreenManager.Font.LineSpacing);

			ScreenManager.SpriteBatch.Draw (ScreenManager.textures.buttonA, new Rectangle ((int)pos.X,(int)pos.Y,ScreenManager.textures.buttonA.Width,ScreenManager.textures.buttonA.Height),colorOverlay());
			pos.X += ScreenManager.textures.buttonA.Width + PadSmall.X;
			ScreenManager.SpriteBatch.DrawString (ScreenManager.Font, buttonOk, new Vector2(pos.X, pos.Y + ScreenManager.Font.LineSpacing * 0.33f), colorText());

			pos.X += ScreenManager.Font.MeasureString (buttonOk).X + PadBig.X;
			ScreenManager.SpriteBatch.Draw (ScreenManager.textures.buttonB, new Rectangle ((int)pos.X,(int)pos.Y,ScreenManager.textures.buttonB.Width,ScreenManager.textures.buttonB.Height),colorOverlay());
			pos.X += ScreenManager.textures.buttonB.Width + PadSmall.X;
			ScreenManager.SpriteBatch.DrawString (ScreenManager.Font, buttonDelete, new Vector2(pos.X, pos.Y + ScreenManager.Font.LineSpacing * 0.33f), colorText());

			pos.X += ScreenManager.Font.MeasureString (buttonDelete).X + PadBig.X;
			ScreenManager.SpriteBatch.Draw (ScreenManager.textures.buttonX, new Rectangle ((int)pos.X,(int)pos.Y,ScreenManager.textures.buttonX.Width,ScreenManager.textures.buttonX.Height),colorOverlay());
			pos.X += ScreenManager.textures.buttonX.Width + PadSmall.X;
			ScreenManager.SpriteBatch.DrawString (ScreenManager.Font, buttonFinish, new Vector2(pos.X, pos.Y + ScreenManager.Font.LineSpacing * 0.33f), colorText());

			ScreenManager.SpriteBatch.End (); 
		}

		public override void resolveStrings (Localization locales)
		{
			base.resolveStrings (locales);

			buttonOk = locales.get ("OK");
			buttonDelete = locales.get ("DELETE");
			buttonFinish = locales.get ("FINISH");
			// The width sums the three labels, three icons, a small gap after each icon and two
			// big gaps between groups. buttonA's width is used for all three icons, so centring
			// holds when the B and X icons are equally wide.
			buttonFooterWidth = (int)ScreenManager.Font.MeasureString (buttonOk).X + (int)ScreenManager.Font.MeasureString (buttonDelete).X + (int)ScreenManager.Font.MeasureString (buttonFinish).X + 3 * ScreenManager.textures.buttonA.Width + 3 * (int)PadSmall.X + 2 * (int)PadBig.X;
		}

		public override void HandleInput(Action action)
		{
			if (ScreenState == ScreenManager.ScreenState.Active)
			{
				keyboard.HandleInput (action);
			}
		}

		public void InitializeKeyboardScreen()
		{
			// The keyboard is initialised first because its Width and Height size the overlay. The
			// overlay adds PadBig on each side plus one line for the footer.
			keyboard.Initialize (ScreenManager.GraphicsDevice, ScreenManager.Font);

			int overlayWidth = keyboard.Width + 2 * (int)PadBig.X;
			int overlayHeight = keyboard.Height + 2 * (int)PadBig.Y + ScreenManager.Font.LineSpacing;
			var overlayRect = new Rectangle(ScreenManager.GraphicsDevice.Viewport.Width / 2 - overlayWidth / 2, 
				ScreenManager.GraphicsDevice.Viewport.Height / 2-overlayHeight / 2, 
				overlayWidth, overlayHeight);
			overlay.Initialize (overlayRect, this);
			UpdateOverlayTitle ();
		}
	}
}
