/*
 * Defines a shirt item by passing its icon, display name and body-part texture names to
 * ShirtClothing, reusing the same upper-arm and forearm textures for both arm slots, then tagging
 * it with its inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
  internal class ShirtCosbySweater : ShirtClothing
  {
    private static string _itemTextureName = "shirt_cosby_sweater";
    private static string _itemName = "A Great Sweater";
    private static string _torsoTextureName = "shirt_cosby_sweater_torso";
    private static string _upperArmTextureName = "shirt_cosby_sweater_upperarm";
    private static string _forearmTextureName = "shirt_cosby_sweater_lowerarm";
    private static InventoryItemType _itemType = InventoryItemType.SHIRT_COSBY_SWEATER;
    public ShirtCosbySweater() : base(_itemTextureName, _itemName, _torsoTextureName, _upperArmTextureName, _forearmTextureName, _upperArmTextureName, _forearmTextureName)
    {
      NewInventoryItemType = _itemType;
    }
  }
}
