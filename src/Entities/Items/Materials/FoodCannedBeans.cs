/*
 * A stackable consumable food item. When used, it first runs the base Food use and then gives the
 * player a new heal-over-time status effect, built with the values 8000 and 5.
 */
using SpaceGame.Entities.StatusEffects;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials {
    class FoodCannedBeans : Food {
        public FoodCannedBeans() : base(0, 0, "canned_beans") {
            Name = "Can of Beans";
            Category = "Consumable";
            Stackable = true;
            Description = "A can of beans. Toot.";

            NewInventoryItemType = InventoryItemType.FOOD_CANNED_BEANS;
        }

        public override void Use(PlayerEntity playerEntity) {
            base.Use(playerEntity);

            playerEntity.AddStatusEffect(new StatusEffect(playerEntity, StatusEffectType.HEAL_OVER_TIME, 8000, 5));
        }
    }
}
