/*
 * Bana seed: a Seed using the seed_bana sprite, with its own name, description and item type.
 */
using SpaceGame.Items;
using SpaceGame.Entities.Items.Consumables;

namespace SignsOfLife.Entities.Items.HeldItems.Misc.Seeds
{
    class SeedBana : Seed
    {

        public SeedBana() : base("seed_bana")
        {
            Name = "Bana Seed";
            Description = "A small ornage seed.";
            NewInventoryItemType = InventoryItemType.SEED_BANA;
        }
    }
}
