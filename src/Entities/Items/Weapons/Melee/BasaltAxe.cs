/*
 * Sets up the basalt axe. It passes its display name, item and held texture names and the "axe"
 * collision bone to Axe, then sets its inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using SpaceGame.Items;
using Demina;
using SpaceGame.Entities.HeldItems;
using SpaceGame;
using SpaceGame.Background;
using SpaceGame.Particles;
using SpaceGame.Crafting;

namespace SpaceGame.Entities.Items.Weapons.Melee
{
    class BasaltAxe : Axe
    {
        public BasaltAxe()
            : base("Basalt Axe", "axe_basalt", "axe_stone", "axe")
        {
            this.Name = "Basalt Axe";
            this.NewInventoryItemType = InventoryItemType.BASALT_AXE;
        }
    }
}
