/*
 * Lets the user set sensitivity on a nine-step slider inside a centred overlay. Left and right
 * send a change of -1 or +1 to ScreenManager.settingChanged, and confirm or back leaves the
 * screen. Disable starts a background settings save when the callbacks report one is needed. On
 * the first Draw, the overlay is sized and the message, slider, knob and nine tick positions are
 * computed once. After that, the knob moves only when the stored speed ratio changes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using geo.Input;
using System.Collections.Generic;
using Action = geo.Input.Action;

namespace geo.UI
{
	class OptionsSensitivityScreen : GameScreen
	{
		private string currentString;
		/// <summary>
		/// Holds the localisation key until resolveStrings replaces it with the translated text.
		/// </summary>
		private string message = "OPTIONS_SENSITIVITY_MESSAGE"; 
		private Vector2 messagePos = Vector2.Zero;
		private Vector2 currentStringPos = Vector2.Zero;
		private Rectangle sliderRect = Rectangle.Empty;
		private Rectangle buttonRect = Rectangle.Empty;
		/// <summary>
		/// -1 means no value has been read yet, so the first UpdatePos sees a change unless
		/// speedRatio returns -1.
		/// </summary>
		private float currentS = -1;
		private float previousS = -1;

		private List<TraitVertical> traitsVerticaux;

		public OptionsSensitivityScreen(ScreenManager m) : base(m) {
			title = "SENSITIVITY"; 
			ID = ScreenManager.GameScreenID.Sensitivity;
		} 

		public override void resolveStrings (Localization locales)
		{
			base.resolveStrings (locales);

			message = locales.get (message);
		}

		public override void HandleInput(Action action)
		{
			switch (action)
			{
			case Action.MENU_LEFT:
				ScreenManager.settingChanged (GeoGame.UserData.Settings.ID.Sensitivity, -1);
				break;
			case Action.MENU_RIGHT:
				ScreenManager.settingChanged (GeoGame.UserData.Settings.ID.Sensitivity, 1);
				break;
			case Action.ACTIVATE:
			case Action.MENU_BACK:
				ScreenManager.Back (); 
				break;
			default:
				break;
			}
		} 

		public override void Draw(GameTime gameTime)
		{
			// The overlay is sized on the first draw, before base.Draw runs.
			if( overlay.rect == Rectangle.Empty )
			{
				UpdateOverlaySensitivity();
			}

			base.Draw (gameTime);

			// A zero messagePos means the layout has not been computed yet.
			if (messagePos == Vector2.Zero)
				InitializePos ();
			UpdatePos ();

			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			SpriteFont titleFont = ScreenManager.Font;

			spriteBatch.Begin ();

			spriteBatch.DrawString (titleFont, message, messagePos, colorText());

			spriteBatch.Draw (ScreenManager.textures.sensitivitySlider, sliderRect, colorAlpha(Color.White));

			foreach (TraitVertical trait in traitsVerticaux) 
			{
				spriteBatch.DrawString (titleFont, trait.str, trait.strPos, colorText());
				spriteBatch.Draw (ScreenManager.textures.blank, trait.rect, colorAlpha(Color.Black));
			}

			spriteBatch.Draw (ScreenManager.textures.sensitivityButton, buttonRect, colorAlpha(Color.Red));

			spriteBatch.End ();
		}

		private void InitializePos()
		{
			Vector2 messageSize = ScreenManager.Font.MeasureString (message);
			messagePos.X = overlay.rect.X + (overlay.rect.Width / 2) - (messageSize.X / 2.0f);
			// The message's bottom edge sits at a quarter of the overlay height.
			messagePos.Y = overlay.rect.Y + (overlay.rect.Height * 0.25f) - (messageSize.Y / 1.0f);

			sliderRect = overlay.rect;
			// The slider takes two thirds of the overlay width, keeps its texture's aspect ratio,
			// is centred horizontally and has its top at 40% of the overlay height.
			sliderRect.Width = (int)(sliderRect.Width * 0.66f);
			float ratio = (float)ScreenManager.textures.sensitivitySlider.Height / (float)ScreenManager.textures.sensitivitySlider.Width;
			sliderRect.Height = (int)(sliderRect.Width * ratio);
			sliderRect.X += (overlay.rect.Width/2) - (sliderRect.Width/2);
			sliderRect.Y += (int)(overlay.rect.Height * 0.40f);

			buttonRect = sliderRect;
			// The knob is three slider heights tall and raised by one slider height, so it is
			// centred on the slider. For example, a slider at Y 200 with height 20 gives a knob
			// from 180 to 240.
			buttonRect.Height *= 3;
			buttonRect.Y -= (int)(buttonRect.Height * (1f / 3f));
			buttonRect.Width = (int)(buttonRect.Height * ((float)ScreenManager.textures.sensitivityButton.Width/(float)ScreenManager.textures.sensitivityButton.Height));

			currentStringPos.Y = buttonRect.Y + buttonRect.Height + (int)(ScreenManager.GraphicsDevice.Viewport.Height * 0.02f);

			traitsVerticaux = new List<TraitVertical>();
			// Ticks 1 to 9 fall at 10% to 90% of the slider width, with labels below the knob and
			// a gap of 2% of the viewport height.
			for (int i = 1; i <= 9; i++)
				traitsVerticaux.Add(new TraitVertical(i, decalageInSlider(i), buttonRect.Y + buttonRect.Height + (int)(ScreenManager.GraphicsDevice.Viewport.Height * 0.02f), ScreenManager.Font, ScreenManager.GraphicsDevice.Viewport.Width, sliderRect.Height, sliderRect.Y));
		}

		private void UpdatePos()
		{
			// previousS holds last frame's ratio, so positions are recomputed only when the value
			// differs.
			if (currentS != -1)
				previousS = currentS;
			currentS = ScreenManager.userData.settings.speedRatio ();

			if (currentS != previousS)
			{
				currentString = ScreenManager.userData.settings.speedRatioInt.ToString ();
				// The knob is centred on the tick for the current integer speed.
				buttonRect.X = decalageInSlider(ScreenManager.userData.settings.speedRatioInt) - buttonRect.Width / 2;
				currentStringPos.X = buttonRect.X + buttonRect.Width / 2 - ScreenManager.Font.MeasureString (currentString).X / 2;
			}
		}

		/// <summary>
		/// Maps a speed step to slider X plus that many tenths of the slider width. For example, X
		/// 100, width 400 and step 5 give 300.
		/// </summary>
		private int decalageInSlider(int speedInt) { return sliderRect.X + (int)((float)speedInt*(float)sliderRect.Width * 0.10f); }

		public void UpdateOverlaySensitivity()
		{
			var vp = ScreenManager.GraphicsDevice.Viewport;
			// The overlay is half the viewport width and a third of its height, centred.
			int overlayWidth = vp.Width;
			int overlayHeight = ScreenManager.GraphicsDevice.Viewport.Height;

			overlayWidth = (int)(overlayWidth * (0.5f));	
			overlayHeight = (int)(overlayHeight * 0.33f);
			var overlayRect = new Rectangle(vp.Width / 2 - overlayWidth / 2,
				ScreenManager.GraphicsDevice.Viewport.Height / 2 - overlayHeight / 2,
				overlayWidth, overlayHeight);

			overlay.Initialize (overlayRect, this);
		}

		public override void Disable ()
		{
			// A save starts only when the callbacks report changed settings; base.Disable runs
			// either way.
			if (ScreenManager.gameCallBacks.SettingsRequireSaving)
			{
				ScreenManager.gameCallBacks.backgroundLaunchSaveSettings ();
			}
			base.Disable ();
		}
		public class TraitVertical
		{
			public int number;
			public string str;
			public Rectangle rect;
			public Vector2 strPos;

			/// <summary>
			/// The label is centred on decalageX at height decalageY. The 5-pixel bar is centred on
			/// the same X and spans the slider's height from its top.
			/// </summary>
			public TraitVertical(int i, int decalageX, int decalageY, SpriteFont font, int viewPortWidth, int sliderHeight, int sliderY)
			{
				number = i;
				str = i.ToString();
				strPos = new Vector2(decalageX - font.MeasureString(str).X / 2, decalageY);
				rect = Rectangle.Empty;
				rect.Width = 5;
				rect.Height = sliderHeight;
				rect.X = decalageX - rect.Width / 2;
				rect.Y = sliderY;
			}

		}
	}
}
