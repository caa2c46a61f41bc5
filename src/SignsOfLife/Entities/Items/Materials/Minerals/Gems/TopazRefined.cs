/*
 * Refined topaz gem built from the gem_topaz_refined sprite, with its own inventory type and name.
 */
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class TopazRefined : Topaz
    {
        public TopazRefined()
            : base("gem_topaz_refined")
        {
            NewInventoryItemType = InventoryItemType.GEM_TOPAZ_REFINED;
            Name = "Refined Topaz";
        }
    }
}
