/*
 * Stackable Delicious Fruit in the Fruit category, tagged with the FRUIT_DELICIOUS item type.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class FruitDelicious : Fruit
    {
        public FruitDelicious() : base(0, 0, "fruit_delicious")
        {
            Category = "Fruit";
            Stackable = true;
            Name = "Delicious Fruit";
            NewInventoryItemType = InventoryItemType.FRUIT_DELICIOUS;
        }
    }
}
