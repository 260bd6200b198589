/*
 * Draws a horizontal gauge: a two-pixel black outline and an inner fill whose width is a 0-to-1
 * ratio of the inner width. The fill stays anchored to the right edge, so a falling ratio moves
 * its left edge to the right. The fill is either the rightmost slice of a given texture or, when
 * no texture is given, a single-color bar blended between red and green by the ratio. Update and
 * render do nothing until Initialize has run, and Initialize may be called again to move or resize
 * the gauge.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace geo.UI
{
    public class SliderValue
    {
        Rectangle valueSrcRect;
        Rectangle valueSrcRectInitial;
        Rectangle valueDestRect;
        Rectangle valueDestRectInitial;

        Rectangle outlineTop;
        Rectangle outlineBottom;
        Rectangle outlineRight;
        Rectangle outlineLeft;

        // this texture is horizontal
        Texture2D texValue;
        Texture2D texWhite;

        int borderWidth;
        bool isInitialized;

        private enum Type
        {
            TextureAsParam,
            OneColorDynamically,
        };

        Color dynamicColor;
        SliderValue.Type type;

        readonly static Color colorMin = Color.Green;
        readonly static Color colorMax = Color.Red;

        public SliderValue()
        {
            texWhite = null;
            isInitialized = false;
        }


        public void Initialize(GraphicsDevice d, Rectangle rectOutline, Texture2D texValue) // with TextureAsParam
        {
            // compute the outline rectangles
            borderWidth = 2;

            // The 1x1 white texture is created only on the first call and reused by later calls,
            // whatever device those calls pass.
            if (isInitialized == false)
            {
                texWhite = new Texture2D(d, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
                texWhite.SetData(new Color[] { Color.White });
            }
            outlineTop    = new Rectangle(rectOutline.X, rectOutline.Y, rectOutline.Width, borderWidth);
            outlineBottom = new Rectangle(rectOutline.X, rectOutline.Y + rectOutline.Height - borderWidth, rectOutline.Width, borderWidth);
            // The side strips sit between the top and bottom strips, so corners are not drawn
            // twice. A 100x20 outline at x,y gives side strips 2 wide and 16 high starting at y+2,
            // with the right strip at x+98.
            outlineLeft   = new Rectangle(rectOutline.X, rectOutline.Y + borderWidth, borderWidth, rectOutline.Height - 2 * borderWidth);
            outlineRight  = outlineLeft;
            outlineRight.X += rectOutline.Width - borderWidth;


            // The fill area is the outline minus the border on each side; in the 100x20 example it
            // is 96x16 at x+2,y+2.
            valueDestRectInitial = new Rectangle(rectOutline.X + borderWidth, rectOutline.Y + borderWidth, rectOutline.Width - 2 * borderWidth, rectOutline.Height - 2 * borderWidth);
            valueDestRect = valueDestRectInitial;
            // A null texture selects the one-color mode; the color stays green until the first
            // Update call.
            if (texValue == null)
            {
                type = SliderValue.Type.OneColorDynamically;
                dynamicColor = colorMin;
            }
            else
            {
                type = SliderValue.Type.TextureAsParam;
                this.texValue = texValue;
                valueSrcRectInitial = new Rectangle(0, 0, texValue.Width, texValue.Height);
                valueSrcRect = valueSrcRectInitial;
            }
            isInitialized = true;
        }

        public void Update(float ratio) // 0 to 1
        {
            if (isInitialized == false)
                return;
            if (type == SliderValue.Type.TextureAsParam)
            {
                // texture is on the right and moves to the left
                valueSrcRect.Width = (int)(ratio * valueSrcRectInitial.Width);
                // With a 200-texel texture and ratio 0.25, the width is 50 and X is 150, so the
                // rightmost 50 texels are shown.
                valueSrcRect.X = valueSrcRectInitial.Width - valueSrcRect.Width;
            }
            else if (type == SliderValue.Type.OneColorDynamically)
            {
                dynamicColor = Utils.LerpColor(colorMax, colorMin, ratio);
            }

            // destRect moves the same in any case
            valueDestRect.Width = (int)(ratio * valueDestRectInitial.Width);
            // With the 96-pixel fill and ratio 0.25, the fill is 24 wide and starts at x+2+72.
            valueDestRect.X = valueDestRectInitial.X + valueDestRectInitial.Width - valueDestRect.Width;
        }

        public void render(SpriteBatch batch, byte alpha)
        {
            if (isInitialized == false)
                return;

            // The outline uses the caller's alpha, while the fill uses two thirds of it; alpha 255
            // gives 168.
            Color outlineColor = new Color(Color.Black, alpha);
            Color valueColor = Color.White;

            if (type == SliderValue.Type.TextureAsParam)
                valueColor = new Color(Color.White, (byte)(alpha * 0.66f));
            else if (type == SliderValue.Type.OneColorDynamically)
                valueColor = new Color(dynamicColor, (byte)(alpha * 0.66f));

            // The outline is drawn first, and the fill lies inside the border, so the two never
            // overlap.
            batch.Draw(texWhite, outlineTop, outlineColor);
            batch.Draw(texWhite, outlineBottom, outlineColor);
            batch.Draw(texWhite, outlineLeft, outlineColor);
            batch.Draw(texWhite, outlineRight, outlineColor);

            if (type == SliderValue.Type.TextureAsParam)
                batch.Draw(texValue, valueDestRect, valueSrcRect, valueColor);
            else if (type == SliderValue.Type.OneColorDynamically)
                batch.Draw(texWhite, valueDestRect, valueColor);
        }
    }
}
