/*
 * The rough sapphire item: a Saphire with texture gem_sapphire_rough, display name Rough Sapphire
 * and inventory type GEM_SAPPHIRE_ROUGH.
 */
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class SaphireRough : Saphire
    {
        public SaphireRough()
            :base("gem_sapphire_rough")
        {
            NewInventoryItemType = InventoryItemType.GEM_SAPPHIRE_ROUGH;
            Name = "Rough Sapphire";
        }
    }
}
