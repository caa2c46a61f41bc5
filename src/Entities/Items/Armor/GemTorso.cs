/*
 * Gem torso armor whose inventory icon bounds come from the "jewel_torso" item texture, while the
 * worn look uses the separate "gem_torso" animation texture; the item type is GEM_TORSO.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class GemTorso : TorsoArmor
    {
        static string _armorPieceName = "Gem Torso";
        static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.GEM_TORSO;

        static string _itemTextureName = "jewel_torso";
        static string _torsoAnimationTextureName = "gem_torso";

        public GemTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
