/*
 * Hephaestus mining torso: a TorsoArmor whose inventory icon bounds come from the mining_torso
 * item texture. The body itself is drawn with the separate h_mining_torso texture on the torso
 * bone, and the constructor also sets the item type.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Demina;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame.Entities.Items.Armor
{
    class HephaestusMiningSuitTorso : TorsoArmor
    {

        private static String _armorPieceName = "Hephaestus Mining Torso";
        private static InventoryItemType _itemType = InventoryItemType.HEPHAESTUS_MINING_SUIT_TORSO;
        private static String _itemTextureName = "mining_torso";
        private static String _torsoAnimationTextureName = "h_mining_torso";

        public HephaestusMiningSuitTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
