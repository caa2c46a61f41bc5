/*
 * Defines the bloo seed as a consumable seed, with its texture name, display name, description and
 * inventory item type.
 */
using SpaceGame.Entities.Items.Consumables;
using SpaceGame.Containers;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.HeldItems.Misc.Seeds
{
    class SeedBloo : SpaceGame.Entities.Items.Consumables.Seed
    {
        public SeedBloo()
            : base("seed_bloo") {
            this.Name = "Bloo Seed";
            this.Description = "A small blue seed.";
            this.NewInventoryItemType = InventoryItemType.SEED_BLOO;
        }
    }
}
