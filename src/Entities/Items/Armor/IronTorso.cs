/*
 * Defines the Iron Torso armour piece. Its inventory icon bounds are looked up from ContentHandler
 * at construction. The same iron_torso name serves as both the icon texture and the torso
 * animation texture passed to TorsoArmor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;
using SpaceGame.Entities;

using SpaceGame.Crafting;

namespace SpaceGame.Entities.Items.Armor
{
    class IronTorso : TorsoArmor
    {
        private static string _armorPieceName = "Iron Torso";
        private static InventoryItemType _itemType = InventoryItemType.IRON_TORSO;
        private static string _itemTextureName = "iron_torso";
        private static string _torsoAnimationTextureName = "iron_torso";

        public IronTorso()
            : base (ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
			NewInventoryItemType = _itemType;
        }
    }
}
