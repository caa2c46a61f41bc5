/*
 * Defines an alien ship scrap item. It passes its texture name to Scrap, then sets the display
 * name and the inventory item type.
 */
using SpaceGame.Items;// AddItemToDictionary(InventoryItem item)

namespace SpaceGame.Entities.Items.Materials.Misc.Scrap
{
    class ScrapAlienShip6 : Scrap
    {
        public ScrapAlienShip6() : base("alien_ship_scrap_6")
        {
            this.Name = "Black alien_ship_scrap_6";
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.SCRAP_ALIEN_SHIP_6;
        }
    }
}
