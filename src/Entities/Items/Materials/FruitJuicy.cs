/*
 * Stackable fruit. When used, it first runs the base Fruit use, then gives the player a
 * heal-over-time status effect. It also adds a juicy seed to the inventory, stacking it where
 * possible.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.StatusEffects;

namespace SpaceGame.Entities.Items.Materials
{
    class FruitJuicy : Fruit
    {
        public FruitJuicy()
            : base(0,0,"fruit_juicy")
        {
            this.Category = "Fruit";
            this.Stackable = true;

            this.Name = "Juicy Fruit";
            this.Description = "A juicy fruit, it looks delicious.";
            this.NewInventoryItemType = InventoryItemType.FRUIT_JUICY;
        }

        public override void Use(PlayerEntity playerEntity)
        {
            // The base use runs before the heal effect and the seed are added.
            base.Use(playerEntity);
            playerEntity.AddStatusEffect(new StatusEffect(playerEntity, StatusEffectType.HEAL_OVER_TIME, 4000, 5));
            playerEntity.GetInventory().AddItemAutoStack(new SignsOfLife.Entities.Items.HeldItems.Misc.Seeds.SeedJuicy());

        }
    }
}
