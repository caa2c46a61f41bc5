/*
 * Defines the tin torso armor, looking up its item texture bounds when it is constructed and
 * passing them to the base with its display name and animation texture name.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Items;
namespace SpaceGame.Entities.Items.Armor
{
    class TinTorso : TorsoArmor
    {
        private static string _armorPieceName = "Tin Torso";
        private static InventoryItemType _itemType = InventoryItemType.TIN_TORSO;
        private static string _itemTextureName = "tin_torso";
        private static string _torsoAnimationTextureName = "tin_torso";

        public TinTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName) {
            this.NewInventoryItemType = _itemType;
        }
    }
}
