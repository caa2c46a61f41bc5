/*
 * Sets up a Bomb that uses the barrel_bomb_medium texture, with its display text, the Explosive
 * category and its own inventory item type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Explosives
{
    class BarrelBombMedium : Bomb
    {
        public BarrelBombMedium()
            : base("barrel_bomb_medium")
        {
            this.Name = "Medium Barrel Bomb";
            this.Description = "Esplodeys make an BOOM boom";

            this.Category = "Explosive";

            this.NewInventoryItemType = InventoryItemType.BARREL_BOMB_MEDIUM;
        }
    }
}
