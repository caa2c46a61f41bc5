/*
 * Scrap materials that neither stack nor decay. Each concrete scrap only sets its sprite, display
 * name and item type.
 */
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Items;
using System;

namespace SpaceGame.Entities.Items.Materials.Misc.Scrap
{
    class Scrap : Material
    {

        public Scrap(String spriteName) : base(spriteName)
        {
            Stackable = false;
            Decays = false;
        }

    }

    /// <summary>
    /// Alien ship scrap variant using the alien_ship_scrap_0 sprite.
    /// </summary>
    class ScrapAlienShip0 : Scrap
    {
        public ScrapAlienShip0()
            : base("alien_ship_scrap_0")
        {
            Name = "Black alien_ship_scrap_0";
            NewInventoryItemType = InventoryItemType.SCRAP_ALIEN_SHIP_0;
        }
    }
}
