/*
 * Defines the raw topaz item. Its texture name goes to Topaz, and then its inventory item type and
 * display name are set.
 */
using SpaceGame.Items;// AddItemToDictionary(InventoryItem item)

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class TopazRaw : Topaz
    {
        public TopazRaw() : base("gem_topaz_raw")
        {
            NewInventoryItemType = SpaceGame.Items.InventoryItemType.GEM_TOPAZ_RAW;
            Name = "Raw Topaz";
        }
    }
}
