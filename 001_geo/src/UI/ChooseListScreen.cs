using System;
using System.Collections.Generic;
using geo.Location;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
  /** Choois entre les diff√©rentes listes:
   * - L'ensemble des lieux
   * - Les capitales
   * - Les plus grandes villes
   * - Les villes situ√©s aux USA
   * - Les villes situ√©s en Europe
   * - etc.
   * */
  class ChooseListScreen : MenuScreen
  {
    /// <summary>
    /// Scale passed to the EntryImage of every list entry.
    /// </summary>
    private static float imageRatio = 0.1f;
    
    public LocationData.ListID Value { get { return value; } }
    private LocationData.ListID value;
    
    private List<MenuEntry> allEntries = new List<MenuEntry>();
    /// <summary>
    /// Index in allEntries of the first visible entry. MenuEntries always holds
    /// allEntries[visiblePartStart] through allEntries[visiblePartStart + nbItemsByScreen - 1], in
    /// order.
    /// </summary>
    private int visiblePartStart;
    
    public ChooseListScreen(ScreenManager m, LocationData locData,
                            Texture2D[] texList, Localization locales) : base(m)
    {
      title = "SCREEN_TITLE_CHOOSE_LIST";
      
      ID = ScreenManager.GameScreenID.ChooseList;
      
      hasScrolling = true;
      nbItemsByScreen = 4;
      isMenuEntryWithValue = true;
      hasFooter = false;

      visiblePartStart = 0;
      
      overlayTypeX = OverlayTypeX.Center;
      overlayTypeY = OverlayTypeY.Center;

      // Walks ListID upward from CAPITALS until a value is not defined, so the values from
      // CAPITALS on must be consecutive; a gap ends the list early. Each value also indexes
      // texList, so texList needs a texture at every such integer.
      for(var id = LocationData.ListID.CAPITALS; Enum.IsDefined(typeof(LocationData.ListID), id); id++)
      {
        int listID = (int) id;

        MenuEntryValue<EntryImage> entry =
          new MenuEntryValue<EntryImage>(
            new EntryImage(texList[listID], ChooseListScreen.imageRatio),
            locData.ListName((LocationData.ListID) listID));

        // Every value reached by the loop needs a case here, otherwise the constructor throws.
        switch(id) {
        case LocationData.ListID.CAPITALS:
          entry.Activated += chooseCAPITALS;
          break;
        case LocationData.ListID.BIG_CITIES:
          entry.Activated += chooseBIG_CITIES;
          break;
        case LocationData.ListID.USA:
          entry.Activated += chooseUSA;
          break;
        case LocationData.ListID.EUROPA:
          entry.Activated += chooseEUROPA;
          break;
        case LocationData.ListID.NORTH_AMERICA:
          entry.Activated += chooseNORTH_AMERICA;
          break;
        case LocationData.ListID.ASIA:
          entry.Activated += chooseASIA;
          break;
        case LocationData.ListID.SOUTH_AMERICA:
          entry.Activated += chooseSOUTH_AMERICA;
          break;
        case LocationData.ListID.AFRICA:
          entry.Activated += chooseAFRICA;
          break;
        case LocationData.ListID.OCEANIA:
          entry.Activated += chooseOCEANIA;
          break;
        case LocationData.ListID.UNESCO:
          entry.Activated += chooseUNESCO;
          break;
        default:
          throw new Exception("unknown id " + id);
        }

        allEntries.Add(entry);
      }
      
      // Initialize the visible part.
      for(int i = visiblePartStart; i < nbItemsByScreen; i++)
      {
        // allEntries must hold at least nbItemsByScreen entries, otherwise this indexing throws.
        MenuEntries.Add(allEntries[i]);
      }
    }
    
    /** Autant de m√©thodes que d'√©l√©ments dans LocationData.ListID 
     * Les constructeurs de d√©l√©gu√©s y font r√©f√©rence. 
     * */
    private void chooseCAPITALS(object sender, EventArgs e)
    {
      // value is set before focus moves, so Value already holds the choice when ChooseSkin takes
      // over.
      value = LocationData.ListID.CAPITALS;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseBIG_CITIES(object sender, EventArgs e)
    {
      value = LocationData.ListID.BIG_CITIES;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseUSA(object sender, EventArgs e)
    {
      value = LocationData.ListID.USA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseEUROPA(object sender, EventArgs e)
    {
      value = LocationData.ListID.EUROPA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseNORTH_AMERICA(object sender, EventArgs e)
    {
      value = LocationData.ListID.NORTH_AMERICA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseASIA(object sender, EventArgs e)
    {
      value= LocationData.ListID.ASIA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseSOUTH_AMERICA(object sender, EventArgs e)
    {
      value = LocationData.ListID.SOUTH_AMERICA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseAFRICA(object sender, EventArgs e)
    {
      value = LocationData.ListID.AFRICA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseOCEANIA(object sender, EventArgs e)
    {
      value = LocationData.ListID.OCEANIA;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }
    private void chooseUNESCO(object sender, EventArgs e)
    {
      value = LocationData.ListID.UNESCO;
      ScreenManager.GiveFocusTo(ScreenManager.GameScreenID.ChooseSkin);
    }

    public override void resolveStrings(Localization locales)
    {
      title = locales.get(title);
    }
    
    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
      
      // Update scroll arrows.
      canScrollDown = (visiblePartStart + nbItemsByScreen < allEntries.Count);
      canScrollUp = (visiblePartStart > 0);
    }

    /// <summary>
    /// selectedEntry indexes the visible window (0 to nbItemsByScreen - 1), not allEntries, so
    /// up/down are handled here to keep both in step.
    /// </summary>
    public override void HandleInput(Input.Action action)
    {
      // On ne rappelle pas la m√©thode de base lorsqu'on a une action de
      // navigation, comme SELECT_UP ou SELECT_DOWN,
      // car elle effectue son propre traitement de la saisie.
      if(action == Input.Action.ACTIVATE || action == Input.Action.MENU_BACK)
        base.HandleInput(action);
      
      // 1) S√©lection en bas de la "fen√™tre": on doit scroller vers le bas:
      if(action == Input.Action.MENU_DOWN)
      {
        // On the last visible slot the selection stays put and the list shifts under it. There is
        // no wrap: when nothing is left below, the key does nothing. The modulo below never wraps,
        // because this branch catches the last slot.
        if(selectedEntry == nbItemsByScreen - 1)
        {
          // canScrollDown comes from the last Update. With 10 lists and 4 slots, scrolling stops
          // once visiblePartStart reaches 6.
          if(canScrollDown)
          {
            // On supprime le premi√®re √©l√©ment de la liste.
            MenuEntries.RemoveAt(0);
            
            // On ajoute l'√©l√©ment suivant √† la fin.
            MenuEntries.Add(allEntries[visiblePartStart + nbItemsByScreen]);
            
            // On a d√©cal√© la partie visible de la liste d'un cran.
            ++visiblePartStart;
          }
        }
        else
          selectedEntry = (selectedEntry + 1) % nbItemsByScreen;
      }
      
      // 2) S√©lection en haut de la "fen√™tre": on doit scroller vers le haut:
      if(action == Input.Action.MENU_UP)
      {
        // Mirror of the downward case: the list shifts under the first slot and never wraps to the
        // bottom.
        if(selectedEntry == 0)
        {
          if(canScrollUp)
          {
            // On supprime le dernier √©l√©ment de la liste.
            MenuEntries.RemoveAt(nbItemsByScreen - 1);
            
            // On ajoute l'√©l√©ment pr√©c√©dent au d√©but.
            MenuEntries.Insert(0, allEntries[visiblePartStart - 1]);

            // On a d√©cal√© la partie visible de la liste d'un cran.
            --visiblePartStart;
          }
        }
        else
          selectedEntry -= 1;
      }
    }
  }
}
