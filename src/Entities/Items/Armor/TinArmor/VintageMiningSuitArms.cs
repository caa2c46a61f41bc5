/*
 * Vintage mining suit arms: an ArmArmor with a fixed name and icon texture whose front and back
 * arms share one upper-arm and one forearm texture, tagged with the VINTAGE_MINING_SUIT_ARMS item
 * type.
 */
using Demina;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class VintageMiningSuitArms : ArmArmor
    {
        private static string _itemName = "Vintage Mining Arms";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.VINTAGE_MINING_SUIT_ARMS;
        private static string _textureName = "vintage_mining_arms";
        private static string _frontUpperArmTextureName = "vintage_mining_upperarm";
        private static string _backUpperArmTextureName = "vintage_mining_upperarm";
        private static string _frontLowerArmTextureName = "vintage_mining_forearm";
        private static string _backLowerArmTextureName = "vintage_mining_forearm";

        /// <summary>
        /// The argument order must match ArmArmor's constructor: front upper, back upper, front
        /// lower, back lower.
        /// </summary>
        public VintageMiningSuitArms() : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
