/*
 * Maps the screen's transition state to colours with alpha for text, overlays and the OK/Back
 * panel. colorText, through alphaTransitionOnOnly, hides text as soon as a fade-out starts, while
 * colorOverlay keeps fading with TransitionAlpha. alphaOKBackOverlay handles the OK/Back panel
 * separately. On a non-popup screen whose panel the manager reports as not yet drawn, the panel
 * shows at full strength instead of fading in. Popups never draw the panel background.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    public partial class GameScreen
    {
        public Color colorAlpha(Color c)
        {
            return new Color(c, TransitionAlpha);
        }
        /// <summary>
        /// Returns 0 once the screen is TransitionOff or Hidden, so text does not linger during a
        /// fade-out.
        /// </summary>
        public byte alphaTransitionOnOnly()
        {
            if (this.ScreenState == ScreenManager.ScreenState.Active || this.ScreenState == ScreenManager.ScreenState.TransitionOn)
                return TransitionAlpha;
            return 0;
        }
        /// <summary>
        /// isOverlay selects the background alpha, which is scaled by overlayAlphaRatio, instead of
        /// the button and text alpha. E.g. with ratio 0.66, a panel not already drawn gets
        /// background alpha 168 and text alpha 255.
        /// </summary>
        private byte alphaOKBackOverlay(bool isOverlay)
        {
            if (!isPopup)
            {
                if (this.ScreenManager.wasOKBackAlreadyDrawnAsNotPopup())
                {
                    if (ScreenState == ScreenManager.ScreenState.TransitionOff ||
                        ScreenState == ScreenManager.ScreenState.Hidden)
                        return 0;
                    else
                    {
                        if (isOverlay) return (byte)((float)TransitionAlpha * overlayAlphaRatio);
                        return TransitionAlpha;
                    }
                }
                else
                {
                    if (ScreenState == ScreenManager.ScreenState.TransitionOff ||
                        ScreenState == ScreenManager.ScreenState.Hidden)
                        return 0;
                    else
                    {
                        if (isOverlay) return (byte)(overlayAlphaRatio*255f);
                        return 255;
                    }
                }
            }
            else
            {
                if (isOverlay) return 0;
                return TransitionAlpha;
            }
        }

        public Color colorOKBackText() { return new Color(Color.Black, alphaOKBackOverlay(false)); }
        public Color colorOKBackButtons() { return new Color(Color.White, alphaOKBackOverlay(false)); }
        public Color colorOKBackOverlay() { return new Color(Color.White, alphaOKBackOverlay(true)); }

        public Color colorOverlay() { return new Color(Color.White, (byte)((float)TransitionAlpha * overlayAlphaRatio)); }
        public Color colorText(bool selected)
        {
            return new Color(selected ? Color.Red : Color.Black, alphaTransitionOnOnly());
        }
        public Color colorText() { return colorText(false); }
        public Color colorTextSelected() { return colorText(true); }
    }
}
