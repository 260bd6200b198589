/*
 * Base for every UI screen: it tracks a fade through Hidden, TransitionOn, Active and
 * TransitionOff, and lays out the main, title and OK/Back overlays. Enable and Disable only set
 * the target state; Update then moves transitionPosition each frame until the fade ends, and
 * TransitionAlpha turns that position into an opacity where 0 is opaque and 1 is invisible.
 * UpdateOverlayTitle derives the title box from the main overlay, builds that overlay with
 * InitializeOverlay first if it is still empty, and may move it down to make room. resolveStrings
 * swaps keys for localized text; layout measures whatever strings are held at that moment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using static geo.Utils;

namespace geo.UI
{
    public abstract partial class GameScreen
    {
        protected static float decalageYRatioForGamePlayScreens = 0.94f;

        public ScreenManager.GameScreenID ID;
        protected string title;
        protected Vector2 titlePos;
        private Rectangle titleIconRect;
        private bool isPopup;
        private ScreenManager.ScreenState screenState;
        private ScreenManager screenManager;
        public Vector2 PadBig = new Vector2(50f, 25f);
        public Vector2 PadSmall = new Vector2(12f, 12f);
        private TimeSpan transitionOnTime = TimeSpan.Zero;
        private TimeSpan transitionOffTime = TimeSpan.Zero;
        /// <summary>
        /// Starts at 1, fully transitioned off, so a newly enabled screen fades in from
        /// transparent.
        /// </summary>
        private float transitionPosition = 1f;
        /// <summary>
        /// Fraction of the transition alpha applied to overlay backgrounds; Initialize raises it to
        /// 0.8 for gameplay screens.
        /// </summary>
        protected float overlayAlphaRatio = 0.66f;
        /// <summary>
        /// Overlays start as Rectangle.Empty, and layout and drawing code test for that value to
        /// build them lazily.
        /// </summary>
        public Overlay overlay = new Overlay();
        public Overlay overlayTitle = new Overlay();
        private Overlay overlayFooter = new Overlay();
        
        /// <summary>
        /// Groups the OK/Back hint panel: its background box, the two button boxes, and the label
        /// texts and positions. OK and Back start hidden, and their rectangles place the button
        /// icons.
        /// </summary>
        protected class OverlayOKBack
        {
            public string strBack = "BACK";
            public string strOK = "OK";
            public Vector2 strBackPos = Vector2.Zero;
            public Vector2 strOKPos = Vector2.Zero;
            public Overlay overlay;
            public Overlay OK;
            public Overlay Back;
            public OverlayOKBack()
            {
                overlay = new Overlay();
                overlay.Show = true;
                OK = new Overlay();
                OK.Show = false;
                Back = new Overlay();
                Back.Show = false;
            }
        }
        
        protected OverlayOKBack overlayOKBack = new OverlayOKBack();

        /// <summary>
        /// Screens start Hidden, with 0.2 s fades in each direction.
        /// </summary>
        public GameScreen(ScreenManager m)
        {
            screenManager = m;
            screenState = ScreenManager.ScreenState.Hidden;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }
        /// <summary>
        /// Maps position to an opacity byte: 0 gives 255, 1 gives 0, and 0.25 gives 191.
        /// </summary>
        protected byte TransitionAlpha { get { return (byte)(255f - TransitionPosition * 255f); } }
        public ScreenManager.ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }
        public bool IsActive
        {
            // True while the screen fades in as well as when it is fully shown, so menu
            // highlighting stays live during TransitionOn.
            get { return screenState == ScreenManager.ScreenState.TransitionOn || screenState == ScreenManager.ScreenState.Active; }
        }
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }

        /// <summary>
        /// Moves the main overlay, the title box and the title text together; the OK/Back panel
        /// does not move.
        /// </summary>
        public void IncrementX(int X)
        {
            overlay.IncrementX(X);
            overlayTitle.IncrementX(X);
            titlePos.X += X;
        }
        public int positionXoverlayOKBack { get { return overlayOKBack.overlay.rect.X; } }
        public int positionYoverlayOKBack { get { return overlayOKBack.overlay.rect.Y; } }
        public Vector2 OKBackSize { get { return new Vector2(overlayOKBack.overlay.rect.Width, overlayOKBack.overlay.rect.Height); } }

        /// <summary>
        /// UpdateTransition returns true while the fade is still running; once it finishes, the
        /// state settles on Active or Hidden. Hidden and Active screens are left unchanged.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            switch (screenState)
            {
                case ScreenManager.ScreenState.TransitionOn:
                    // Direction -1 moves the position toward 0, which is opaque.
                    if (UpdateTransition(gameTime, transitionOnTime, -1))
                        screenState = ScreenManager.ScreenState.TransitionOn;
                    else
                        screenState = ScreenManager.ScreenState.Active;
                    break;
                case ScreenManager.ScreenState.TransitionOff:
                    // The off fade is timed with TransitionOffTime.
                    if (UpdateTransition(gameTime, transitionOffTime, 1))
                        screenState = ScreenManager.ScreenState.TransitionOff;
                    else
                        screenState = ScreenManager.ScreenState.Hidden;
                    break;
            }
        }
        public virtual void Initialize()
        {
            screenState = ScreenManager.ScreenState.Hidden;
            // Gameplay screens get a more opaque overlay background.
            if (ScreenManager.isGameplayScreen(ID)) overlayAlphaRatio = 0.8f;
        }
        public virtual void Enable()
        {
            screenState = ScreenManager.ScreenState.TransitionOn;
        }
        public virtual void Disable()
        {
            screenState = ScreenManager.ScreenState.TransitionOff;
        }
        public void DisableInstantly()
        {
            screenState = ScreenManager.ScreenState.Hidden;
        }
        /// <summary>
        /// Only requests a fade-out from a visible or fading-in state, so Hidden screens are never
        /// pushed into TransitionOff.
        /// </summary>
        public void DisableIfNecessary()
        {
            if (screenState == ScreenManager.ScreenState.Active || screenState == ScreenManager.ScreenState.TransitionOn)
                Disable();
        }
        public void EnableIfNecessary()
        {
            if (screenState == ScreenManager.ScreenState.Hidden || screenState == ScreenManager.ScreenState.TransitionOff)
                Enable();
        }
        public virtual void HandleInput(geo.Input.Action action)
        {
            if (action == geo.Input.Action.MENU_BACK)
            {
                ScreenManager.Back();
                ScreenManager.gameCallBacks.audioPlayMenuDisable();
            }
        }
        /// <summary>
        /// The step is the frame time as a fraction of the fade duration. E.g. a 16 ms frame with a
        /// 200 ms fade moves the position by 0.08, so a full fade takes about 13 frames. A zero
        /// duration jumps a whole step at once.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;
            if (time == TimeSpan.Zero)
                transitionDelta = 1f;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            transitionPosition += transitionDelta * direction;

            // Clamping once the end is reached keeps the position within 0..1 for the byte cast in
            // TransitionAlpha.
            if ((direction < 0 && transitionPosition <= 0f) || (direction > 0 && transitionPosition >= 1f))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0f, 1f);
                return false;
            }
            return true;
        }

        /// <summary>
        /// One line of the non-localized font plus top and bottom padding; measuring a fixed string
        /// keeps this independent of the title text.
        /// </summary>
        protected int TitleHeight { get { return (int)(ScreenManager.StringNotLocalized.MeasureString("AA").Y + 2 * PadBig.Y); } }
        protected void UpdateOverlayTitle()
        {
            if (overlay.rect == Rectangle.Empty) InitializeOverlay();

            Rectangle titleRect = overlay.rect;
            // The game name is drawn with the non-localized drawer, and every other title with the
            // localized one.
            Utils.StringDrawer sDrawer = title == GeoGame.GameName ? ScreenManager.StringNotLocalized : ScreenManager.StringD;
            Vector2 tSize = sDrawer.MeasureString(title);

            titleRect.Height = (int)(1 * tSize.Y) + (int)(2 * PadBig.Y);            
            // Places the title box just above the main overlay, with a gap of 3.5 line radii
            // between them.
            titleRect.Y -= (titleRect.Height + (int)(3.5f * ScreenManager.roundLineRadius));

            // Except on the score screen, the title box and main overlay move down by the same
            // amount, so their gap is kept: a full TitleHeight on the skin chooser and half the
            // title box height elsewhere.
            if (ID != ScreenManager.GameScreenID.Score)
            {
               if (ID == ScreenManager.GameScreenID.ChooseSkin)
               {
                   titleRect.Y += TitleHeight;
                   overlay.IncrementY( TitleHeight );
               }
               else
               {
                   int ht = titleRect.Height / 2;
                   titleRect.Y += ht;
                   overlay.IncrementY(ht);
               }
            }

            overlayTitle.Initialize(titleRect, this);

            // Centres the text in the box from its measured size.
            titlePos.X = titleRect.X + (int)(titleRect.Width * 0.5f) - (int)(tSize.X / 2);
            titlePos.Y = titleRect.Y + (int)(titleRect.Height * 0.5f) - (int)(tSize.Y / 2) + ScreenManager.StringNotLocalized.LineSpacing * 0.5f;

            // On the main menu an icon sits at the box's left, inset by the small padding, with
            // its width taken from the texture's aspect ratio at the reduced height; the title is
            // then centred in the space to its right.
            if (ID == ScreenManager.GameScreenID.MainMenu)
            {
                titleIconRect = titleRect;
                titleIconRect.Height -= 2 * (int)PadSmall.X;
                titleIconRect.Width = Textures.WidthFromHeightAndRatio(ScreenManager.textures.gameIconSmall, titleIconRect.Height);
                titleIconRect.X += (int)(PadSmall.X * 1.0f);
                titleIconRect.Y += (int)(PadSmall.Y * 0.8f);
                titlePos.X = titleRect.X + titleIconRect.Width + (titleRect.Width - (int)PadSmall.X - titleIconRect.Width) / 2 - (int)tSize.X / 2;
            }
        }
        /// <summary>
        /// Default main overlay: a centred box covering 75% of the viewport each way; e.g. 1280x720
        /// gives 960x540 at (160, 90).
        /// </summary>
        protected void InitializeOverlay()
        {
            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            int vw = viewport.Width;
            int vh = this.ScreenManager.GraphicsDevice.Viewport.Height;
            float ratio = 0.75f;
            int overlayWidth = (int)(vw * ratio);
            int overlayHeight = (int)(vh * ratio);
            overlay.Initialize(new Rectangle(vw / 2 - overlayWidth / 2, vh / 2 - overlayHeight / 2, overlayWidth, overlayHeight), this);
        }
        public virtual void resolveStrings(Localization locales)
        {
            // Popup titles and empty titles are left as they are.
            if (!isPopup && title != "")
            {
                title = locales.get(title);
            }
            // The OK/Back labels are translated on popups too.
            overlayOKBack.strOK = locales.get(overlayOKBack.strOK);
            overlayOKBack.strBack = locales.get(overlayOKBack.strBack);
        }
        public virtual void resetScrolling()
        {
        }
    }
}
