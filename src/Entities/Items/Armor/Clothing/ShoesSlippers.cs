/*
 * Pink slippers that pass one texture key, used for both the item icon and the worn shoe sprite,
 * to ShoesClothing and mark the item SHOES_SLIPPERS.
 */
namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class ShoesSlippers : ShoesClothing
    {
        static string _itemTextureName = "shoes_slippers_pink";
        static string _itemName = "Pink Slippers";
        static string _shoeTextureName = "shoes_slippers_pink";
        static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.SHOES_SLIPPERS;
        public ShoesSlippers()
            : base(_itemTextureName, _itemName, _shoeTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
