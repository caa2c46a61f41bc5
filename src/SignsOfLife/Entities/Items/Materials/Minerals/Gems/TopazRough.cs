/*
 * Defines the rough topaz gem as a Topaz subclass, giving it its texture, inventory type, display
 * name and description text.
 */
using SpaceGame;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
  class TopazRough : Topaz
  {
    public TopazRough()
      : base("gem_topaz_rough")
    {
      NewInventoryItemType = InventoryItemType.GEM_TOPAZ_ROUGH;
      Name = "Rough Topaz";
      Description = "This rough cut Topaz can be used in your M.E.G. tool in order to reduce the power draw of the Illumination function by 25%";
    }

  }
}
