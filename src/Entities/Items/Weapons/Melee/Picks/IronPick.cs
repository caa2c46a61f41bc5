/*
 * Sets up the iron pick. It passes its display name, item and held texture names and the "pick"
 * collision bone to Pick, then sets its inventory type.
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

namespace SpaceGame.Entities.Items.Weapons.Melee.Picks
{
    class IronPick : Pick
    {
        public IronPick()
            : base("Iron Pick", "pick_iron", "iron_pickaxe", "pick")
        {
            this.Name = "Iron Pick";
            this.NewInventoryItemType = InventoryItemType.IRON_PICK;
        }
    }
}
