using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    public static partial class Utils
    {
        public static class UI
        {
            /// <summary>
            /// Pad keyboard for typing a name: the typed value on top, then the keys
            ///   A B C D E F G H I J
            ///   K L M N O P Q R S T
            ///   U V W X Y Z
            ///   0 1 2 3 4 5 6 7 8 9
            ///   SPACE DEL OK
            /// The D-pad moves over the keys (wrapping), A types the selected key, B deletes the
            /// last character, X finishes. The value holds at most HighScoresScreen.nbLettersName
            /// characters.
            /// </summary>
            public class VirtualKeyboard
            {
                private enum KeyType
                {
                    Char,
                    Space,
                    Delete,
                    Ok
                }

                private class Key
                {
                    public KeyType type;
                    public string label;
                    public Texture2D texture;
                    public Rectangle rect;

                    public Key(KeyType type, string label, Texture2D texture)
                    {
                        this.type = type;
                        this.label = label;
                        this.texture = texture;
                    }
                }

                /// <summary>
                /// Pixels between two keys, and between the value line and the keys.
                /// </summary>
                private const int gap = 6;
                /// <summary>
                /// Pixels on each side of a label inside its key.
                /// </summary>
                private const int labelPad = 8;

                private List<List<Key>> rows = new List<List<Key>>();
                private int selectedRow;
                private int selectedColumn;
                private SpriteFont font;
                private string defaultValue = "";
                private string value = "";
                private bool finished;
                private int width;
                private int height;

                public string Value
                {
                    get { return value; }
                }
                public bool Finished
                {
                    get { return finished; }
                }
                public bool ValueLengthIsNotZero
                {
                    get { return value.Length != 0; }
                }
                public int Width
                {
                    get { return width; }
                }
                public int Height
                {
                    get { return height; }
                }

                public VirtualKeyboard(Texture2D keySmall, Texture2D keyLarge, Texture2D keyReturn)
                {
                    rows.Add(CharRow("ABCDEFGHIJ", keySmall));
                    rows.Add(CharRow("KLMNOPQRST", keySmall));
                    rows.Add(CharRow("UVWXYZ", keySmall));
                    rows.Add(CharRow("0123456789", keySmall));
                    List<Key> last = new List<Key>();
                    last.Add(new Key(KeyType.Space, "SPACE", keyLarge));
                    last.Add(new Key(KeyType.Delete, "DEL", keyLarge));
                    last.Add(new Key(KeyType.Ok, "OK", keyReturn));
                    rows.Add(last);
                }

                private static List<Key> CharRow(string chars, Texture2D texture)
                {
                    List<Key> row = new List<Key>();
                    foreach (char c in chars)
                    {
                        row.Add(new Key(KeyType.Char, c.ToString(), texture));
                    }
                    return row;
                }

                /// <summary>
                /// The value Initialize starts from, e.g. the gamertag.
                /// </summary>
                public void SetDefaultValue(string defaultValue)
                {
                    this.defaultValue = defaultValue;
                }

                /// <summary>
                /// Starts a new entry on the default value with A selected, and lays the keys out:
                /// a key is as large as its texture, or its label with labelPad on each side if
                /// that is larger, and one line of the font high at least.
                /// </summary>
                public void Initialize(GraphicsDevice device, SpriteFont font)
                {
                    this.font = font;
                    value = defaultValue;
                    finished = false;
                    selectedRow = 0;
                    selectedColumn = 0;

                    int y = font.LineSpacing + gap;
                    width = 0;
                    foreach (List<Key> row in rows)
                    {
                        int x = 0;
                        int rowHeight = 0;
                        foreach (Key key in row)
                        {
                            Vector2 labelSize = font.MeasureString(key.label);
                            int w = Math.Max(key.texture.Width, (int)labelSize.X + 2 * labelPad);
                            int h = Math.Max(key.texture.Height, font.LineSpacing);
                            key.rect = new Rectangle(x, y, w, h);
                            x += w + gap;
                            rowHeight = Math.Max(rowHeight, h);
                        }
                        width = Math.Max(width, x - gap);
                        y += rowHeight + gap;
                    }
                    height = y - gap;
                }

                public void HandleInput(Input.Action action)
                {
                    if (finished)
                        return;

                    switch (action)
                    {
                        case Input.Action.MENU_LEFT:
                            selectedColumn = (selectedColumn + rows[selectedRow].Count - 1) % rows[selectedRow].Count;
                            break;
                        case Input.Action.MENU_RIGHT:
                            selectedColumn = (selectedColumn + 1) % rows[selectedRow].Count;
                            break;
                        case Input.Action.MENU_UP:
                            MoveToRow((selectedRow + rows.Count - 1) % rows.Count);
                            break;
                        case Input.Action.MENU_DOWN:
                            MoveToRow((selectedRow + 1) % rows.Count);
                            break;
                        case Input.Action.ACTIVATE:
                            TypeKey(rows[selectedRow][selectedColumn]);
                            break;
                        case Input.Action.MENU_BACK:
                            DeleteLast();
                            break;
                        case Input.Action.BUTTON_X:
                            finished = true;
                            break;
                    }
                }

                /// <summary>
                /// Goes to the key of the new row whose centre is nearest the selected key's
                /// centre.
                /// </summary>
                private void MoveToRow(int row)
                {
                    int centre = CentreX(rows[selectedRow][selectedColumn]);
                    int best = 0;
                    for (int i = 1; i < rows[row].Count; i++)
                    {
                        if (Math.Abs(CentreX(rows[row][i]) - centre) < Math.Abs(CentreX(rows[row][best]) - centre))
                            best = i;
                    }
                    selectedRow = row;
                    selectedColumn = best;
                }

                private static int CentreX(Key key)
                {
                    return key.rect.X + key.rect.Width / 2;
                }

                private void TypeKey(Key key)
                {
                    switch (key.type)
                    {
                        case KeyType.Char:
                            Append(key.label);
                            break;
                        case KeyType.Space:
                            Append(" ");
                            break;
                        case KeyType.Delete:
                            DeleteLast();
                            break;
                        case KeyType.Ok:
                            finished = true;
                            break;
                    }
                }

                private void Append(string s)
                {
                    if (value.Length < geo.UI.HighScoresScreen.nbLettersName)
                        value += s;
                }

                private void DeleteLast()
                {
                    if (value.Length != 0)
                        value = value.Substring(0, value.Length - 1);
                }

                /// <summary>
                /// Draws inside the caller's sprite batch, from (x, y): the value, then each key's
                /// texture with its label, black, the selected one red.
                /// </summary>
                public void render(geo.UI.ScreenManager screenManager, GameTime gameTime, int x, int y, byte alpha)
                {
                    StringDrawer drawer = screenManager.StringNotLocalized;
                    if (value.Length != 0)
                        drawer.Draw(value, new Vector2(x, y), new Color(Color.Black, alpha));

                    for (int r = 0; r < rows.Count; r++)
                    {
                        for (int c = 0; c < rows[r].Count; c++)
                        {
                            Key key = rows[r][c];
                            Rectangle rect = key.rect;
                            rect.X += x;
                            rect.Y += y;
                            screenManager.spDraw(key.texture, rect, new Color(Color.White, alpha));

                            Vector2 labelSize = font.MeasureString(key.label);
                            Vector2 labelPos = new Vector2(rect.X + (int)(rect.Width - labelSize.X) / 2,
                                                           rect.Y + (rect.Height - font.LineSpacing) / 2);
                            bool selected = r == selectedRow && c == selectedColumn;
                            drawer.Draw(key.label, labelPos, new Color(selected ? Color.Red : Color.Black, alpha));
                        }
                    }
                }
            }
        }
    }
}
