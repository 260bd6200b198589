/*
 * Base for menu screens: it holds a list of entries with one selected index, routes navigation
 * actions to them, and sizes its overlay to fit them. HandleInput wraps the selection at both ends
 * and passes activation to the selected entry. Update and Draw tell each entry whether it is
 * selected, which is only true while the screen IsActive. InitializeOverlayMenu measures the
 * entries, title and footer lines, adds padding, and places the box by the X and Y anchor
 * settings, shifting it left when it would overlap the OK/Back panel. Draw builds this overlay on
 * first use, before the base class draws it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using geo.UI;

namespace geo.UI
{
    public abstract class MenuScreen : GameScreen
    {
        public IList<MenuEntry> MenuEntries { get { return menuEntries; } }
        List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected int selectedEntry = 0;
       /// <summary>
       /// Number of entries that fit on one screen when scrolling; it is -1 until set, and the
       /// layout loop reads exactly that many entries on scrolling screens.
       /// </summary>
       protected int nbItemsByScreen = -1;
        
        public enum OverlayTypeX
        {
            Left,
            Center,
            Right
        }
        public enum OverlayTypeY
        {
            Top,
            Center,
            Down,
            AllHeight
        }
        protected OverlayTypeX overlayTypeX = OverlayTypeX.Left;
        protected OverlayTypeY overlayTypeY = OverlayTypeY.Top;

        public bool isMenuEntryWithValue = false;

        protected string[] footerLines;

        public MenuScreen(ScreenManager m)
            : base(m)
        {
        }
        public override void HandleInput(geo.Input.Action action)
        {
            // Move to the previous menu entry?
            if (action == geo.Input.Action.MENU_UP)
            {
                // Wraps to the last entry; e.g. up from 0 in a five-entry menu selects 4.
                selectedEntry--;
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            // Move to the next menu entry?
            if (action == geo.Input.Action.MENU_DOWN)
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            if (action == geo.Input.Action.ACTIVATE)
            {
                ScreenManager.gameCallBacks.audioPlayMenuEnable();
                OnActivateEntry(selectedEntry);
            }
            if (action == geo.Input.Action.MENU_BACK)
            {
                ScreenManager.gameCallBacks.audioPlayMenuDisable();
                // Plays the disable sound, then OnCancel returns to the previous screen by
                // default.
                OnCancel(null);
            }
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnActivateEntry(int entryIndex)
        {
            // Activates the entry at selectedEntry; HandleInput always passes that same index as
            // entryIndex.
            menuEntries[selectedEntry].OnActivateEntry();
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(EventArgs e) { ScreenManager.Back(); }
        /// <summary>
        /// Overload with an event handler's signature so cancel can be wired to events; the sender
        /// is ignored.
        /// </summary>
        protected void OnCancel(Object sender, EventArgs e) { OnCancel(e); }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            for (int i = 0; i < menuEntries.Count; ++i)
            {
                // Entries are only highlighted while the screen is active or fading in.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Builds the menu-sized overlay before base.Draw, which would otherwise fall back to
            // the default 75% box.
            if (overlay.rect == Rectangle.Empty) InitializeOverlayMenu();

            base.Draw(gameTime);

            // Entries are drawn only while the screen is visible or fading out; a Hidden screen
            // stops after the base drawing.
            if (!IsActive && ScreenState != ScreenManager.ScreenState.TransitionOff) return;
            // The choose-list screen starts entries at the overlay top; other screens leave
            // PadBig.Y of top padding.
            Vector2 pos = new Vector2(0, ID == ScreenManager.GameScreenID.ChooseList ? overlay.rect.Y : overlay.rect.Y +  PadBig.Y);
            ScreenManager.spBegin();

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];
                // Each entry is drawn at its vertical centre, with half its height added before
                // and half after. E.g. heights 40 and 60 from a top of 100 put the centres at 120
                // and 170.
                pos.Y += (int)(menuEntry.ScreenEstate(this).Y * 0.5f);
                pos.X = overlay.rect.X + PadBig.X;
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntry.Draw(this, pos, isSelected, gameTime);
                pos.Y += (int)(menuEntry.ScreenEstate(this).Y * 0.5f);
            }

            // Footer lines continue below the entries, one line spacing apart, each centred in the
            // overlay.
            if (footerLines != null)
            {
                foreach (string s in footerLines)
                {
                    pos.Y += ScreenManager.StringD.LineSpacing;
                    pos.X = overlay.rect.X + overlay.rect.Width / 2 - ScreenManager.StringD.MeasureString(s).X / 2;
                    ScreenManager.StringD.Draw(s, pos, colorText());
                }
            }

            ScreenManager.spEnd();
        }
        public void InitializeOverlayMenu()
        {
            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            int vw = viewport.Width;
            int vh = this.ScreenManager.GraphicsDevice.Viewport.Height;

            Vector2 textDim = Vector2.Zero;
            // Without scrolling every entry is measured; with scrolling only the first
            // nbItemsByScreen are, so the box fits one page.
            if (!hasScrolling)
            {
                int i = 0;
                while (i < MenuEntries.Count)
                {
                    Vector2 d = MenuEntries[i++].ScreenEstate(this);

                    textDim.X = Math.Max(textDim.X, d.X);
                    textDim.Y += d.Y;
                }
            }
            else
            {
                for (int i = 0; i < nbItemsByScreen; i++)
                {
                    Vector2 d = MenuEntries[i].ScreenEstate(this);

                    textDim.X = Math.Max(textDim.X, d.X);
                    textDim.Y += d.Y;
                }
            }
            // The box is widened to fit the title on every screen except the main menu.
            if (ID != ScreenManager.GameScreenID.MainMenu)
            {
                int titleDimX = (int)ScreenManager.StringD.MeasureString(title).X;
                if (titleDimX > textDim.X)
                {
                    textDim.X = titleDimX;
                }
            }

            if (footerLines != null)
            {
                // One extra line spacing is reserved above the footer. Footer heights use the
                // non-localized font's spacing, while widths and drawing use the localized font.
                textDim.Y += ScreenManager.StringNotLocalized.LineSpacing;
                for (int i = 0; i < footerLines.Length; i++)
                {
                    textDim.Y += ScreenManager.StringNotLocalized.LineSpacing;
                    textDim.X = Math.Max(textDim.X, ScreenManager.StringD.MeasureString(footerLines[i]).X);
                }
            }


            // Pads content by PadBig on each side; e.g. 300x200 of content gives a 400x250 box.
            int overlayWidth = (int)textDim.X + (int)(2 * PadBig.X);
            int overlayHeight = (int)textDim.Y + (int)(2 * PadBig.Y);

            int overlayPosX;
            switch (overlayTypeX)
            {
                case OverlayTypeX.Left: overlayPosX = (int)(vw * 0.07f);
                    break;
                // Center puts the middle of the padded box at mid-screen; Left and Right use fixed
                // fractions of the viewport width.
                case OverlayTypeX.Center: overlayPosX = (int)(((float)vw) * 0.5f) - (int)(textDim.X / 2) - (int)PadBig.X;
                    break;
                case OverlayTypeX.Right: overlayPosX = (int)(((float)vw) * 0.85f);
                    break;
                default: throw new Exception("UpdateOverlayMenu, overlayTypeX = " + overlayTypeX);
            }
            int overlayPosY;
            switch (overlayTypeY)
            {
                case OverlayTypeY.AllHeight: overlayPosY = (int)( ((float)vh) * 0.18f );
                    break;
                case OverlayTypeY.Top: overlayPosY = (int)(vh * 0.1f);
                    break;
                case OverlayTypeY.Center: overlayPosY = (int)( ((float)vh) * 0.5f) - (int)(textDim.Y / 2) - (int)PadBig.Y;
                    break;
                case OverlayTypeY.Down: overlayPosY = (int)(((float)vh) * 0.85f);
                    break;
                default: throw new Exception("UpdateOverlayMenu, overlayTypeY = " + overlayTypeY);
            }

            // On OK/Back screens the manager tests the box's bottom, plus half a title height and
            // PadBig.Y, against the panel. If it reports an overlap, the box moves left by the
            // offset the manager returns for the box's right edge.
            if (ScreenManager.isOKBackScreen(ID) && ScreenManager.OverlapOkBack_dimY((int)(overlayPosY + overlayHeight + TitleHeight / 2 + PadBig.Y)))
            {
                overlayPosX -= ScreenManager.OffsetDontOverlapOKBack(overlayPosX + overlayWidth);
            }

            overlay.Initialize(new Rectangle(overlayPosX, overlayPosY, overlayWidth, overlayHeight), this);
        }
        
        public override void resolveStrings( Localization locales )
        {
            base.resolveStrings(locales);
            // Entries translate their own labels after the title and OK/Back strings are resolved.
            foreach (MenuEntry menuEntry in MenuEntries)
            {
                menuEntry.resolveStrings(locales);
            }
        }
    }
}
