/*
 * A stackable orange fruit in the Fruit category. The Fruit base class receives its texture name.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials {
    class FruitOrange : Fruit {

        public FruitOrange()
            : base(0, 0, "fruit_orange") {

            Category = "Fruit";
            Stackable = true;
            Name = "Orange Fruit";
            NewInventoryItemType = InventoryItemType.FRUIT_ORANGE;

        }



    }
}
