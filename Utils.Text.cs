using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    public static partial class Utils
    {
        /// <summary>
        /// One text interface over either a SpriteFont drawn with a SpriteBatch, or a BitmapFont
        /// (the Japanese text). Reset chooses the font; the sprite batch it draws into is the one
        /// given to Reset or UpdateSpriteBatch, and it must be begun by the caller.
        /// </summary>
        public class StringDrawer
        {
            private SpriteFont spriteFont;
            private BitmapFont bitmapFont;
            private SpriteBatch spriteBatch;

            public void Reset(SpriteFont font, SpriteBatch batch)
            {
                spriteFont = font;
                bitmapFont = null;
                spriteBatch = batch;
            }

            /// <summary>
            /// Switches to the bitmap font and keeps the sprite batch this drawer already had;
            /// UpdateSpriteBatch gives it another. The glyphs are sprites of the font's texture,
            /// drawn into the sprite batch, so the device is not needed here.
            /// </summary>
            public void Reset(BitmapFont font, GraphicsDevice device)
            {
                bitmapFont = font;
                spriteFont = null;
            }

            public void Reset(BitmapFont font, GraphicsDevice device, SpriteBatch batch)
            {
                Reset(font, device);
                spriteBatch = batch;
            }

            /// <summary>
            /// Changes only the sprite batch the text is drawn into; the font stays.
            /// </summary>
            public void UpdateSpriteBatch(SpriteBatch batch)
            {
                spriteBatch = batch;
            }

            /// <summary>
            /// The sprite font, or null when this drawer uses a bitmap font.
            /// </summary>
            public SpriteFont SpriteFont
            {
                get { return spriteFont; }
            }

            public int LineSpacing
            {
                get
                {
                    if (spriteFont != null)
                        return spriteFont.LineSpacing;
                    return bitmapFont.LineSpacing;
                }
            }

            public Vector2 MeasureString(string s)
            {
                if (spriteFont != null)
                    return spriteFont.MeasureString(s);
                return bitmapFont.MeasureString(s);
            }

            /// <summary>
            /// The size of a text whose lines are lineSpacing apart instead of the font's own
            /// spacing, as Draw(s, position, color, lineSpacing) draws it.
            /// </summary>
            public Vector2 MeasureString(string s, int lineSpacing)
            {
                string[] lines = s.Split('\n');
                float width = 0;
                foreach (string line in lines)
                    width = Math.Max(width, MeasureString(line).X);
                return new Vector2(width, lines.Length * lineSpacing);
            }

            /// <summary>
            /// The origin that moves a text up by half its height, so that the position given to
            /// Draw is the text's vertical middle.
            /// </summary>
            public Vector2 FontDecalageForHalfHeight(string s)
            {
                return new Vector2(0, MeasureString(s).Y / 2);
            }

            public void Draw(string s, Vector2 position, Color color)
            {
                Draw(s, position, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            }

            public void Draw(string s, Vector2 position, Color color, float rotation, Vector2 origin)
            {
                Draw(s, position, color, rotation, origin, 1.0f, SpriteEffects.None, 0.0f);
            }

            public void Draw(string s, Vector2 position, Color color, float rotation, Vector2 origin,
                float scale, SpriteEffects effects, float layerDepth)
            {
                if (spriteFont != null)
                    spriteBatch.DrawString(spriteFont, s, position, color, rotation, origin, scale, effects, layerDepth);
                else
                    bitmapFont.DrawString(spriteBatch, s, position, color, rotation, origin, scale, effects, layerDepth);
            }

            /// <summary>
            /// Draws each line of s lineSpacing below the one before, so its rows line up with
            /// rows drawn by a drawer of another font.
            /// </summary>
            public void Draw(string s, Vector2 position, Color color, int lineSpacing)
            {
                string[] lines = s.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                    Draw(lines[i], new Vector2(position.X, position.Y + i * lineSpacing), color);
            }
        }

        /// <summary>
        /// A text with the drawer that measures and draws it.
        /// </summary>
        public class StringWithDrawer
        {
            public StringDrawer drawer;
            public string s;
        }

        /// <summary>
        /// One line made of 2 or 3 texts side by side, each with its own drawer, for example a
        /// localized label followed by a number in the number font. Only the last text may be
        /// wrapped; its next lines start under its own first line.
        /// </summary>
        public class StringWithMultipleDrawer
        {
            private List<StringWithDrawer> items = new List<StringWithDrawer>();

            public void Initialize_2items(string s1, string s2, StringDrawer d1, StringDrawer d2)
            {
                items.Clear();
                items.Add(new StringWithDrawer { drawer = d1, s = s1 });
                items.Add(new StringWithDrawer { drawer = d2, s = s2 });
            }

            public void Initialize_3items(string s1, string s2, string s3, StringDrawer d1, StringDrawer d2, StringDrawer d3)
            {
                items.Clear();
                items.Add(new StringWithDrawer { drawer = d1, s = s1 });
                items.Add(new StringWithDrawer { drawer = d2, s = s2 });
                items.Add(new StringWithDrawer { drawer = d3, s = s3 });
            }

            /// <summary>
            /// The width of the texts before the last one.
            /// </summary>
            private float WidthBeforeLastItem
            {
                get
                {
                    float width = 0;
                    for (int i = 0; i < items.Count - 1; i++)
                        width += items[i].drawer.MeasureString(items[i].s).X;
                    return width;
                }
            }

            /// <summary>
            /// The room the line takes: the texts' widths added up, and the tallest text's height.
            /// </summary>
            public Vector2 ScreenEstate
            {
                get
                {
                    Vector2 size = Vector2.Zero;
                    foreach (StringWithDrawer item in items)
                    {
                        Vector2 itemSize = item.drawer.MeasureString(item.s);
                        size.X += itemSize.X;
                        size.Y = Math.Max(size.Y, itemSize.Y);
                    }
                    return size;
                }
            }

            /// <summary>
            /// The room lines take when drawn one under the other: the widest line, and the heights
            /// added up.
            /// </summary>
            public static Vector2 ScreenEstateLines(List<StringWithMultipleDrawer> lines)
            {
                Vector2 size = Vector2.Zero;
                foreach (StringWithMultipleDrawer line in lines)
                {
                    Vector2 lineSize = line.ScreenEstate;
                    size.X = Math.Max(size.X, lineSize.X);
                    size.Y += lineSize.Y;
                }
                return size;
            }

            /// <summary>
            /// Wraps the last text so that the whole line fits in maxWidth.
            /// </summary>
            public void WrapWidthOfLastItem(int maxWidth)
            {
                StringWithDrawer last = items[items.Count - 1];
                last.s = WrapStringWidth(last.s, last.drawer, maxWidth - (int)WidthBeforeLastItem);
            }

            public void Draw(Vector2 position, Color color)
            {
                Vector2 p = position;
                foreach (StringWithDrawer item in items)
                {
                    item.drawer.Draw(item.s, p, color);
                    p.X += item.drawer.MeasureString(item.s).X;
                }
            }
        }

        #region wrapping

        /// <summary>
        /// Inserts line breaks so that no line of s is wider than maxWidth. Lines break at spaces
        /// (the space is dropped); a word wider than maxWidth, or text without spaces such as
        /// Japanese, breaks between characters. Existing line breaks and the spaces inside a line
        /// are kept, so a text that fits comes back unchanged.
        /// </summary>
        public static string WrapStringWidth(this string s, StringDrawer drawer, int maxWidth)
        {
            StringBuilder result = new StringBuilder();
            string[] lines = s.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    result.Append(newLine);
                WrapLineWidth(lines[i], drawer, maxWidth, result);
            }
            return result.ToString();
        }

        /// <summary>
        /// Appends one line without breaks to result, wrapped to maxWidth.
        /// </summary>
        private static void WrapLineWidth(string line, StringDrawer drawer, int maxWidth, StringBuilder result)
        {
            string[] words = line.Split(' ');
            string current = null;
            foreach (string word in words)
            {
                string candidate = current == null ? word : current + " " + word;
                if (drawer.MeasureString(candidate).X <= maxWidth)
                {
                    current = candidate;
                    continue;
                }
                if (current != null)
                {
                    result.Append(current);
                    result.Append(newLine);
                }
                current = word;
                // A word that does not fit on a line of its own is cut between characters.
                while (drawer.MeasureString(current).X > maxWidth && current.Length > 1)
                {
                    int n = 1;
                    while (n < current.Length && drawer.MeasureString(current.Substring(0, n + 1)).X <= maxWidth)
                        n++;
                    result.Append(current.Substring(0, n));
                    result.Append(newLine);
                    current = current.Substring(n);
                }
            }
            result.Append(current);
        }

        /// <summary>
        /// How many lines of this drawer fit in height.
        /// </summary>
        private static int NbLinesInHeight(StringDrawer drawer, int height)
        {
            return Math.Max(0, height / drawer.LineSpacing);
        }

        /// <summary>
        /// The lines of s from startLine on (0 is the first line) that fit in height, for a text
        /// that scrolls line by line in a box.
        /// </summary>
        public static string WrapStringHeight(string s, StringDrawer drawer, int height, int startLine)
        {
            string[] lines = s.Split('\n');
            int first = Math.Min(startLine, lines.Length);
            int count = Math.Min(NbLinesInHeight(drawer, height), lines.Length - first);
            return string.Join(newLine, lines, first, count);
        }

        /// <summary>
        /// True when the lines of s from startLine on do not all fit in height, that is when
        /// WrapStringHeight cuts some off at the bottom and the text can scroll further down.
        /// </summary>
        public static bool WrapStringHeight_IsItNecessary(string s, StringDrawer drawer, int height, int startLine)
        {
            string[] lines = s.Split('\n');
            return lines.Length - startLine > NbLinesInHeight(drawer, height);
        }

        #endregion
    }
}
