/*
 * Torso armor defined only by names. TorsoArmor receives the icon bounds, display name and torso
 * animation texture, and the constructor sets the steel torso inventory type. The icon and the
 * animation texture use the same name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class SteelTorso : TorsoArmor
    {
        static string _armorPieceName = "Steel Torso";
        static InventoryItemType _itemType = InventoryItemType.STEEL_TORSO;
        static string _itemTextureName = "steel_torso";
        static string _torsoAnimationTextureName = "steel_torso";

        public SteelTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
