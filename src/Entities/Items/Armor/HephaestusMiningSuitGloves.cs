/*
 * Hephaestus mining gloves: a GloveArmor whose single hand texture is h_mining_glove. That texture
 * is used both for the inventory bounds lookup and for drawing both hands, and the class sets its
 * own display name and item type.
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
    class HephaestusMiningSuitGloves : GloveArmor
    {
        private static String _armorPieceName = "Hephaestus Mining Gloves";
        private static InventoryItemType _itemType = InventoryItemType.HEPHAESTUS_MINING_SUIT_GLOVES;
        private static String _itemAnimationTextureName = "h_mining_glove";
        public HephaestusMiningSuitGloves()
            : base(_itemAnimationTextureName, _armorPieceName)
        {
            NewInventoryItemType = _itemType;
        }

    }
}
