/*
 * A menu entry that pairs its label with a value of type T and draws the value against the right
 * edge of the screen's overlay, inset by PadBig.X. Both Draw and ScreenEstate branch on typeof(T):
 * bool shows a translated ON or OFF word in green or red, Color shows a filled square, string
 * shows the value text, and EntryImage shows the label followed by an image. Any other T throws in
 * both methods. For EntryImage, ScreenEstate must run before Draw, because it sizes the image and
 * render throws while the size is still zero.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace geo.UI
{
    /// <summary>
    /// MenuEntryValue is for MenuEntry with linked value
    /// </summary>
    public class MenuEntryValue<T> : MenuEntry
    {
        /// <summary>
        /// value of the entry
        /// </summary>
        public T value;

        /// <summary>
        /// These start as lookup keys, and resolveStrings replaces them with their translations for
        /// this instance.
        /// </summary>
        string ON = "ON";
        string OFF = "OFF";

        /// <summary>
        /// The colour square's side is this fraction of the line spacing, so a 40 px line gives a
        /// 36 px square.
        /// </summary>
        private static float ColorSizeRatioToLine = 0.9f;

        /// <summary>
        /// Constructs a new menu entry with value.
        /// </summary>
        public MenuEntryValue(T value, string text) : base(text)
        {
            this.value = value;
        }

        /// <summary>
        /// Draws the menu entry.
        /// </summary>
        public override void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            // EntryImage entries draw their own label with the screen alpha applied, so the base
            // label is skipped for them.
            if (typeof(T) != typeof(EntryImage))
            {
                base.Draw(screen, position, isSelected, gameTime);
            }
            Vector2 strSize = Vector2.Zero;

            Color c;
            if (typeof(T) == typeof(bool))
            {
                string str;
                // The generic value must be boxed to object before it can be cast to the concrete
                // type that typeof(T) has matched.
                if ((bool)(object)value)
                {
                    str = ON;
                    c = Color.Green;
                }
                else
                {
                    str = OFF;
                    c = Color.Red;
                }
                strSize = screen.ScreenManager.StringMenuD.MeasureString(str);

                // The word is right-aligned at the overlay's right edge minus PadBig.X minus its
                // measured width: an overlay at X 100 and width 600, a pad of 20 and a 50 px word
                // give x = 630.
                screen.ScreenManager.StringMenuD.Draw(str,
                    new Vector2(screen.overlay.rect.X + screen.overlay.rect.Width - screen.PadBig.X - strSize.X,
                    position.Y),
                    screen.colorAlpha(c), 0, screen.ScreenManager.StringMenuD.FontDecalageForHalfHeight(str));
            }
            else if (typeof(T) == typeof(Color))
            {
                c = (Color)(object)(value);
                Rectangle rectColor = new Rectangle();
                rectColor.Width = (int)(screen.ScreenManager.StringMenuD.LineSpacing * ColorSizeRatioToLine);
                rectColor.Height = rectColor.Width;

                // The top is position.Y minus LineSpacing times (1 minus half the ratio), so with
                // a 40 px line it is position.Y minus 22.
                rectColor.Y = (int)position.Y - (int)(screen.ScreenManager.StringMenuD.LineSpacing * (1 - ColorSizeRatioToLine / 2));

                // The square's right edge sits at the same inset from the overlay edge as the
                // textual values.
                rectColor.X = screen.overlay.rect.X + screen.overlay.rect.Width - (int)screen.PadBig.X - rectColor.Width;

                // The 1x1 blank texture is stretched to the rectangle and tinted with the value's
                // colour.
                screen.ScreenManager.spDraw(screen.ScreenManager.textures.blank, rectColor, screen.colorAlpha(c));
            }
            else if (typeof(T) == typeof(string))
            {
                string s = (string)(object)value;
                Utils.StringDrawer strD = screen.ScreenManager.StringMenuD;
                // Values equal to the Km or Miles enum names are drawn with the non-localized
                // string drawer. All other strings use the menu drawer.
                if (s == GeoGame.UserData.Settings.Units.Km.ToString() 
                    || s == GeoGame.UserData.Settings.Units.Miles.ToString())
                {
                    strD = screen.ScreenManager.StringNotLocalized;
                }

                strSize = strD.MeasureString(s);
                strD.Draw(s,
                    new Vector2(screen.overlay.rect.X + screen.overlay.rect.Width - screen.PadBig.X - strSize.X,
                    position.Y),
                    screen.colorText(), 0, strD.FontDecalageForHalfHeight(s));
            }
            else if(typeof(T) == typeof(EntryImage))
            {
                // writing query
                screen.ScreenManager.StringMenuD.Draw(Text, position, screen.colorAlpha(isSelected ? screen.colorTextSelected() : screen.colorText()), 
                                                                        0, screen.ScreenManager.StringMenuD.FontDecalageForHalfHeight(Text));

                // The image is anchored by its right edge and its vertical centre at position.Y,
                // with no extra vertical offset.
                EntryImage e = (EntryImage)(object)value;
                // image answer
                e.render((int)(screen.overlay.rect.X + screen.overlay.rect.Width - screen.PadBig.X), (int)position.Y, 0,
                            screen.colorAlpha(Color.White),screen.ScreenManager);
            }
            else
            {
                // An unsupported T fails only when the entry is first drawn.
                throw new Exception("type not supported " + typeof(T));
            }
        }
        /// <summary>
        /// resolve language: get better translation according to gamelanguage
        /// </summary>
        public override void resolveStrings(Localization locales)
        {
            // The label is translated by the base class, then the ON and OFF words by their
            // current text.
            base.resolveStrings(locales);
            ON = locales.get(ON);
            OFF = locales.get(OFF);
        }

        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public override Vector2 ScreenEstate(MenuScreen screen)
        {
            Vector2 baseSize = base.ScreenEstate(screen);

            bool textual = false;
            string s = "";

            // PadBig.X is counted on both sides of the value.
            int padding = (int)screen.PadBig.X * 2;

            if (typeof(T) == typeof(bool))
            {
                textual = true;
                // The label and the value word are measured as one concatenated string to get the
                // width.
                s = Text + ((bool)(object)value ? ON : OFF);
            }
            else if (typeof(T) == typeof(string))
            {
                textual = true;
                s = Text + ((string)(object)value);
            }

            if(textual)
            {
                // Textual entries report LineSpacingMenu as their height instead of the base
                // height.
                return new Vector2(screen.ScreenManager.StringMenuD.MeasureString(s).X, screen.ScreenManager.LineSpacingMenu);
            }
            else if (typeof(T) == typeof(Color))
            {
                // The width adds the square's side and the padding to the label width. The height
                // is the larger of the line spacing and the square.
                int diameter = (int)(screen.ScreenManager.LineSpacingMenu * ColorSizeRatioToLine);
                return new Vector2(baseSize.X + diameter + padding, Math.Max(screen.ScreenManager.LineSpacingMenu, diameter));
            }
            else if (typeof(T) == typeof(EntryImage))
            {
                EntryImage e = (EntryImage)(object)value;
                // This call sets the image size from the viewport height, which render later
                // requires.
                e.InitializeTexSize(screen.ScreenManager.GraphicsDevice.Viewport.Height);
                
                // The height is at least one menu line, or the image height plus PadSmall.Y above
                // and below.
                return new Vector2(baseSize.X + e.Width + padding,
                                Math.Max(screen.ScreenManager.LineSpacingMenu, e.Height + 2 * screen.PadSmall.Y));
            }
            throw new Exception("not supported " + typeof(T));
        }
    }
    /// <summary>
    /// class for Menu drawable element: image
    /// </summary>
    public class EntryImage
    {
        /// <summary>
        /// This stays zero until InitializeTexSize runs, and render uses that zero as its
        /// not-initialized check.
        /// </summary>
        private Vector2 size;
        private Texture2D tex;
        private float ratioToScreenHeight;

        public int Height
        {
            get { return (int)size.Y; }
        }
        public int Width
        {
            get { return (int)size.X; }
        }

        /// <summary>
        /// r is the image height as a fraction of the screen height.
        /// </summary>
        public EntryImage(Texture2D tex, float r)
        {
            this.tex = tex;
            ratioToScreenHeight = r;
            size = Vector2.Zero;
        }

        /// <summary>
        /// draw from middle right
        /// </summary>
        public void render(int positionXEnd, int positionYCenter, int padImageY, Color color, ScreenManager sm)
        {
            if(size == Vector2.Zero)
            {
                throw new Exception("should have been initialize by ScreenEstate(), but is not"); 
            }
            // The rectangle spans from positionXEnd minus the width to positionXEnd, with its top
            // at positionYCenter minus half the height, shifted by padImageY.
            sm.spDraw(tex, new Rectangle((int)(positionXEnd - size.X * 1),
                                         (int)(positionYCenter - size.Y * 0.5f + padImageY),
                                         (int)size.X,
                                         (int)size.Y)
                                              , color);
        }

        public void InitializeTexSize(int screenHeight)
        {
            // A 720 px screen with a ratio of 0.1 gives a 72 px height. The width then follows
            // from the texture's proportions.
            size.Y = (int)(screenHeight * ratioToScreenHeight);
            size.X = Utils.Textures.WidthFromHeightAndRatio(tex, (int)size.Y);
        }
    }
}
