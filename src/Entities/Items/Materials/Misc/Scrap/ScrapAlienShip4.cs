/*
 * Defines one alien ship scrap item from its texture name, setting the display name string and its
 * inventory type.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials.Misc.Scrap
{
    class ScrapAlienShip4 : Scrap
    {
        public ScrapAlienShip4() : base("alien_ship_scrap_4") {
            Name       = "Black alien_ship_scrap_4";
            NewInventoryItemType = InventoryItemType.SCRAP_ALIEN_SHIP_4;
        }

    }
}
