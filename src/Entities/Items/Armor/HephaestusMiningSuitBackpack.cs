/*
 * Defines a back-slot armor piece by handing its texture name and display name to BackArmor and
 * setting its inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
  internal class HephaestusMiningSuitBackpack : BackArmor
  {
    private static string _textureName = "h_mining_back";
    private static string _equipPosition = "back";

    public HephaestusMiningSuitBackpack()
      : base(_textureName, "Hephaestus Mining Backpack")
    {
      NewInventoryItemType = InventoryItemType.HEPHAESTUS_MINING_SUIT_BACKPACK;
    }
  }
}
