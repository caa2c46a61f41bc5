/*
 * Defines a stackable fruit item. Using it runs the base Fruit use, applies a charge-over-time
 * status effect and gives the player one SeedBloo.
 */
using SpaceGame.Items;
using SpaceGame.Types;
using SpaceGame.Entities;
using SpaceGame.Utils;

using Microsoft.Xna.Framework;
using SignsOfLife.Entities.Items.HeldItems.Misc.Seeds;
using SpaceGame.Entities.StatusEffects;

namespace SpaceGame.Entities.Items.Materials
{
    class FruitBloo : Fruit
    {
        public FruitBloo()
            : base(0, 0, "fruit_bloo")
        {
            this.Category = "Fruit";

            this.Stackable = true;

            this.Name = "Blue Fruit";
            this.NewInventoryItemType = InventoryItemType.FRUIT_BLOO;
            this.Description = "A firm blue fruit that gives you a slight static shock when you touch it.";
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);

            // The effect is built with the arguments 4000 and 5, and it is added after the base
            // use has run.
            playerEntity.AddStatusEffect(new StatusEffect(playerEntity, StatusEffectType.CHARGE_OVER_TIME, 4000.0f, 5.0f));

            // A new seed is made on each use, so eating from a stack yields one seed per fruit.
            playerEntity.GetInventory().AddItemAutoStack(new SeedBloo());
        }
    }
}
