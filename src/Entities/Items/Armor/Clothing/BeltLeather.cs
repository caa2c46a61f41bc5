/*
 * Leather belt that supplies its texture and name strings to BeltClothing and tags the item with
 * the BELT_LEATHER inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class BeltLeather : BeltClothing
    {
        static string _itemTextureName = "belt_leather";
        static string _itemName = "Leather Belt";
        static string _beltTextureName = "belt_leather";
        static InventoryItemType _itemType = InventoryItemType.BELT_LEATHER;
        public BeltLeather()
            : base(_itemTextureName, _itemName, _beltTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
