/*
 * A horizontal gauge drawn as a 2 px black outline around a fill whose width follows a ratio. The
 * fill is either a cropped texture or a white texel tinted with a colour interpolated between two
 * fixed colours. Initialize must be called first: it lays out every rectangle from the outline,
 * picks the mode by whether a texture was given, and until then Update and render do nothing.
 * Update keeps the fill anchored to the right edge, and render draws the outline at the given
 * alpha and the fill at about two thirds of it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    public class SliderValue
    {
        /// <summary>
        /// The mode is chosen in Initialize from whether texValue is null.
        /// </summary>
        private enum Type
        {
            TextureAsParam,
            OneColorDynamically
        }
        private static Color colorMin = Color.Green;
        private static Color colorMax = Color.Red;

        /// <summary>
        /// The Initial rectangles hold the full-ratio geometry. Update recomputes the working
        /// copies from them each call, so successive ratios do not compound.
        /// </summary>
        Rectangle valueSrcRect;
        Rectangle valueSrcRectInitial;
        Rectangle valueDestRect;
        Rectangle valueDestRectInitial;

        Rectangle outlineTop;
        Rectangle outlineBottom;
        Rectangle outlineRight;
        Rectangle outlineLeft;

        Texture2D texValue;
        Texture2D texWhite;
        int borderWidth;
        bool isInitialized;
        /// <summary>
        /// For an outline at Y 100 and height 20, this gives 100 + 11 = 111.
        /// </summary>
        public int MeanY;

        Color dynamicColor;
        Type type;

        public SliderValue()
        {
            this.texWhite = null;
            this.isInitialized = false;

        }
        public void Initialize(GraphicsDevice d, Rectangle rectOutline, Texture2D texValue)
        {
            borderWidth = 2;
            // The white texel is created only on the first Initialize, and later calls reuse it
            // while relaying out the rectangles.
            if (!isInitialized)
            {
                texWhite = new Texture2D(d, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
                Color[] c = new Color[1];
                c[0] = Color.White;
                texWhite.SetData(c);
            }
            MeanY = rectOutline.Y + (rectOutline.Height + borderWidth) / 2;
            // An outline of (10,20,100,30) gives top (10,20,100,2), bottom (10,48,100,2), left
            // (10,22,2,26) and right (108,22,2,26).
            outlineTop = new Rectangle(rectOutline.X, rectOutline.Y,
                                    rectOutline.Width, borderWidth);
            outlineBottom = new Rectangle(rectOutline.X, rectOutline.Y + rectOutline.Height - borderWidth,
                                    rectOutline.Width, borderWidth);
            outlineLeft = new Rectangle(rectOutline.X, rectOutline.Y + borderWidth,
                                    borderWidth, rectOutline.Height - 2 * borderWidth);
            outlineRight = outlineLeft;
            outlineRight.X += rectOutline.Width - borderWidth;

            // The fill area is the inside of the border, (12,22,96,26) in the same example.
            valueDestRectInitial = new Rectangle(rectOutline.X + borderWidth, rectOutline.Y + borderWidth,
                                                        rectOutline.Width - 2 * borderWidth, rectOutline.Height - 2 * borderWidth);
            valueDestRect = valueDestRectInitial;

            if (texValue == null)
            {
                this.type = Type.OneColorDynamically;
                dynamicColor = SliderValue.colorMin;
            }
            else
            {
                // In texture mode no tint colour is set here; render uses white.
                this.type = Type.TextureAsParam;
                this.texValue = texValue;

                valueSrcRectInitial = new Rectangle(0, 0, texValue.Width, texValue.Height);
                valueSrcRect = valueSrcRectInitial;
            }
            isInitialized = true;
        }

        public void Update(float ratio)
        {
            if (!isInitialized)
            {
                return;
            }
            switch (type)
            {
                case Type.TextureAsParam:
                    // The texture is cropped to its right part instead of squeezed. A ratio of 0.5
                    // on a 200 px texture keeps width 100 from X 100.
                    valueSrcRect.Width = (int)(ratio * valueSrcRectInitial.Width);
                    valueSrcRect.X = valueSrcRectInitial.Width - valueSrcRect.Width;
                    break;
                case Type.OneColorDynamically:
                    // The colour comes from interpolating between the two static colours by the
                    // ratio.
                    dynamicColor = Utils.LerpColor(colorMax, colorMin, ratio);
                    break;
                default:
                    break;
            }
            valueDestRect.Width = (int)(ratio * valueDestRectInitial.Width);
            // The right edge stays fixed: a ratio of 0.5 on the 96 px fill gives width 48 at X 60,
            // ending at 108.
            valueDestRect.X = valueDestRectInitial.X + valueDestRectInitial.Width - valueDestRect.Width;
        }

        public void render(ScreenManager m, byte alpha)
        {
            if (!isInitialized)
            {
                return;
            }
            Color cOut = new Color(Color.Black, alpha);
            Color cIn = Color.White;
            switch (type)
            {
                case Type.TextureAsParam:
                    // The fill alpha is 66% of the outline's, so an alpha of 255 gives 168.
                    cIn = new Color(Color.White, (byte)(alpha * 0.66f));
                    break;
                case Type.OneColorDynamically:
                    cIn = new Color(dynamicColor, (byte)(alpha * 0.66f));
                    break;
                default:
                    break;
            }
            m.spDraw(texWhite, outlineTop, cOut);
            m.spDraw(texWhite, outlineBottom, cOut);
            m.spDraw(texWhite, outlineLeft, cOut);
            m.spDraw(texWhite, outlineRight, cOut);

            switch (type)
            {
                case Type.TextureAsParam:
                    // The source-rectangle overload draws only the cropped part of the texture
                    // into the shrunk destination.
                    m.spDraw(texValue, valueDestRect, valueSrcRect, cIn);
                    break;
                case Type.OneColorDynamically:
                    m.spDraw(texWhite, valueDestRect, cIn);
                    break;
                default:
                    break;
            }
        }
    }
}
