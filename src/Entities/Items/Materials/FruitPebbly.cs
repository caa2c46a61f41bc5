/*
 * Defines the stackable pebbly fruit with its texture key, "Fruit" category, display name and
 * inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials {
    class FruitPebbly : Fruit {

        public FruitPebbly() : base(0, 0, "fruit_pebbly")
        {
            this.Category = "Fruit";
            this.Stackable = true;
            this.Name = "Pebbly Fruit";
            this.NewInventoryItemType = InventoryItemType.FRUIT_PEBBLY;
        }
    }
}
