/*
 * Defines the Leather Arms armour item for ArmArmor, giving it an inventory texture name and
 * per-arm texture names. Front and back arms share one upper-arm and one forearm texture, so both
 * arm slots get the same pair. The item is tagged LEATHER_ARMS.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class LeatherArms : ArmArmor
    {
        private static string _itemName = "Leather Arms";
        private static InventoryItemType _itemType = InventoryItemType.LEATHER_ARMS;
        private static string _textureName = "leather_arms";
        private static string _frontUpperArmTextureName = "leather_upperarm";
        private static string _backUpperArmTextureName = "leather_upperarm";
        private static string _frontLowerArmTextureName = "leather_forearm";
        private static string _backLowerArmTextureName = "leather_forearm";

        public LeatherArms()
            : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
