using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using Action = geo.Input.Action;

namespace geo.Tests
{
    /// <summary>The pad keyboard of KeyboardScreen, and the Japanese bitmap font.</summary>
    public class UiPiecesTests
    {
        static Utils.UI.VirtualKeyboard Keyboard(string gamertag)
        {
            ContentManager content = new ContentManager(null);
            Texture2D key = content.Load<Texture2D>("key");
            Utils.UI.VirtualKeyboard keyboard = new Utils.UI.VirtualKeyboard(key, key, key);
            keyboard.SetDefaultValue(gamertag);
            keyboard.Initialize(null, content.Load<SpriteFont>("font"));
            return keyboard;
        }

        static void Press(Utils.UI.VirtualKeyboard keyboard, params Action[] actions)
        {
            foreach (Action action in actions)
                keyboard.HandleInput(action);
        }

        [Fact]
        public void KeyboardMovesTypesDeletesFinishesAndStartsAgainOnItsDefault()
        {
            Utils.UI.VirtualKeyboard keyboard = Keyboard("Tag");
            Assert.Equal("Tag", keyboard.Value);

            // B deletes; A types the selected key: A, then right to B, then down to L.
            Press(keyboard, Action.MENU_BACK, Action.MENU_BACK, Action.MENU_BACK, Action.MENU_BACK);
            Assert.False(keyboard.ValueLengthIsNotZero);
            Press(keyboard, Action.ACTIVATE, Action.MENU_RIGHT, Action.ACTIVATE, Action.MENU_DOWN, Action.ACTIVATE, Action.NONE);
            Assert.Equal("ABL", keyboard.Value);

            // Up goes to the nearest key of the row above, left wraps within the row: B, A, J.
            Press(keyboard, Action.MENU_UP, Action.MENU_LEFT, Action.MENU_LEFT, Action.ACTIVATE);
            Assert.Equal("ABLJ", keyboard.Value);

            for (int i = 0; i < 20; i++)
                Press(keyboard, Action.ACTIVATE);
            Assert.Equal(geo.UI.HighScoresScreen.nbLettersName, keyboard.Value.Length);

            // Up from the top row wraps to the bottom row, onto OK, which finishes; input then stops.
            Press(keyboard, Action.MENU_UP, Action.ACTIVATE, Action.MENU_BACK);
            Assert.True(keyboard.Finished);
            Assert.Equal(geo.UI.HighScoresScreen.nbLettersName, keyboard.Value.Length);

            keyboard.Initialize(null, new ContentManager(null).Load<SpriteFont>("font"));
            Assert.False(keyboard.Finished);
            Assert.Equal("Tag", keyboard.Value);
            Press(keyboard, Action.BUTTON_X);
            Assert.True(keyboard.Finished);
        }

        [Fact]
        public void JapaneseFontMeasuresTextFromTheShippedDescription()
        {
            BitmapFont font = new BitmapFont(new ContentManager(null), StorageContainer.TitleLocation + "/Content/Fonts/bitmap/jap.xml");
            Assert.Equal(32, font.LineSpacing);
            Assert.Equal(new Vector2(7 * 32, 2 * 32), font.MeasureString("ゲームオーバー\nあ"));
            BitmapFont small = new BitmapFont(new ContentManager(null), StorageContainer.TitleLocation + "/Content/Fonts/bitmap/japSD.xml");
            Assert.Equal(new Vector2(3 * 20, 20), small.MeasureString("レベル"));
        }
    }
}
