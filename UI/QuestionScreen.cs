/*
 * Builds and draws an overlay that asks about one location. NewQuestion picks the location or
 * world-heritage name, adds detail lines chosen by the question type plus an optional population
 * line, wraps everything to the manager's maximum width, and sizes and places the overlay from the
 * measured text. Draw then renders the name centered, with the detail lines stacked below it, at
 * the positions NewQuestion computed. Nothing appears until NewQuestion has run.
 */
using geo.Location;
using geo.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using static geo.Utils;

namespace geo.UI
{
    public class QuestionScreen : GameScreen
    {
        /// <summary>
        /// Each prefix holds a localization key until resolveStrings replaces it with the text that
        /// locales.get returns for that key.
        /// </summary>
        string prefixCountry = "COUNTRY";
        private string prefixContinent = "CONTINENT";
        private string prefixState = "STATE";
        private string prefixPopulation = "POPULATION";
        private string millions = "MILLIONS";


        Type type;
        string locName;
        string country;
        string continent;
        string province;
        string messageLocName;

        Utils.StringDrawer StringDLocName;
        static String deuxPoints = " : ";

        Vector2 messageLocNamePos = Vector2.Zero;
        Vector2 messageLocDetailsPos = Vector2.Zero;
        Vector2 pad;
        int startPosX;

        List<StringWithMultipleDrawer> lines;
        
        public enum Type
        {
            NameCountryContinent,
            NameCountry,
            NameProvince
        }

        public QuestionScreen(ScreenManager m) : base(m)
        {
            ID = ScreenManager.GameScreenID.Question;
            pad = PadSmall;
        }

        public override void resolveStrings(Localization locales)
        {
            prefixCountry = locales.get(prefixCountry);
            prefixContinent = locales.get(prefixContinent);
            prefixState = locales.get(prefixState);
            prefixPopulation = locales.get(prefixPopulation);
            millions = locales.get(millions);
        }

        public override void HandleInput(Input.Action action)
        {
        }

