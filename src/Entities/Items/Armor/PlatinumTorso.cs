/*
 * Platinum torso armor whose icon bounds and worn animation texture both use the "platinum_torso"
 * key, passed separately to TorsoArmor; the item type is PLATINUM_TORSO.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class PlatinumTorso : TorsoArmor
    {
        static string _armorPieceName = "Platinum Torso";
        static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.PLATINUM_TORSO;

        static string _itemTextureName = "platinum_torso";
        static string _torsoAnimationTextureName = "platinum_torso";

        public PlatinumTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
