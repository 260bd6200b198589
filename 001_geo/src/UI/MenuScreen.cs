using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    public abstract class MenuScreen : GameScreen
    {
        /// <summary>
        /// Entries are drawn top to bottom in list order, and selectedEntry indexes into this list.
        /// </summary>
        private List<MenuEntry> menuEntries = new List<MenuEntry>();

        public IList<MenuEntry> MenuEntries { get { return menuEntries; } }
        protected int selectedEntry = 0;

        public enum OverlayTypeX { Left, Center, Right }
        public enum OverlayTypeY { Top, Center, Down, AllHeight }
        protected OverlayTypeX overlayTypeX;
        protected OverlayTypeY overlayTypeY;

        public bool isMenuEntryWithValue;

        /// <summary>
        /// When hasScrolling is set, UpdateOverlayMenu reads the first nbItemsByScreen entries, so
        /// that value must not exceed MenuEntries.Count.
        /// </summary>
        protected int nbItemsByScreen = -1;
        /* For scrolling menus :
         * -1 means no scrolling, all menu items will fit within the screen height.
         * > 0 : scrolling is allowed, with this number of items per page.
         */

        public MenuScreen(ScreenManager m)
            : base(m)
        {
            overlayTypeX = OverlayTypeX.Left;
            overlayTypeY = OverlayTypeY.Top;
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting or cancelling.
        /// </summary>
        public override void HandleInput(Input.Action action)
        {
            if (action == Input.Action.MENU_UP)
            {
                // Up and down wrap around the ends of the list. With an empty list, Up leaves
                // selectedEntry at -1 and Down leaves it at 0, and either index would fail on
                // ACTIVATE.
                selectedEntry--;

                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            if (action == Input.Action.MENU_DOWN)
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            if (action == Input.Action.ACTIVATE)
            {
                OnActivateEntry(selectedEntry);
            }

            if (action == Input.Action.MENU_BACK)
            {
                OnCancel(null);
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnActivateEntry(int entryIndex) { menuEntries[selectedEntry].OnActivateEntry(); }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(EventArgs e) { ScreenManager.Back(); }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel(e); // Calling back derived class' OnCancel method
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only an active or fading-in screen shows a selection.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
            
        }
        public override void Draw(GameTime gameTime)
        {
            // The menu places its own overlay around its entries before base.Draw runs, so the
            // centred default placement is skipped.
            if (overlay.rect == Rectangle.Empty)
                UpdateOverlayMenu();

            base.Draw(gameTime);
            // The base still draws the frames, but entries are skipped while the screen is hidden.
            if (!(IsActive || ScreenState == ScreenManager.ScreenState.TransitionOff))
                return;

            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.FontMenu;
            Vector2 cursor = new Vector2(0, ID == ScreenManager.GameScreenID.ChooseList ? overlay.rect.Y : (overlay.rect.Y + PadBig.Y)); // Do not pad a first time in the case of ChooseList : even entries padding from the top, and odd entries padding from the bottom.

            this.ScreenManager.SpriteBatch.Begin();
            {
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    MenuEntry menuEntry = menuEntries[i];
                    // Each entry is centred vertically on the cursor: the cursor advances half the
                    // entry height before drawing it and half after.
                    cursor.Y += (int)(menuEntry.ScreenEstate(this).Y * 0.5f);
                    cursor.X = overlay.rect.X + PadBig.X;


                    bool isSelected = IsActive && (i == selectedEntry);
                    menuEntry.Draw(this, cursor, isSelected, gameTime);

                    cursor.Y += (int)(menuEntry.ScreenEstate(this).Y * 0.5f);
                }
            }
            this.ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Place the overlay for this menu screen, according overlayY/X properties.
        /// </summary>
        protected void UpdateOverlayMenu()
        {
            Viewport vp = ScreenManager.GraphicsDevice.Viewport;
            int screenWidth = vp.Width;
            int screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;

            // pad ends up as 1, so each side gets one big pad.
            int pad = 0;

            pad++;

            Vector2 size = Vector2.Zero; // To be the size of an overlay containing all menu entries.

            // A scrolling menu sizes the overlay for one page of nbItemsByScreen entries.
            // Otherwise the overlay fits all the entries.
            if (!this.hasScrolling)
                foreach (MenuEntry entry in MenuEntries)
                {
                    Vector2 screenEstate = entry.ScreenEstate(this);
                    size.X = Math.Max(size.X, screenEstate.X);
                    size.Y += screenEstate.Y;
                }
            else
                for (int i = 0; i < this.nbItemsByScreen; i++)
                {
                    Vector2 screenEstate = this.MenuEntries[i].ScreenEstate(this);
                    size.X = Math.Max(size.X, screenEstate.X);
                    size.Y += screenEstate.Y;
                }

            // This prevent titles from being too big for the overlay.
            // (For main menu game title)
            if (ID != ScreenManager.GameScreenID.MainMenu)
            {
                int sizeTitleX = (int)(ScreenManager.Font.MeasureString(title).X);
                if (sizeTitleX > size.X) size.X = sizeTitleX;
            }

            // For example, entries totalling 300x200 with a 50x25 pad give a 400x250 overlay.
            int width = (int)size.X + (int)(pad * 2 * PadBig.X);
            int height = (int)size.Y + (int)(pad * 2 * PadBig.Y);

            int positionX;
            switch (overlayTypeX)
            {
                case OverlayTypeX.Left:
                    // Left, Right and Down are fixed viewport fractions and do not account for the
                    // overlay size, so a wide or tall menu can extend past the screen edge.
                    positionX = (int)(screenWidth * 0.07f);
                    break;
                case OverlayTypeX.Center:
                    positionX = (int)(screenWidth * 0.5f) - (int)(size.X / 2.0f) - ((int)PadBig.X) * pad;
                    break;
                case OverlayTypeX.Right:
                    positionX = (int)(screenWidth * 0.85f);
                    break;
                default:
                    throw new Exception("UpdateOverlayMenu, overlayTypeX = " + (overlayTypeX));
            }
            int positionY;
            switch (overlayTypeY)
            {
                case OverlayTypeY.Top:
                    positionY = (int)(screenHeight * 0.18f);
                    break;
                case OverlayTypeY.AllHeight:
                    positionY = (int)(screenHeight * 0.18f);
                    break;
                case OverlayTypeY.Center:
                    positionY = (int)(screenHeight * 0.5f) - (int)(size.Y / 2.0f) - ((int)PadBig.Y) * pad;
                    break;
                case OverlayTypeY.Down:
                    positionY = (int)(screenHeight * 0.85f);
                    break;
                default:
                    throw new Exception("UpdateOverlayMenu, overlayTypeY = " + (overlayTypeY));
            }
            overlay.Initialize(new Rectangle(positionX, positionY, width, height), this);
        }

        public override void resolveStrings(Localization locales)
        {
            base.resolveStrings(locales);
            foreach (MenuEntry menuEntry in MenuEntries)
                menuEntry.resolveStrings(locales);
        }
    }
}
