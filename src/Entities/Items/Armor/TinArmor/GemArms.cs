/*
 * Defines the gem arm armor item. An inventory texture and four arm-segment texture keys go to the
 * arm armor base constructor, then the inventory type is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.TinArmor {
    class GemArms : ArmArmor {

        private static string _itemName = "Gem Arms";
        private static InventoryItemType _itemType = InventoryItemType.GEM_ARMS;
        /// <summary>
        /// The inventory texture key is separate from the segment keys. Front and back segments
        /// reuse the same upper-arm and forearm images.
        /// </summary>
        private static string _textureName = "jewel_arms";
        private static string _frontUpperArmTextureName = "gem_upperarm";
        private static string _backUpperArmTextureName = "gem_upperarm";
        private static string _frontLowerArmTextureName = "gem_forearm";
        private static string _backLowerArmTextureName = "gem_forearm";

        public GemArms()
            : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName) {
            NewInventoryItemType = _itemType;
        }
    }
}
