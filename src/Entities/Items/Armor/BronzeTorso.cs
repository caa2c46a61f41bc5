/*
 * Defines the bronze torso armor piece. Its item icon bounds are looked up before the TorsoArmor
 * base is built, and the same texture name serves for the animation.
 */
using SpaceGame.Items;
using SpaceGame;

namespace SpaceGame.Entities.Items.Armor
{
    class BronzeTorso : TorsoArmor
    {
        private static string _armorPieceName = "Bronze Torso";
        private static InventoryItemType _itemType = InventoryItemType.BRONZE_TORSO;

        private static string _itemTextureName = "bronze_torso";
        private static string _torsoAnimationTextureName = "bronze_torso";

        /// <summary>
        /// The bounds lookup runs inside the base call, so the texture must already be loaded
        /// before construction.
        /// </summary>
        public BronzeTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
