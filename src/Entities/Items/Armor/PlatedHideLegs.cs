/*
 * Defines the plated hide leg armor item, passing fixed texture names and a display name to the
 * LegArmor base constructor and then setting its inventory type.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class PlatedHideLegs : LegArmor
    {
        private static string _itemName = "Plated Hide Legs";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.PLATED_HIDE_LEGS;
        private static string _textureName = "plated_hide_legs";
        private static string _pelvisTextureName = "plated_hide_pelvis";
        private static string _frontUpperlegTextureName = "plated_hide_thigh";
        /// <summary>
        /// The back upper leg reuses the front thigh texture, as the back lower leg reuses the
        /// front lower-leg texture.
        /// </summary>
        private static string _backUpperlegTextureName = "plated_hide_thigh";
        private static string _frontLowerlegTextureName = "plated_hide_lowerleg";
        private static string _backLowerlegTextureName = "plated_hide_lowerleg";

        /// <summary>
        /// The base arguments run in this order: item texture, item name, pelvis, then the front
        /// and back pieces of the upper and lower legs.
        /// </summary>
        public PlatedHideLegs()
            : base(_textureName, _itemName,
            _pelvisTextureName,
            _frontUpperlegTextureName, _backUpperlegTextureName,
            _frontLowerlegTextureName, _backLowerlegTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
