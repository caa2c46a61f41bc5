using SpaceGame.Entities.Items.Consumables;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.HeldItems.Misc.Seeds
{
    /// <summary>
    /// Seed of the juicy fruit, handed back when one is eaten.
    /// </summary>
    class SeedJuicy : Seed
    {
        public SeedJuicy()
            : base("seed_juicy")
        {
            Name = "Juicy Seed";
            Description = "A small seed from a juicy fruit.";
            NewInventoryItemType = InventoryItemType.SEED_JUICY;
        }
    }
}
