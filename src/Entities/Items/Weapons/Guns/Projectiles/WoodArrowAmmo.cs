/*
 * Wooden arrow ammunition: an Arrow drawn with arrow_wood that does exactly 4 damage, since its
 * minimum and maximum are equal, and maps to the WOODEN_ARROW inventory type.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class WoodArrowAmmo : Arrow
    {
        private static string _ammoTextureName = "arrow_wood";

        public WoodArrowAmmo()
            :base(_ammoTextureName)
        {
            Name = "Wood Arrow";

            MinDamage = 4;
            MaxDamage = 4;

            NewInventoryItemType = InventoryItemType.WOODEN_ARROW;
        }
    }
}
