/*
 * Builds one torso armor piece by passing a fixed display name, item-texture key and
 * animation-texture key to the TorsoArmor base constructor. It then sets the inventory item type
 * so the piece can be told apart from other items.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class PatchworkTorso : TorsoArmor {
        private static string _armorPieceName = "Patchwork Torso";
        private static InventoryItemType _itemType = InventoryItemType.PATCHWORK_TORSO;
        private static string _itemTextureName = "patchwork_torso";

        private static string _torsoAnimationTextureName = "patchwork_torso";

        public PatchworkTorso() : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName) {
            this.NewInventoryItemType = _itemType;
        }
    }
}
