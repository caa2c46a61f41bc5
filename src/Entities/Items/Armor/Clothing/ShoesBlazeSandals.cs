/*
 * Defines the sandals as ShoesClothing whose icon and worn-shoe texture use the same name, then
 * assigns their inventory type in the constructor.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
  internal class ShoesBlazeSandals : ShoesClothing
  {
    private static string _itemTextureName = "sandals_blaze";
    private static string _itemName = "Blaze Sandals";
    private static string _shoeTextureName = "sandals_blaze";
    private static InventoryItemType _itemType = InventoryItemType.BLAZE_SANDALS;
    public ShoesBlazeSandals() : base(_itemTextureName, _itemName, _shoeTextureName)
    {
      NewInventoryItemType = _itemType;
    }
  }
}
