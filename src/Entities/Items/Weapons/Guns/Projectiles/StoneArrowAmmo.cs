using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    /// <summary>
    /// Broad-head stone arrow with a fixed damage of 4.
    /// </summary>
    class StoneArrowAmmo : Arrow
    {
        private static string _ammoTextureName = "arrow_broad_head";

        public StoneArrowAmmo()
            : base(_ammoTextureName)
        {
            Name = "Stone Arrow";

            // Equal min and max give every hit the same damage.
            MinDamage = 4;
            MaxDamage = 4;

            NewInventoryItemType = InventoryItemType.STONE_ARROW;
        }
    }
}
