/*
 * Seed item built from the "seed_acorn" texture, shown to the player as "Brown Seed" with the
 * SEED_ACORN inventory type.
 */
using Microsoft.Xna.Framework;

using SpaceGame.Entities.Items.Consumables;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.HeldItems.Misc.Seeds
{
    class SeedAcorn : Seed
    {
        public SeedAcorn()
            : base("seed_acorn")
        {
            Name = "Brown Seed";
            Description = "A small brown seed. It probably grows if you put it in the ground.";
            NewInventoryItemType = InventoryItemType.SEED_ACORN;
        }
    }
}
