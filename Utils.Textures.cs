using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    public static partial class Utils
    {
        public static class Textures
        {
            /// <summary>
            /// Which variant of a texture to load: one drawn for a 1280-wide screen (HD) or for a
            /// smaller one (SD), or a texture that has a single variant (Independant).
            /// </summary>
            public enum TexSize
            {
                Independant,
                HD,
                SD
            }

            /// <summary>
            /// Loads the content asset folder/name, or, for an HD or SD texture, the asset of that
            /// name in the folder's HD or SD subfolder. Example: ("textures/misc", HD, "sight")
            /// loads "textures/misc/HD/sight".
            /// </summary>
            public static Texture2D LoadTex(ContentManager content, string folder, TexSize size, string name)
            {
                string path = folder + "/";
                if (size != TexSize.Independant)
                    path += size.ToString() + "/";
                return content.Load<Texture2D>(path + name);
            }

            /// <summary>
            /// The width that keeps the texture's aspect ratio at the given height.
            /// </summary>
            public static int WidthFromHeightAndRatio(Texture2D tex, int height)
            {
                return (int)((float)height * tex.Width / tex.Height);
            }

            /// <summary>
            /// The height that keeps the texture's aspect ratio at the given width.
            /// </summary>
            public static int HeightFromWidthAndRatio(Texture2D tex, int width)
            {
                return (int)((float)width * tex.Height / tex.Width);
            }

            /// <summary>
            /// A copy of the texture laid over a plain background of the colour: transparent
            /// pixels take the colour, half-transparent ones are blended with it, and every pixel
            /// of the copy is opaque.
            /// </summary>
            public static Texture2D ReplaceTransparencyWithColor(Texture2D tex, GraphicsDevice device, Color color)
            {
                Color[] pixels = new Color[tex.Width * tex.Height];
                tex.GetData<Color>(pixels);
                Color background = new Color(color, (byte)255);
                for (int i = 0; i < pixels.Length; i++)
                {
                    Color opaque = new Color(pixels[i], (byte)255);
                    pixels[i] = LerpColor(background, opaque, pixels[i].A / 255.0f);
                }
                Texture2D result = new Texture2D(device, tex.Width, tex.Height, 1, TextureUsage.None, SurfaceFormat.Color);
                result.SetData<Color>(pixels);
                return result;
            }
        }
    }
}
