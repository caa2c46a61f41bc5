/*
 * Scrap item using the alien_ship_scrap_1 sprite, with its display name and inventory type set.
 */
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials.Misc.Scrap
{
    class ScrapAlienShip1 : Scrap
    {
        public ScrapAlienShip1()
            : base("alien_ship_scrap_1")
        {
            Name = "Black alien_ship_scrap_1";
            NewInventoryItemType = InventoryItemType.SCRAP_ALIEN_SHIP_1;

        }
    }
}
