/*
 * Defines the copper leg armor item, passing fixed texture names and a display name to the
 * LegArmor base constructor and then tagging the new item with its inventory type.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class CopperLegs : LegArmor
    {
        private static string _itemName = "Copper Legs";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.COPPER_LEGS;
        private static string _textureName = "copper_legs";
        private static string _pelvisTextureName = "copper_pelvis";
        private static string _frontUpperlegTextureName = "copper_thigh";
        private static string _backUpperlegTextureName = "copper_thigh";
        private static string _frontLowerlegTextureName = "copper_lowerleg";
        private static string _backLowerlegTextureName = "copper_lowerleg";

        public CopperLegs()
            : base(_textureName, _itemName,
            _pelvisTextureName,
            _frontUpperlegTextureName, _backUpperlegTextureName,
            _frontLowerlegTextureName, _backLowerlegTextureName)
        {
            // The constructor body runs after the base constructor, so this value replaces any
            // type the base set.
            NewInventoryItemType = _itemType;
        }
    }
}
