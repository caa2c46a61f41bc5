/*
 * Defines the orange jumpsuit top as ShirtClothing. Its texture and name strings go to the base
 * constructor, with one upper-arm and one forearm texture passed twice so both arms share them,
 * and the constructor sets its inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
  internal class ShirtOrangeJumpsuit : ShirtClothing
  {
    private static string _itemTextureName = "shirt_orange_jumpsuit_top";
    private static string _itemName = "Orange Jumpsuit Shirt";
    private static string _torsoTextureName = "shirt_orange_jumpsuit_torso";
    private static string _upperArmTextureName = "shirt_orange_jumpsuit_upperarm";
    private static string _forearmTextureName = "shirt_orange_jumpsuit_lowerarm";
    private static InventoryItemType _itemType = InventoryItemType.SHIRT_ORANGE_JUMPSUIT;
    public ShirtOrangeJumpsuit() : base(_itemTextureName, _itemName, _torsoTextureName, _upperArmTextureName, _forearmTextureName, _upperArmTextureName, _forearmTextureName)
    {
      NewInventoryItemType = _itemType;
    }
  }
}
