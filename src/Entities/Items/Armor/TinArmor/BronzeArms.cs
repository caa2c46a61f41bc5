/*
 * Defines the Bronze Arms armour item for ArmArmor, giving it an inventory texture name and
 * per-arm texture names. Front and back arms share one upper-arm and one forearm texture, so both
 * arm slots get the same pair. The item is tagged BRONZE_ARMS.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class BronzeArms : ArmArmor
    {
        private static string _itemName = "Bronze Arms";
        private static InventoryItemType _itemType = InventoryItemType.BRONZE_ARMS;
        private static string _textureName = "bronze_arms";
        private static string _frontUpperArmTextureName = "bronze_upperarm";
        private static string _backUpperArmTextureName = "bronze_upperarm";
        private static string _frontLowerArmTextureName = "bronze_forearm";
        private static string _backLowerArmTextureName = "bronze_forearm";

        public BronzeArms ()
            : base (_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
