/*
 * Shows a VirtualKeyboard for entering a name inside a centered overlay, with a footer of three
 * button prompts, and passes the keyboard's Value and Finished state on to its caller.
 * InitializeKeyboardScreen sizes the overlay from the initialized keyboard, and resolveStrings
 * measures the localized footer labels into buttonFooterWidth. Draw uses both results, so both
 * must run before the first Draw. HandleInput plays a menu sound for some actions and then
 * forwards every action to the keyboard while the screen is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using static geo.Utils.UI;

namespace geo.UI
{
    public class KeyboardScreen : GameScreen
    {
        VirtualKeyboard keyboard;

        string buttonOk;
        string buttonDelete;
        string buttonFinish;

        int buttonFooterWidth;

        public string Value { get { return keyboard.Value; } }
        public bool Finished { get { return keyboard.Finished; } }

        public KeyboardScreen(ScreenManager m
            , Texture2D texKeySmall, Texture2D texKeyLarge, Texture2D texReturn) : base(m)
        {
            ID = ScreenManager.GameScreenID.Keyboard;
            title = "ENTER_YOUR_NAME";
            keyboard = new VirtualKeyboard(texKeySmall, texKeyLarge, texReturn);
        }

        /// <summary>
        /// Prefills the keyboard, cutting the name to HighScoresScreen.nbLettersName characters; a
        /// shorter name is used as it is.
        /// </summary>
        public void NotifyGamerName(string gamerName)
        {
            string str;
            if (gamerName.Length > HighScoresScreen.nbLettersName)
                str = gamerName.Substring(0, HighScoresScreen.nbLettersName);
            else
                str = gamerName;
            keyboard.SetDefaultValue(str);
        }        

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.spBegin();

            DrawOverlay(gameTime, overlay, colorOverlay(), false);
            DrawTitle(gameTime);

            keyboard.render(ScreenManager, gameTime, 
                overlay.rect.X + (int)PadBig.X, overlay.rect.Y + (int)PadBig.Y, TransitionAlpha);

            // The footer starts half of buttonFooterWidth left of the viewport center and sits one
            // line height plus PadBig.Y above the overlay's bottom edge.
            Vector2 footerPos = new Vector2(
                ScreenManager.GraphicsDevice.Viewport.Width / 2 - buttonFooterWidth / 2
                , overlay.rect.Y + overlay.rect.Height - PadBig.Y - ScreenManager.StringNotLocalized.LineSpacing);
            //OK:
            ScreenManager.spDraw(ScreenManager.textures.buttonA, new Rectangle(
                (int)footerPos.X, (int)footerPos.Y,
                ScreenManager.textures.buttonA.Width, ScreenManager.textures.buttonA.Height),
                colorOverlay()
            );
            footerPos.X += ScreenManager.textures.buttonA.Width + PadSmall.X;
            // Labels are drawn a third of a line height below the top of their icon.
            ScreenManager.StringD.Draw(buttonOk, new Vector2(footerPos.X, footerPos.Y + ScreenManager.StringNotLocalized.LineSpacing*0.33f), colorText());

            // Each advance matches a term of buttonFooterWidth: icon width plus PadSmall.X, then
            // label width, then PadBig.X between pairs.
            footerPos.X += ScreenManager.StringD.MeasureString(buttonOk).X + PadBig.X;
            //DELETE:
            ScreenManager.spDraw(ScreenManager.textures.buttonB, new Rectangle(
                (int)footerPos.X, (int)footerPos.Y,
                ScreenManager.textures.buttonB.Width, ScreenManager.textures.buttonB.Height),
                colorOverlay()
            );
            footerPos.X += ScreenManager.textures.buttonB.Width + PadSmall.X;
            ScreenManager.StringD.Draw(buttonDelete, new Vector2(footerPos.X, footerPos.Y + ScreenManager.StringNotLocalized.LineSpacing * 0.33f), colorText());

            footerPos.X += ScreenManager.StringD.MeasureString(buttonDelete).X + PadBig.X;
            //FINISH
            ScreenManager.spDraw(ScreenManager.textures.buttonX, new Rectangle(
                (int)footerPos.X, (int)footerPos.Y,
                ScreenManager.textures.buttonX.Width, ScreenManager.textures.buttonX.Height),
                colorOverlay()
            );
            footerPos.X += ScreenManager.textures.buttonX.Width + PadSmall.X;
            ScreenManager.StringD.Draw(buttonFinish, new Vector2(footerPos.X, footerPos.Y + ScreenManager.StringNotLocalized.LineSpacing * 0.33f), colorText());

            ScreenManager.spEnd();
        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            buttonOk = locales.get("OK");
            buttonDelete = locales.get("DELETE");
            buttonFinish = locales.get("FINISH");

            // This is the sum of what Draw advances over: three label widths, three icons, three
            // PadSmall.X gaps and two PadBig.X gaps. All three icons are counted at buttonA's
            // width, so the footer is centered exactly only when buttonB and buttonX are equally
            // wide.
            buttonFooterWidth = (int)ScreenManager.StringD.MeasureString(buttonOk).X
                + (int)ScreenManager.StringD.MeasureString(buttonDelete).X
                + (int)ScreenManager.StringD.MeasureString(buttonFinish).X
                + 3 * ScreenManager.textures.buttonA.Width + 3 * (int)PadSmall.X + 2 * (int)PadBig.X;
        }

        public override void HandleInput(Input.Action action)
        {
            // Nothing reaches the keyboard unless the screen is Active.
            if (action != Input.Action.NONE
                && ScreenState == ScreenManager.ScreenState.Active)
            {
                if (action == Input.Action.ACTIVATE
                    || action == Input.Action.BUTTON_X)
                {
                    ScreenManager.gameCallBacks.audioPlayMenuEnable();
                }
                else if (action == Input.Action.MENU_BACK && keyboard.ValueLengthIsNotZero)
                {
                    ScreenManager.gameCallBacks.audioPlayMenuDisable();
                }
                keyboard.HandleInput(action);
            }
        }

        public void InitializeKeyboardScreen()
        {
            // The keyboard must be initialized first, because its Width and Height are read just
            // below.
            keyboard.Initialize(ScreenManager.GraphicsDevice, ScreenManager.StringNotLocalized.SpriteFont);

            // The overlay adds PadBig on every side plus one line height at the bottom, which is
            // the footer row that Draw fills.
            int sizeXInPixels = keyboard.Width + 2 * (int)PadBig.X;
            int sizeYInPixels = keyboard.Height + 2*(int)PadBig.Y + ScreenManager.StringNotLocalized.LineSpacing;
    
            Rectangle preRect = new Rectangle(ScreenManager.GraphicsDevice.Viewport.Width / 2 - sizeXInPixels / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2 - sizeYInPixels / 2, sizeXInPixels, sizeYInPixels);

            overlay.Initialize(preRect, this);
            UpdateOverlayTitle();
        }
    }//class
}
