using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace geo.UI
{
    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which
    /// can be combined with other layers to build up a complex menu system.
    /// For instance the main menu, the options menu, the "are you sure you
    /// want to quit" message box, and the main game itself are all implemented
    /// as screens.
    /// </summary>
    public abstract class GameScreen
    {
        #region Fields

        /// <summary>
        /// Identifies the screen kind; Draw, Initialize and the overlay code compare it against
        /// Question, Intro, MainMenu, Score and ChooseList, and ask the ScreenManager whether it
        /// is a gameplay or OKBack screen.
        /// </summary>
        public ScreenManager.GameScreenID ID;
        protected string title;
        protected Vector2 titlePos;
        Rectangle titleIconRect;

        /// <summary>
        /// Normally, when the same screen is added twice, it is not added (user will go to the first).
        /// But if screen is allowRepeat, it can be added twice. Examples : Question and ChooseList screens.
        /// </summary>
        public bool allowRepeat;

        protected bool hasScrolling;
        public bool canScrollUp;
        public bool canScrollDown;

        protected bool hasFooter;

        /// <summary>
        /// Bottom of the question and score boxes, as a fraction of the viewport height.
        /// </summary>
        protected static float decalageYRatioForGamePlayScreens = 0.94f;

        public static float ratioArrowSizeToFontPad = 0.7f;
        protected int scrollingOffsetY;
        public Rectangle scrollingUpRect = Rectangle.Empty;
        public Rectangle scrollingDownRect = Rectangle.Empty;

        /// <summary>
        /// Padding in pixels: X is horizontal and Y vertical. The big pad frames the overlays and
        /// the small pad spaces the OK/Back icons and the title icon.
        /// </summary>
        public Vector2 PadBig = new Vector2(50, 25);
        public Vector2 PadSmall = new Vector2(12, 12);
        // Whether this screen is a pop-up screen.
        private bool isPopup;
        private ScreenManager.ScreenState screenState;

        // Indicates how long the screen takes to transition on when it is activated.
        TimeSpan transitionOnTime = TimeSpan.Zero;

        // Indicates how long the screen takes to transition off when it is deactivated.
        TimeSpan transitionOffTime = TimeSpan.Zero;

        // Gets the current position of the screen transition, ranging
        // from zero (fully active, no transition) to one (transitioned
        // fully off to nothing).
        float transitionPosition = 1;

        // Reference to the ScreenManager, who handles input
        private ScreenManager screenManager;

        /// <summary>
        /// A framed rectangle: a filled texture plus a rounded outline that is rebuilt every time
        /// the rectangle changes. Rectangle.Empty means "not placed yet", and the draw code uses
        /// that to trigger lazy initialization.
        /// </summary>
        public class Overlay
        {
            GameScreen screen;
            public Rectangle rect
            {
                get
                {
                    return Rect;
                }
            }
            Rectangle Rect;
            public bool Show;
            public List<RoundLine> outline;
            /// <summary>
            /// Moving or resizing must go through Initialize again, otherwise the outline stays at
            /// the old position. This needs a screen from an earlier Initialize call, because
            /// screen is still null on a fresh Overlay.
            /// </summary>
            public void IncrementY(int Y)
            {
                Rect.Y += Y;
                this.Initialize(Rect, screen);
            }
            public void IncrementHeight(int H)
            {
                Rect.Height += H;
                this.Initialize(Rect, screen);
            }

            public Overlay()
            {
                Rect = Rectangle.Empty;
                outline = new List<RoundLine>();
                Show = true;
            }
            public void Initialize(Rectangle r, GameScreen screen)
            {
                this.screen = screen;
                Rect = r;
                InitializeLines(screen.ScreenManager.GraphicsDevice.Viewport.Height, screen.ScreenManager.roundLineRadius);
            }

            /// <summary>
            /// Builds the left, top, bottom and right edges, pushed outward by half the line radius
            /// plus one so the thick rounded strokes fall outside the filled rectangle. For
            /// example, radius 6 gives 4: the left edge sits at X-5 and the right edge at
            /// X+Width+4.
            /// </summary>
            void InitializeLines(int screenHeight, int roundLineRadius)
            {
                List<RoundLine> lines = new List<RoundLine>();
                int addToRectBecauseOfRoundLines = roundLineRadius / 2 + 1;
                lines.Add(new RoundLine(rect.X - addToRectBecauseOfRoundLines - 1, rect.Y - addToRectBecauseOfRoundLines - 1, rect.X - addToRectBecauseOfRoundLines - 1, rect.Y + rect.Height + addToRectBecauseOfRoundLines));
                lines.Add(new RoundLine(rect.X - addToRectBecauseOfRoundLines - 1, rect.Y - addToRectBecauseOfRoundLines - 1, rect.X + rect.Width + addToRectBecauseOfRoundLines, rect.Y - addToRectBecauseOfRoundLines - 1));
                lines.Add(new RoundLine(rect.X - addToRectBecauseOfRoundLines - 1, rect.Y + rect.Height + addToRectBecauseOfRoundLines, rect.X + rect.Width + addToRectBecauseOfRoundLines, rect.Y + rect.Height + addToRectBecauseOfRoundLines));
                lines.Add(new RoundLine(rect.X + rect.Width + addToRectBecauseOfRoundLines, rect.Y - addToRectBecauseOfRoundLines - 1, rect.X + rect.Width + addToRectBecauseOfRoundLines, rect.Y + rect.Height + addToRectBecauseOfRoundLines));

                // The lines are converted using the viewport height, which suggests a coordinate
                // system with Y pointing up; the outline is stored in the converted form.
                outline = RoundLine.ToScreenCoordinates(screenHeight, lines);
            }
        };

        /// <summary>
        /// An optional Overlay to put at the top (useful for Titles)
        /// </summary>
        public Overlay overlayTitle = new Overlay();

        /// <summary>
        /// The main overlay
        /// </summary>
        public Overlay overlay = new Overlay();

        /// <summary>
        /// An optional overlay to put at the bottom (can be useful to prevent artefacts when overlays are rolling)
        /// </summary>
        Overlay overlayFooter = new Overlay();

        /// <summary>
        /// Fraction of the transition alpha given to overlay fills. For example, 0.66 at full
        /// opacity gives 168. Initialize raises it to 0.8 for gameplay screens.
        /// </summary>
        protected float overlayAlphaRatio = 0.66f;


        // If any screen is "OKBack", we show these buttons.
        class OverlayOKBack
        {
            public Overlay overlay;
            public Overlay OK;
            public Overlay Back;

            public string strBack = "BACK";
            public string strOK = "OK";
            public Vector2 strBackPos = Vector2.Zero;
            public Vector2 strOKPos = Vector2.Zero;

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
        /// <summary>
        /// One instance per screen. Its rectangle is computed on the first DrawOKBack and never
        /// recomputed, so string changes after that point do not resize it.
        /// </summary>
        OverlayOKBack overlayOKBack = new OverlayOKBack();

        #endregion

        public bool HasScrolling { get { return this.hasScrolling; } }

        void InitializeScrolling()
        {
            // The arrows sit 4% of the viewport height inside the top and bottom of the main
            // overlay. For example, a height of 768 gives 30 px.
            scrollingOffsetY = (int)(ScreenManager.GraphicsDevice.Viewport.Height * 0.04f);

            // The arrow is a square of 70% of the big horizontal pad and is centred in the
            // remaining 30%. With PadBig.X 50 that gives a 35 px square with 7 px padding on the
            // right.
            int scrollingCommandsSize = (int)(PadBig.X * ratioArrowSizeToFontPad);
            int scrollingRightPadding = (int)(PadBig.X * (1 - ratioArrowSizeToFontPad) * 0.5f);

            scrollingUpRect.Width = scrollingCommandsSize;
            scrollingUpRect.Height = scrollingUpRect.Width; // square !
            // This depends on overlay.rect already being placed. Draw calls it only after the
            // overlay exists and while scrollingUpRect.Width is still 0, so it runs once.
            scrollingUpRect.X = overlay.rect.X + overlay.rect.Width - scrollingCommandsSize - scrollingRightPadding;
            scrollingUpRect.Y = overlay.rect.Y + scrollingOffsetY;
            scrollingDownRect = scrollingUpRect;
            scrollingDownRect.Y = overlay.rect.Y + overlay.rect.Height - scrollingCommandsSize - scrollingOffsetY;
        }

        #region Properties

        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        public bool IsPopup { get { return isPopup; } protected set { isPopup = value; } }

        /// <summary>
        /// Indicates how long the screen takes to transition on when it is activated.
        /// </summary>
        public TimeSpan TransitionOnTime { get { return transitionOnTime; } protected set { transitionOnTime = value; } }

        /// <summary>
        /// Indicates how long the screen takes to transition off when it is deactivated.
        /// </summary>
        public TimeSpan TransitionOffTime { get { return transitionOffTime; } protected set { transitionOffTime = value; } }

        /// <summary>
        /// Gets the current position of the screen transition, ranging
        /// from zero (fully active, no transition) to one (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionPosition { get { return transitionPosition; } protected set { transitionPosition = value; } }

        /// <summary>
        /// Gets the current alpha of the screen transition, ranging
        /// from 255 (fully active, no transition) to
        /// 0 (transitioned fully off to nothing).
        /// </summary>
        protected byte TransitionAlpha { get { return (byte)(255 - TransitionPosition * 255); } }

        /// <summary>
        /// Gets the current screen transition state.
        /// </summary>
        public ScreenManager.ScreenState ScreenState { get { return screenState; } protected set { screenState = value; } }

        public Color colorAlpha(Color c)
        {
            // Keeps the RGB of c and replaces its alpha with the current transition alpha.
            return new Color(c, TransitionAlpha);
        }

        /// <summary>
        /// Returns the alpha of the OKBack overlay.
        /// </summary>
        /// <returns></returns>
        byte alphaOKBackOverlay(bool isOverlay)
        {
            if (isPopup)
            {
                if (isOverlay)
                    return 0; // Popups use game's overlay for background
                else
                    return TransitionAlpha;
            }
            else
            {
                // Whether this is the first OKBack screen depends on ScreenManager state for the
                // current frame, so the result can change with draw order.
                if (this.ScreenManager.wasOKBackAlreadyDrawnAsNotPopup()) // This screen is NOT the first OKBack : 1st one is a bit translucent.
                {
                    if (screenState != ScreenManager.ScreenState.TransitionOn && screenState != ScreenManager.ScreenState.Active)
                        return 0;
                    else
                    {
                        if (isOverlay)
                            return (byte)(TransitionAlpha * overlayAlphaRatio);
                        else
                            return TransitionAlpha;
                    }
                }
                else // This screen IS the first OKBack : opaque, and with overlay.
                {
                    if (screenState != ScreenManager.ScreenState.TransitionOn && screenState != ScreenManager.ScreenState.Active)
                        return 0;
                    else
                    {
                        if (isOverlay)
                            return (byte)(overlayAlphaRatio * 255);
                        else
                            return 255;
                    }
                }
            }
        }
        /// <summary>
        /// Returns color to draw OKBack text items
        /// </summary>
        public Color colorOKBackText()
        {
            return new Color(Color.Black, alphaOKBackOverlay(false));
        }
        /// <summary>
        /// Returns color to draw OKBack buttons.
        /// </summary>
        public Color colorOKBackButtons()
        {
            return new Color(Color.White, alphaOKBackOverlay(false));
        }
        /// <summary>
        /// Returns color to draw OKBack overlay.
        /// </summary>
        public Color colorOKBackOverlay()
        {
            return new Color(Color.White, alphaOKBackOverlay(true));
        }

        /// <summary>
        /// Returns the overlay's color, according to fading.
        /// </summary>
        public Color colorOverlay()
        {
            return new Color(Color.White, (byte)(TransitionAlpha * overlayAlphaRatio));
        }
        /// <summary>
        /// Returns the text's color, according to fading.
        /// </summary>
        public Color colorText(bool selected)
        {
            // Becomes fully transparent once the screen is transitioning off or hidden, so the
            // text vanishes at once instead of fading out.
            return new Color(selected ? Color.Red : Color.Black, alphaTransitionOnOnly());
        }
        /// <summary>
        /// Returns the text's color, according to fading.
        /// </summary>
        public Color colorText()
        {
            return colorText(false);
        }
        /// <summary>
        /// Returns the text's (selected) color, according to fading.
        /// </summary>
        public Color colorTextSelected()
        {
            return colorText(true);
        }
        /// <summary>
        /// Returns alpha value only in TransitionOn/Active state. Empty otherwise.
        /// </summary>
        public byte alphaTransitionOnOnly() // Called by MenuEntries
        {
            if (screenState == ScreenManager.ScreenState.TransitionOn || screenState == ScreenManager.ScreenState.Active)
            {
                return TransitionAlpha;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// True while a screen is fading in as well, so menu entries can already show a selection
        /// during the fade-in.
        /// </summary>
        public bool IsActive { get { return (screenState == ScreenManager.ScreenState.TransitionOn || screenState == ScreenManager.ScreenState.Active); } }

        /// <summary>
        /// Gets the manager that this screen belongs to.
        /// </summary>
        public ScreenManager ScreenManager { get { return screenManager; } internal set { screenManager = value; } }

        #endregion
        public GameScreen(ScreenManager m)
        {
            screenManager = m;
            // A new screen starts hidden with a 0.2 s fade each way, and Enable must be called to
            // show it.
            screenState = ScreenManager.ScreenState.Hidden;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        // Load graphics content for the screen.
        public virtual void LoadContent() { }

        // Unload content for the screen.
        public virtual void UnloadContent() { }

        public virtual void Update(GameTime gameTime)
        {
            switch (screenState)
            {
                case ScreenManager.ScreenState.TransitionOn:
                    // The position moves toward 0 while transitioning on. UpdateTransition returns
                    // false when the end is reached.
                    if (!UpdateTransition(gameTime, transitionOnTime, -1))
                        screenState = ScreenManager.ScreenState.Active; // Transition on ended.
                    else
                        screenState = ScreenManager.ScreenState.TransitionOn; // still transitionning
                    break;

                case ScreenManager.ScreenState.TransitionOff:
                    // The fade-out is timed with TransitionOffTime.
                    if (UpdateTransition(gameTime, transitionOffTime, 1))
                        screenState = ScreenManager.ScreenState.TransitionOff; // still transitionning
                    else
                        screenState = ScreenManager.ScreenState.Hidden; // transition off ended.

                    break;
                // Nothing to do on the screen, turned off :
                case ScreenManager.ScreenState.Active:
                case ScreenManager.ScreenState.Hidden:
                default:
                    break;
            }
        }

        public virtual void Initialize()
        {
            screenState = ScreenManager.ScreenState.Hidden;

            // Initialize resets the state to Hidden, so call it before Enable and not after.
            if (ScreenManager.isGameplayScreen(this.ID))
                this.overlayAlphaRatio = 0.8f; // We want to see more of the gameplay behind these shots
        }

        /// <summary>
        /// A LOT MORE readable alternative to the old "MakeActive" (sometimes true, sometimes false).
        /// </summary>
        public virtual void Enable()
        {
            screenState = ScreenManager.ScreenState.TransitionOn;
        }
        /// <summary>
        /// A LOT MORE readable alternative to the old "MakeActive" (sometimes true, sometimes false).
        /// </summary>
        public virtual void Disable()
        {
            screenState = ScreenManager.ScreenState.TransitionOff;
        }
        /// <summary>
        /// Instant disable (when it doesn't make sense to see the screen hiding, for example.)
        /// </summary>
        public void DisableInstantly()
        {
            screenState = ScreenManager.ScreenState.Hidden;
        }
        public void DisableIfNecessary()
        {
            if (screenState == ScreenManager.ScreenState.TransitionOn || screenState == ScreenManager.ScreenState.Active)
            {
                Disable();
            }
        }
        public void EnableIfNecessary()
        {
            if (screenState == ScreenManager.ScreenState.TransitionOff || screenState == ScreenManager.ScreenState.Hidden)
            {
                Enable();
            }
        }

        public virtual void HandleInput(Input.Action action)
        {
            switch (action)
            {
                case Input.Action.MENU_BACK:
                    ScreenManager.Back();
                    break;
            }
        }

        /// <summary>
        /// Moves transitionPosition by the elapsed fraction of time in the given direction (-1
        /// means on, +1 means off) and clamps it once it passes the target. A zero duration
        /// finishes in one step. For example, a 16 ms frame over 200 ms gives 0.08 per update.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // How much should we move by?
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            if (((direction < 0) && (transitionPosition <= 0)) || ((direction > 0) && (transitionPosition >= 1)))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0.0f, 1.0f);
                return false; // THE end of the transition !
            }

            // Transition is still in action
            return true;
        }

        public virtual void Draw(GameTime gameTime)
        {
            // Layout is built lazily on the first Draw because it needs the viewport and the
            // fonts. Subclasses that place overlay earlier (MenuScreen) skip this centered
            // default.
            if (overlay.rect == Rectangle.Empty) InitializeOverlay();

            ScreenManager.SpriteBatch.Begin();
            {
                // We don't want to draw a title AND overlayMenu with title ("Choose sound" or something.)
                if (!isPopup && ID != ScreenManager.GameScreenID.Question)
                {
                    // Draw Title
                    DrawTitle(gameTime);
                }
                // Initialize scrolling arrows if necessary
                if (hasScrolling && scrollingUpRect.Width == 0) InitializeScrolling();

                // Draw overlay
                DrawOverlay(gameTime, overlay, colorOverlay(), false);
                // The OK/Back panel is drawn inside the same SpriteBatch Begin/End pair as the
                // main overlay, after it, so it appears on top.
                if (ScreenManager.isOKBackScreen(this.ID))
                    DrawOKBack(gameTime);

                if (hasFooter)
                {
                    if (overlayFooter.rect == Rectangle.Empty) InitializeOverlayFooter();
                    DrawOverlay(gameTime, overlayFooter, colorOverlay(), false);
                }
            }
            ScreenManager.SpriteBatch.End();
        }
        protected void DrawOverlay(GameTime gameTime, Overlay o, Color c, bool isOverlayOKBack)
        {
            DrawOverlay(gameTime, o, c, isOverlayOKBack, ScreenManager.lineColorDefault);
        }
        protected void DrawOverlay(GameTime gameTime, Overlay o, Color c, bool isOverlayOKBack, Color customBordersColor)
        {
            if (!o.Show) return;

            byte alpha = TransitionAlpha;
            // The OK/Back outline alpha is 0 when fading out and 255 when the screen fades in as
            // the first OKBack screen; otherwise it follows the transition.
            if (isOverlayOKBack)
            {
                if (screenState == ScreenManager.ScreenState.TransitionOff)
                    alpha = 0; // OKBack overlay should be hidden when transitionning off.
                else if (!ScreenManager.wasOKBackAlreadyDrawnAsNotPopup() && screenState == ScreenManager.ScreenState.TransitionOn)
                    alpha = 255;
            }

            Color drawingColor = c;
            // The Intro screen ignores the requested color and always uses a fixed translucent
            // black fill.
            if (ID == ScreenManager.GameScreenID.Intro)
                drawingColor = new Color(Color.Black, 0.33f);

            ScreenManager.SpriteBatch.Draw(ScreenManager.textures.overlay, o.rect, drawingColor);
            ScreenManager.DrawRoundLines(o.outline, gameTime, alpha, customBordersColor);

            // Scrolling info is drawn with every overlay, including the title, footer and OK/Back
            // panels.
            if (this.HasScrolling) this.ScreenManager.DrawScrollingInfo(this, gameTime);
        }
        protected void DrawOKBack(GameTime gameTime)
        {
            if (overlayOKBack.overlay.rect == Rectangle.Empty)
                InitializeOverlayOKBack();

            // Draw overlay
            DrawOverlay(gameTime, overlayOKBack.overlay, colorOKBackOverlay(), true);

            // Draw buttons
            ScreenManager.SpriteBatch.Draw(ScreenManager.textures.buttonA, overlayOKBack.OK.rect, colorOKBackButtons());
            ScreenManager.SpriteBatch.Draw(ScreenManager.textures.buttonB, overlayOKBack.Back.rect, colorOKBackButtons());

            // Draw texts
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, overlayOKBack.strOK, overlayOKBack.strOKPos, colorOKBackText(), 0f, ScreenManager.FontDecalageForHalfHeight(ScreenManager.Font, 0, overlayOKBack.strOK), 1f, SpriteEffects.None, 0f);
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, overlayOKBack.strBack, overlayOKBack.strBackPos, colorOKBackText(), 0f, ScreenManager.FontDecalageForHalfHeight(ScreenManager.Font, 0, overlayOKBack.strBack), 1f, SpriteEffects.None, 0f);
        }
        /// <summary>
        /// This function places an overlay at the BOTTOM-right of the screen
        /// </summary>
        protected void InitializeOverlayOKBack()
        {
            Rectangle rect = new Rectangle();
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            // The icon height is 5% of the viewport. The width keeps the aspect ratio of the
            // button texture.
            int iconHeight = (int)(viewport.Height * 0.05f);
            float ratio = (float)ScreenManager.textures.buttonA.Width / (float)ScreenManager.textures.buttonA.Height;
            int iconWidth = (int)(iconHeight * ratio);
            rect.Height = iconHeight + (int)(2 * PadSmall.Y);
            // The layout is pad, icon, pad, "OK", pad, icon, pad, "BACK", pad, which is five small
            // pads in total.
            rect.Width = iconWidth * 2 + (int)ScreenManager.Font.MeasureString(overlayOKBack.strOK).X + (int)ScreenManager.Font.MeasureString(overlayOKBack.strBack).X + (int)(5 * PadSmall.X);

            if (!isPopup)
            {
                // A regular menu puts the panel at the bottom-right, about 3.4% in from the right
                // edge, with its bottom at 90% of the height. A popup centres the panel near the
                // bottom of its own overlay and hides the panel's background.
                rect.X = (int)(viewport.Width * 0.966f) - rect.Width;
                rect.Y = (int)(ScreenManager.GraphicsDevice.Viewport.Height * 0.9f) - rect.Height;
                overlayOKBack.overlay.Show = true; // normal menu
            }
            else
            {
                rect.X = overlay.rect.X + (int)(overlay.rect.Width / 2f) - (int)(rect.Width / 2f);
                rect.Y = overlay.rect.Y + overlay.rect.Height - (int)(1.5f * ScreenManager.Font.LineSpacing) - (int)PadBig.Y;
                overlayOKBack.overlay.Show = false;
            }

            overlayOKBack.overlay.Initialize(rect, this);

            Rectangle rectOK = rect;
            rectOK.Width = iconWidth;
            rectOK.Height = iconHeight;
            rectOK.X += (int)PadSmall.X;
            rectOK.Y += (int)PadSmall.Y;
            overlayOKBack.OK.Initialize(rectOK, this);

            Rectangle rectBack = rect;
            rectBack.Width = iconWidth;
            rectBack.Height = iconHeight;
            // The Back icon starts after the first pad, the OK icon, the "OK" text, and two more
            // pads.
            rectBack.X += (int)(3 * PadSmall.X) + rectOK.Width + (int)ScreenManager.Font.MeasureString(overlayOKBack.strOK).X;
            rectBack.Y += (int)PadSmall.Y;
            overlayOKBack.Back.Initialize(rectBack, this);

            // The text Y is the icon's vertical middle; DrawString's origin of half the font
            // height centres the text on it.
            overlayOKBack.strOKPos = new Vector2(rectOK.X + rectOK.Width + (int)PadSmall.X, rectOK.Y + (rectOK.Height * 1) / 2);
            overlayOKBack.strBackPos = new Vector2(rectBack.X + rectBack.Width + (int)PadSmall.X, rectBack.Y + (rectBack.Height * 1) / 2);
        }

        /// <summary>
        /// This function draws a title overlay, attached to the "overlay" rectangle.
        /// </summary>
        protected void DrawTitle(GameTime gameTime)
        {
            if (overlayTitle.rect == Rectangle.Empty)
                UpdateOverlayTitle();

            DrawOverlay(gameTime, overlayTitle, colorOverlay(), false);
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, title, titlePos, colorText(), 0f, ScreenManager.FontDecalageForHalfHeight(ScreenManager.Font, 0, title), 1f, SpriteEffects.None, 0f);
            
            if (ID == ScreenManager.GameScreenID.MainMenu)
                ScreenManager.SpriteBatch.Draw(ScreenManager.textures.gameIconSmall, titleIconRect, colorAlpha(Color.White));
        }
        protected void UpdateOverlayTitle()
        {
            // The title is placed relative to the main overlay, so the overlay must exist first.
            if (overlay.rect == Rectangle.Empty)
                InitializeOverlay(); // Normal overlay position should be up to date

            Rectangle rect = overlay.rect;

            Vector2 titleSize = ScreenManager.Font.MeasureString(title);
            rect.Height = (int)(1 * titleSize.Y) + (int)(2 * PadBig.Y);
            // The title panel sits above the main overlay, with a gap of 3.5 times the line
            // radius.
            rect.Y -= rect.Height + (int)(ScreenManager.roundLineRadius * 3.5f);

            // On every screen except Score, the title and the main overlay both move down by half
            // the title height. This changes overlay.rect, so it only happens once, because
            // overlayTitle.rect is then no longer empty.
            if (ID != ScreenManager.GameScreenID.Score)
            {
                int delta = rect.Height / 2;
                rect.Y += delta; // because of first pressing on any key.
                this.overlay.IncrementY(delta);
            }

            overlayTitle.Initialize(rect, this);

            titlePos.X = rect.X + (int)(rect.Width * 0.5f) - (int)(titleSize.X / 2.0f);
            // The vertical position adds half the line spacing to offset the DrawString origin,
            // which is half the font height.
            titlePos.Y = rect.Y + (int)(rect.Height * 0.5f) - (int)(titleSize.Y / 2.0f) + ScreenManager.Font.LineSpacing * 0.5f;

            if (ID == ScreenManager.GameScreenID.MainMenu)
            {
                titleIconRect = rect;
                titleIconRect.Height -= 2 * (int)PadSmall.X;
                titleIconRect.Width = Utils.Textures.WidthFromHeightAndRatio(ScreenManager.textures.gameIconSmall, titleIconRect.Height);
                titleIconRect.X += (int)(PadSmall.X * 1f);
                titleIconRect.Y += (int)(PadSmall.Y * 0.8f);

                // On the MainMenu the title text is centred in the space to the right of the
                // icon.
                titlePos.X = rect.X + titleIconRect.Width + ((rect.Width - (int)PadSmall.X - titleIconRect.Width) / 2) - ((int)titleSize.X / 2);
            }
        }

        /// <summary>
        /// This function places an overlay at the center of the screen
        /// </summary>
        protected void InitializeOverlay()
        {
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            int screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            float ratio = 0.75f;

            // The default overlay covers 75% of the viewport in each direction, centred. For
            // example, 1024x768 gives 768x576 at (128,96).
            int overlayWidth = (int)(screenWidth * ratio);
            int overlayHeight = (int)(screenHeight * ratio);

            overlay.Initialize(new Rectangle(screenWidth / 2 - overlayWidth / 2, screenHeight / 2 - overlayHeight / 2, overlayWidth, overlayHeight), this);
        }
        protected void InitializeOverlayFooter()
        {
            Rectangle rect = overlay.rect;
            // The footer sits directly below the main overlay, separated by twice the line radius.
            // Its height uses PadBig.X rather than .Y.
            rect.Y += rect.Height + 2 * ScreenManager.roundLineRadius;
            rect.Height = (int)(ScreenManager.Font.LineSpacing + 2 * PadBig.X);
            overlayFooter.Initialize(rect, this);
        }

       
        /// <summary>
        /// A very useful function to resolve dll strings, once language has been selected.
        /// </summary>
        /// <param name="locales"></param>
        public virtual void resolveStrings (Localization locales) 
        {
            // Localized values replace the keys, so calling this twice would look up the already
            // translated text. A popup's title is left untranslated.
            if (!isPopup) title = locales.get(title);
            overlayOKBack.strOK = locales.get(overlayOKBack.strOK);
            overlayOKBack.strBack = locales.get(overlayOKBack.strBack);
        }
        public virtual void resetScrolling() { }



    }
}
