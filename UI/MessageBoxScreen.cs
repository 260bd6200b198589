/*
 * Shows one line of text, centred horizontally in an overlay, and reports the user's answer
 * through the Accepted or Cancelled events. The message starts as a localization key and is
 * replaced by its translation in resolveStrings unless messageResolved is set. The overlay is
 * sized on the first Draw from the measured message, padding and, on OK/back screens, the room
 * those prompts need. It is then placed either in the middle or near the bottom of the viewport.
 * Both answers disable the screen and play a menu sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using geo.UI;

namespace geo.UI
{
    /**
    A popup screen used to display "press A to accept, Esc to cancel"
    */
    public class MessageBoxScreen : GameScreen
    {
        public string Message{ get { return message; } set { message= value; } }
        string message;

        /// <summary>
        /// When true, message is treated as final text and resolveStrings does not look it up. An
        /// empty message is never looked up either.
        /// </summary>
        public bool messageResolved;

        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Cancelled;

        MenuScreen.OverlayTypeY positionY;

        
        //////////////////////////////////////////////////////////////////////
        public MessageBoxScreen(ScreenManager m, ScreenManager.GameScreenID ID, string message)
             : this(m, ID, message, MenuScreen.OverlayTypeY.Center)
        {
        }


        //////////////////////////////////////////////////////////////////////
        public MessageBoxScreen(ScreenManager m, ScreenManager.GameScreenID ID, string message, MenuScreen.OverlayTypeY positionY)
            : base(m)
        {
            this.ID       = ID;
            // The Saving screen gets a one-millisecond transition in, so it shows almost at once.
            if(ID == ScreenManager.GameScreenID.Saving) TransitionOnTime = TimeSpan.FromMilliseconds(1);
            this.message  = message;
            IsPopup       = true;
            this.positionY= positionY;
        }

        //////////////////////////////////////////////////////////////////
        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);

            // The flag is never set here, so a second call passes the already translated text back
            // to locales.get as a key.
            if(!messageResolved && (message != ""))
            {
                message   = locales.get(message);
            }
        }


		/// <summary>
		/// Responds to user input, accepting or cancelling the message box.
		/// </summary>
		public override void HandleInput(Input.Action action)
        {
            if(action == Input.Action.ACTIVATE)
            {
                // Both events are raised with null EventArgs, so handlers must not use e.
                if(Accepted != null) Accepted(this, null);
                Disable();
                ScreenManager.gameCallBacks.audioPlayMenuEnable();
            }
            else if(action == Input.Action.MENU_BACK)
            {
                if(Cancelled != null) Cancelled(this, null);
                Disable();
                ScreenManager.gameCallBacks.audioPlayMenuDisable();
            }
        }

        //////////////////////////////////////////
        public override void Draw(GameTime gameTime)
        {
            // The overlay is built once, on the first draw, after the message may have been
            // translated. It is not rebuilt if Message changes later.
            if(overlay.rect == Rectangle.Empty)
            {
                  InitializeOverlayMessageBox();
            }
            base.Draw(gameTime);

            Vector2 stringSize        = ScreenManager.StringD.MeasureString(message);

            // Centres the text: with the overlay at X = 100, width 400, and text 200 wide, X = 100
            // + 200 - 100 = 200.
            Vector2 posMessage        = new Vector2(overlay.rect.X + (int)(overlay.rect.Width*0.5f) - (int)(stringSize.X * 0.5f),
                                                    overlay.rect.Y + PadBig.Y);

            ScreenManager.spBegin();
            ScreenManager.StringD.Draw(message, posMessage, colorText());
            ScreenManager.spEnd();
            
        }

        /////////////////////////////////////////////////////////
        public void InitializeOverlayMessageBox()
        {
            Vector2 pad                  = PadBig;
            int screenWidth              = ScreenManager.GraphicsDevice.Viewport.Width;
            int screenHeight             = ScreenManager.GraphicsDevice.Viewport.Height;
            Vector2 stringSize           = ScreenManager.StringD.MeasureString(message);
            // Width is the wider of the text and the OK/back area, plus padding on both sides.
            // Height stacks the text, both paddings and the OK/back area.
            int width                    = (int)(2 * pad.X)+(int)MathHelper.Max(stringSize.X, ScreenManager.isOKBackScreen(ID)? OkBackScreenEstate().X : 0);
            int height                   = (int)(stringSize.Y) + (int)(2 * pad.Y) + (ScreenManager.isOKBackScreen(ID)? (int)OkBackScreenEstate().Y : 0);
            int left                     = screenWidth/2  - width/2 ;
            int top                      = -1;

            switch(positionY)
            {
                // Down puts the box's bottom edge three big paddings above the viewport bottom.
                // Any other value centres it vertically.
                case MenuScreen.OverlayTypeY.Down:  top = ScreenManager.GraphicsDevice.Viewport.Height - 3 * (int)PadBig.Y - height; break;
                default:                 top = screenHeight/2 - height/2;                                                break;
            }

            overlay.Initialize(new Rectangle(left, top, width, height), this);
        }
    }
}
