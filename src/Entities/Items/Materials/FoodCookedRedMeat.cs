/*
 * Defines stackable cooked red meat. Its use runs the base food use and then adds a HEAL_OVER_TIME
 * status effect, built with the arguments 8000 and 5, to the player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.StatusEffects;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials {
    class FoodCookedRedMeat : Food {

        public FoodCookedRedMeat() : base(0, 0, "meat_red_cooked")
        {
            this.Name = "Cooked Red Meat";
            this.Category = "Consumable";
            this.Stackable = true;
            this.Description = "Delicious cooked red meat.";
            this.NewInventoryItemType = InventoryItemType.COOKED_RED_MEAT;
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            // The effect is added after the base use, on every use.
            playerEntity.AddStatusEffect(new StatusEffect(playerEntity, StatusEffectType.HEAL_OVER_TIME, 8000, 5));
        }
    }
}
