/*
 * Steel arm armor: an ArmArmor whose front and back arms share one upper-arm and one forearm
 * texture, tagged with the STEEL_ARMS item type.
 */
namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class SteelArms : ArmArmor
    {
        private static string _itemName = "Steel Arms";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.STEEL_ARMS;
        private static string _textureName = "steel_arms";
        private static string _frontUpperArmTextureName = "steel_upperarm";
        private static string _backUpperArmTextureName = "steel_upperarm";
        private static string _frontLowerArmTextureName = "steel_forearm";
        private static string _backLowerArmTextureName = "steel_forearm";

        /// <summary>
        /// The argument order must match ArmArmor's constructor: front upper, back upper, front
        /// lower, back lower.
        /// </summary>
        public SteelArms() : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            NewInventoryItemType = _itemType;
        } 
    }
}
