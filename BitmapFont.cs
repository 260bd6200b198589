using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    /// <summary>
    /// Fixed-width font of one texture cut into cells, for text a SpriteFont does not hold
    /// (Japanese). Its description is an XML file read by path:
    ///   &lt;font texture="Fonts/bitmap/jap" cellWidth="32" cellHeight="32" columns="64"&gt;
    ///   &lt;chars&gt;CHARS&lt;/chars&gt;
    ///   &lt;/font&gt;
    /// The glyph of the i-th character of CHARS is cell i of the texture: column i % columns,
    /// row i / columns. The texture is a content asset, cut into one texture per glyph.
    /// </summary>
    public class BitmapFont
    {
        private int cellWidth;
        private int cellHeight;
        private Dictionary<char, Texture2D> glyphs = new Dictionary<char, Texture2D>();

        public BitmapFont(ContentManager content, string xmlPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            XmlElement font = doc.DocumentElement;
            cellWidth = int.Parse(font.GetAttribute("cellWidth"));
            cellHeight = int.Parse(font.GetAttribute("cellHeight"));
            int columns = int.Parse(font.GetAttribute("columns"));
            Texture2D texture = content.Load<Texture2D>(font.GetAttribute("texture"));

            // Each cell becomes a texture of its own, tagged with its character.
            string chars = font["chars"].InnerText;
            Color[] pixels = new Color[cellWidth * cellHeight];
            for (int i = 0; i < chars.Length; i++)
            {
                Rectangle cell = new Rectangle((i % columns) * cellWidth, (i / columns) * cellHeight, cellWidth, cellHeight);
                texture.GetData(0, cell, pixels, 0, pixels.Length);
                Texture2D glyph = new Texture2D(texture.GraphicsDevice, cellWidth, cellHeight);
                glyph.SetData(pixels);
                glyph.Tag = chars[i].ToString();
                glyphs[chars[i]] = glyph;
            }
        }

        public int LineSpacing
        {
            get { return cellHeight; }
        }

        /// <summary>
        /// Every character takes one cell, even one the font lacks; '\n' starts a new line and '\r'
        /// takes no room. Example with 32x32 cells: "ab\nc" measures 64 x 64.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            int lines = 1;
            int longest = 0;
            int current = 0;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    lines++;
                    current = 0;
                }
                else if (c != '\r')
                {
                    current++;
                    if (current > longest)
                        longest = current;
                }
            }
            return new Vector2(longest * cellWidth, lines * LineSpacing);
        }

        /// <summary>
        /// Draws one sprite per glyph. Each glyph is placed by moving the origin back by the
        /// glyph's place in the text, so rotation and scale apply to the text as a whole, as
        /// SpriteBatch.DrawString does.
        /// </summary>
        public void DrawString(SpriteBatch batch, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Vector2 place = Vector2.Zero;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    place.X = 0;
                    place.Y += LineSpacing;
                    continue;
                }
                if (c == '\r')
                    continue;

                Texture2D glyph;
                if (glyphs.TryGetValue(c, out glyph))
                    batch.Draw(glyph, position, null, color, rotation, origin - place, scale, effects, layerDepth);
                place.X += cellWidth;
            }
        }
    }
}
