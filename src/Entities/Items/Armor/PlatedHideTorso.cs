/*
 * Defines the plated hide torso armor piece. Its item icon bounds are looked up before the
 * TorsoArmor base is built, and the torso animation uses the same texture name as the icon.
 */
using SpaceGame.Items;
using SpaceGame;

namespace SpaceGame.Entities.Items.Armor
{
    class PlatedHideTorso : TorsoArmor
    {
        private static string _armorPieceName = "Plated Hide Torso";
        private static InventoryItemType _itemType = InventoryItemType.PLATED_HIDE_TORSO;

        private static string _itemTextureName = "plated_hide_torso";
        private static string _torsoAnimationTextureName = "plated_hide_torso";

        public PlatedHideTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
            NewInventoryItemType = _itemType;
        }


    }
}
