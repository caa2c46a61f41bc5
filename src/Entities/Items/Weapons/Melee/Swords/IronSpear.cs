/*
 * Iron variant of Spear: passes "Iron Spear" as the config key, with the spear_iron textures and
 * the spear collision bone, then tags itself IRON_SPEAR so DeSerializeSpearDB can map the stored
 * type back to it.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using Demina;

namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    class IronSpear : Spear
    {
        public IronSpear()
            : base("Iron Spear", "spear_iron", "spear_iron", "spear")
        {
            // The display name matches the config key passed to the base constructor.
            this.Name = "Iron Spear";

            this.SpearType = SpearType.IRON_SPEAR;
            this.NewInventoryItemType = InventoryItemType.IRON_SPEAR;
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity);
        }
    }
}
