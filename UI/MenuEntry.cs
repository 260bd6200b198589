#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace geo.UI
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways.
    /// </summary>
    public class MenuEntry
    {
        #region Fields
        /// <summary>
        /// The text rendered for most menu entries, or a placeholder
        /// string for ones which draw themselves.
        /// </summary>
        string text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<EventArgs> Activated;

        #endregion

        #region Events

        /// <summary>
        /// Method for raising the Activated event.
        /// </summary>
        protected internal virtual void OnActivateEntry()
        {
            // Without subscribers, activating the entry does nothing.
            if (Activated != null)
                Activated(this, new EventArgs());
        }

        #endregion

        #region Initialization


        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }
        public virtual void resolveStrings(Localization locales)
        {
            // The stored text is replaced by its translation, so a second call looks up the
            // already translated string.
            text = locales.get(text);
        }

        #endregion
        #region Update and Draw

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // The fade moves 4 units per second, so a full change takes 0.25 s. It is clamped to
            // 0..1.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            screen.ScreenManager.StringMenuD.Draw(text, position, isSelected? screen.colorTextSelected() : screen.colorText(),
                                                    0, screen.ScreenManager.StringMenuD.FontDecalageForHalfHeight(text));
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual Vector2 ScreenEstate(MenuScreen screen)
        {
            // Width comes from the current text; height is always one line of the menu font.
            return new Vector2(screen.ScreenManager.StringMenuD.MeasureString(text).X, screen.ScreenManager.StringMenuD.LineSpacing);
        }

        #endregion
    }
}
