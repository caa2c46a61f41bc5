/*
 * A stackable consumable ration that runs the base Food use and then gives the player a
 * heal-over-time status effect.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class FoodRation : Food
    {
        public FoodRation()
            : base(0, 0, "ration_small")
        {
            Name = "A Ration of Food";
            Category = "Consumable";
            Stackable = true;
            Description = "Fills you with a sense of purpose as well as an foods.";
            NewInventoryItemType = InventoryItemType.FOOD_RATION;
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            // The status effect is built with 8000 and 5f, after the base Food use has run.
            playerEntity.AddStatusEffect(new StatusEffects.StatusEffect(playerEntity, StatusEffects.StatusEffectType.HEAL_OVER_TIME, 8000, 5f));
        }
    }
}
