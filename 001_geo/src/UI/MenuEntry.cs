using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;


namespace geo.UI
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    public class MenuEntry
    {
        /// <summary>
        /// Holds a localization key until resolveStrings replaces it with the translated text.
        /// </summary>
        protected string text;

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<EventArgs> Activated;


        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnActivateEntry()
        {
            if (Activated != null)
                Activated(this, new EventArgs());
        }


        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }


        /// <summary>
        /// Replaces the entry text by its localized string.
        /// </summary>
        public virtual void resolveStrings(Localization locales)
        {
            // Throws if the key is missing. Calling this twice looks up the already translated
            // text as a key.
            text = locales.get(text);
        }
        

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // when the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // The fade is clamped to 0..1 and changes at 4 units per second, so a full transition
            // takes 0.25 s.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            // Draw text, centered on the middle of each line.
            ScreenManager ScreenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.FontMenu;

            spriteBatch.DrawString(font, text, position,
                                   isSelected ? screen.colorTextSelected() : screen.colorText(),
                                   0, screen.ScreenManager.FontDecalageForHalfHeight(font, 0, text), 1, SpriteEffects.None, 0);
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual Vector2 ScreenEstate(MenuScreen screen)
        {
            return new Vector2(screen.ScreenManager.FontMenu.MeasureString(text).X, screen.ScreenManager.FontMenu.LineSpacing);
        }
    }


    /// <summary>
    /// Menu entry that draws its label on the left and a value right-aligned to the overlay. Only
    /// bool, Color, string and EntryImage are handled; any other T throws in Draw and ScreenEstate.
    /// </summary>
    public class MenuEntryValue<T> : MenuEntry
    {
        public T value;
        static float ColorSizeRatioToLine = 0.9F;

        /// <summary>
        /// These are keys, localized in place by resolveStrings.
        /// </summary>
        string ON = "ON";
        string OFF = "OFF";

        public MenuEntryValue(T value, string text) : base(text)
        {
            this.value = value;
        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            ON = locales.get(ON);
            OFF = locales.get(OFF);            
        }

        public override void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            // EntryImage: Text is drawn at the end inside the function because we might need halfheight of drawn image
            if (typeof(T) != typeof(EntryImage))
                base.Draw(screen, position, isSelected, gameTime);

            // Draw text and value
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.FontMenu;

            Color color;
            object o = value;

            if (typeof(T) == typeof(bool))
            {
                string msg;

                // Boxing through object lets the generic value be cast to the type checked by
                // typeof(T).
                if ((bool)o)
                {
                    msg = ON;
                    color = Color.Green;
                }
                else
                {
                    msg = OFF;
                    color = Color.Red;
                }

                spriteBatch.DrawString(font, msg, 
                                       new Vector2(screen.overlay.rect.X + screen.overlay.rect.Width - screen.PadBig.X - screen.ScreenManager.FontMenu.MeasureString(msg).X, position.Y),
                                       screen.colorAlpha(color),
                                       0, screen.ScreenManager.FontDecalageForHalfHeight(font, 0, msg), 1f, SpriteEffects.None, 0f);
            }
            else if (typeof(T) == typeof(Color))
            {
                color = (Color)o;
                Rectangle rect = new Rectangle();
                rect.Width = (int)(screen.ScreenManager.FontMenu.LineSpacing * ColorSizeRatioToLine);
                rect.Height = rect.Width;
                // Lifts the swatch so it sits on the text line. With a LineSpacing of 40 the
                // square is 36 px and its top is 22 px above position.Y.
                rect.Y = (int)position.Y - (int)(screen.ScreenManager.FontMenu.LineSpacing * (1F - ColorSizeRatioToLine / 2F));
                rect.X = screen.overlay.rect.X + screen.overlay.rect.Width - (int)screen.PadBig.X - rect.Width;         

                spriteBatch.Draw(screen.ScreenManager.textures.blank, rect,
                                 screen.colorAlpha(color));                
            }
            else if (typeof(T) == typeof(string))
            {
                spriteBatch.DrawString(font, (string)o,
                                       new Vector2(screen.overlay.rect.X + screen.overlay.rect.Width - screen.PadBig.X - screen.ScreenManager.FontMenu.MeasureString((string)o).X, position.Y), screen.colorText(),
                                       0, screen.ScreenManager.FontDecalageForHalfHeight(font, 0, (string)o), 1F, SpriteEffects.None, 0F);
            }
            else if (typeof(T) == typeof(EntryImage))
            {
                // The label is shifted up by half the height of "AA" in the regular font so it
                // lines up with the image, which is centred on position.Y.
                spriteBatch.DrawString(font, Text, position,
                    screen.colorAlpha(isSelected ? screen.colorTextSelected() : screen.colorText()),0,
                    screen.ScreenManager.FontDecalageForHalfHeight(font,(int)(-screen.ScreenManager.Font.MeasureString("AA").Y)/2,Text),1,SpriteEffects.None, 0);
                ((EntryImage)o).render((int)(screen.overlay.rect.X + screen.overlay.rect.Width - screen.PadBig.X), (int)position.Y, 0,
                                     screen.colorAlpha(Color.White), spriteBatch);
            }
            else
                throw new Exception("type not supported " + typeof(T));
        }

        public override Vector2 ScreenEstate(MenuScreen screen)
        {
            // base get size of the text
            Vector2 v = base.ScreenEstate(screen);
            bool isItString = false;
            string str = "";
            
            // A gap of two large pads separates the label from the value.
            int padForValue = (int)screen.PadBig.X * 2; // Pad between the end of the Text, and the start of the value
            object o = value;

            if (typeof(T) == typeof(bool))
            {
                isItString = true;
                // For text values the label and value are measured as one string, so the width of
                // the label alone is not used.
                str = Text + ((bool)o ? ON : OFF);
            }
            else if (typeof(T) == typeof(String))
            {
                isItString = true;
                str = Text + (string)o;
            }

            if (isItString)
            {
                Vector2 valueDim = screen.ScreenManager.FontMenu.MeasureString(str);
                return new Vector2(valueDim.X + padForValue, valueDim.Y);
            }
            else if (typeof(T) == typeof(Color))
            {
                int colorWidth = (int)(screen.ScreenManager.FontMenu.LineSpacing * ColorSizeRatioToLine);
                return new Vector2(v.X + colorWidth + padForValue, Math.Max(v.Y, colorWidth));
            }
            else if (typeof(T) == typeof(EntryImage))
            {
                EntryImage img = (EntryImage)o;
                // Side effect: this fixes the image size that render needs. ScreenEstate must run
                // before Draw, or render throws.
                img.InitializeTexSize(screen.ScreenManager.GraphicsDevice.Viewport.Height);
                // The row height grows to fit the image plus a small pad above and below.
                return new Vector2(v.X + img.Width + padForValue, Math.Max(v.Y, img.Height + 2F * screen.PadSmall.Y));
            }
            else
                throw new Exception("not supported " + typeof(T));
        }
    }


    // Create an entry value with an image
    public class EntryImage
    {
        Vector2 size;
        Texture2D tex;
        float ratioToScreenHeight; // must be defferred, because the height is not know at constructor time

        // returns the size which was computed in ScreenEstate
        public int Height { get { return (int)size.Y; } }
        public int Width { get { return (int)size.X; } }

        public EntryImage(Texture2D tex, float r)
        {
            this.tex = tex;
            ratioToScreenHeight = r;
            size = Vector2.Zero;
        }

        // called by ScreenEstate once the screen height is known
        public void InitializeTexSize(int screenHeight)
        {
            // With a 720 px screen and a ratio of 0.25 the height is 180 px. The width comes from
            // the texture for that height.
            size.Y = (int)(screenHeight * ratioToScreenHeight);
            size.X = Utils.Textures.WidthFromHeightAndRatio(tex, (int)size.Y);
        }

        // called within the Draw loop
        public void render(int positionXEnd, int positionYCenter, int padImageY, Color color, SpriteBatch spriteBatch)
        {
            // A zero size means InitializeTexSize has not run yet.
            if (size == Vector2.Zero)
            {
                throw new Exception("should have been initialize by ScreenEstate(), but is not");
            }

            // The image is right-aligned to positionXEnd and vertically centred on
            // positionYCenter.
            spriteBatch.Draw(tex, new Rectangle((int)(positionXEnd - size.X*1), (int)(positionYCenter - size.Y*0.5F + padImageY),
                                                (int)size.X, (int)size.Y), color);
        }
    }
    
}
