/*
 * Defines the copper torso armor piece. It passes the item texture bounds from ContentHandler, the
 * display name and the torso animation texture name to TorsoArmor, then tags instances with
 * COPPER_TORSO. Both lookups use the same name.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demina;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class CopperTorso : TorsoArmor
    {
        private static String _armorPieceName = "Copper Torso";
        private static InventoryItemType _itemType = InventoryItemType.COPPER_TORSO;

        private static String _itemTextureName = "copper_torso";
        private static String _torsoAnimationTextureName = "copper_torso";

        public CopperTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName),
                _armorPieceName,_torsoAnimationTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