        /// <summary>
        /// A pop of -1 means no population line. Of the ID arguments, only those the chosen type
        /// uses are looked up.
        /// </summary>
        public void NewQuestion(Type type, int locNameID, int countryID, int continentID, int provinceID, int pop, int worldHeritageID, Localization locales)
        {
            this.type = type;
            lines = new List<StringWithMultipleDrawer>();

            var countryline = new StringWithMultipleDrawer();
            var continentline = new StringWithMultipleDrawer();
            var popline = new StringWithMultipleDrawer();

            // Questions from the UNESCO list take their name from the world-heritage table by
            // worldHeritageID. Every other list uses locNameID.
            if(this.ScreenManager.gameCallBacks.CurrentQuestionList == LocationData.ListID.UNESCO)
            {
                locName = locales.getWorldHeritage(worldHeritageID);
                StringDLocName = this.ScreenManager.StringD;
            }
            else
            {
                locName = locales.getLocationName(locNameID);
                StringDLocName = this.ScreenManager.StringD;
            }
            messageLocName = locName;

            switch (type)
            {
                case Type.NameCountry:
                    country = locales.getLocationName(countryID);
                    countryline.Initialize_3items(prefixCountry, deuxPoints, country, this.ScreenManager.StringD, this.ScreenManager.StringD, this.ScreenManager.StringD);
                    lines.Add(countryline);
                    break;
                case Type.NameCountryContinent:
                    country = locales.getLocationName(countryID);
                    continent = locales.getLocationName(continentID);
                    countryline.Initialize_3items(prefixCountry, deuxPoints, country, this.ScreenManager.StringD, this.ScreenManager.StringD, this.ScreenManager.StringD);
                    lines.Add(countryline);
                    continentline.Initialize_3items(prefixContinent, deuxPoints, continent, this.ScreenManager.StringD, this.ScreenManager.StringD, this.ScreenManager.StringD);
                    lines.Add(continentline);
                    break;
                // The province question reuses the countryline object, with the state prefix in
                // place of the country prefix.
                case Type.NameProvince:
                    province = locales.getLocationName(provinceID);
                    countryline.Initialize_3items(prefixState, deuxPoints, province, this.ScreenManager.StringD, this.ScreenManager.StringD, this.ScreenManager.StringD);
                    lines.Add(countryline);
                    break;
            }

            // The value -1 marks a missing population. Every other value, including 0, gets a
            // formatted line.
            if(pop != -1)
            {
                popline.Initialize_3items(prefixPopulation, deuxPoints, formatPop(pop, millions, locales.CurrentLang), this.ScreenManager.StringD, this.ScreenManager.StringD, this.ScreenManager.StringD);
                lines.Add(popline);
            }

            int maxLineWidth = this.ScreenManager.QuestionMaxWidth;
            // Text is wrapped before it is measured, so the sizes below reflect the wrapped line
            // count.
            messageLocName = messageLocName.WrapStringWidth(StringDLocName, maxLineWidth);
            foreach (StringWithMultipleDrawer line in lines)
                line.WrapWidthOfLastItem(maxLineWidth);

            Vector2 locNameSize = StringDLocName.MeasureString(messageLocName);
            Vector2 detailsSize = StringWithMultipleDrawer.ScreenEstateLines(lines);

            // The width is the wider of the name and the details, plus one pad on each side. For
            // example, a name 200 wide, details 150 wide and pad.X of 10 give 220. The height adds
            // three pads: above the name, between the name and the details, and below the details.
            int overlaySizeX = (int)Math.Max(locNameSize.X, detailsSize.X) + 2 * (int)pad.X;
            int overlaySizeY = (int)locNameSize.Y + (int)detailsSize.Y + 3 * (int)pad.Y;

            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            // The overlay is centered horizontally first, then the manager may shift it so it does
            // not cover the score.
            int overlayx = viewport.Width / 2 - overlaySizeX / 2;
            overlayx = this.ScreenManager.QuestionX_SoThatItDoesNotCoverScore(overlayx, overlaySizeX);
            // The overlay's bottom edge sits at the viewport height times the ratio, and the
            // overlay grows upward from there.
            int overlayy = (int)(this.ScreenManager.GraphicsDevice.Viewport.Height * decalageYRatioForGamePlayScreens) - overlaySizeY;

            Rectangle rect = new Rectangle(overlayx, overlayy, overlaySizeX, overlaySizeY);
            overlay.Initialize(rect, this);


            startPosX = overlayx;

            // The name is centered inside the rectangle, so a line narrower than the overlay gets
            // equal margins on both sides.
            messageLocNamePos.X = rect.X + (rect.Width / 2) - (int)(locNameSize.X / 2);
            messageLocNamePos.Y = rect.Y + 1 * (int)pad.Y;

            messageLocDetailsPos.X = rect.X + (int)pad.X;
            messageLocDetailsPos.Y = messageLocNamePos.Y + (int)locNameSize.Y + pad.Y;
            
        }

        public override void Draw(GameTime gameTime)
        {
            // messageLocName stays null until the first NewQuestion, so the overlay and the text
            // are skipped before then.
            if (messageLocName == null) return;
            base.Draw(gameTime);

            ScreenManager.spBegin();

            StringDLocName.Draw(messageLocName, messageLocNamePos, colorText());

            Vector2 position = messageLocDetailsPos;

            foreach (StringWithMultipleDrawer line in lines)
            {
                line.Draw(position, colorText());

                // Each detail line moves the next one down by its own measured height, so wrapped
                // lines push later lines further down.
                position.Y += line.ScreenEstate.Y;
            }

            ScreenManager.spEnd();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        
        /// <summary>
        /// Japanese splits at ten thousand: 125000 gives "12.5" followed by the resolved millions
        /// text. Other languages use millions: 2500000 gives "2.5" and the millions text. Values
        /// above one thousand but at most one million become thousands with a space and a
        /// zero-padded remainder, so 45007 gives "45 007" and 1000000 gives "1000 000". Values of
        /// 1000 or less are printed as they are.
        /// </summary>
        static String formatPop(int p, String millions, Localization.LangID currentLang)
        {
            if (currentLang == Localization.LangID.Japanese)
            {
                if (p > 10000)
                {
                    float small = p / 10000.0f;
                    return small.ToString("0.0") + " " + millions;
                }
                else
                    return p.ToString("0") ;
            }
            else
            {
                if (p > 1000000)
                {
                    float small = p / 1000000f;
                    return small.ToString("0.0") + " " + millions;
                }
                else if
                    (p > 1000) { int front = p / 1000; return front.ToString() + " " + (p - front * 1000).ToString("000"); }
                else
                    return p.ToString();
            }
        }
    }

}
