/*
 * Defines two pants items that differ only in their static data. Each constructor passes an
 * inventory texture name, a display name and the names of the pelvis, thigh and lower-leg textures
 * to the PantsClothing base. Then it sets the item's inventory type. To add another pair of pants,
 * follow the same pattern with a new set of names and a new InventoryItemType value.
 */
using System;
using SpaceGame.Items;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Particles;
using SpaceGame.Utils;
using System.Xml.Serialization;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class PantsSpaceflex : PantsClothing
    {
        private static String _itemTextureName = "pants_spaceflex";
        private static String _itemName = "Spaceflex Pants";
        private static String _pelvisTextureName = "pants_spaceflex_pelvis";
        private static String _thighTextureName = "pants_spaceflex_upperleg";
        private static String _lowerLegTextureName = "pants_spaceflex_lowerleg";

        private static InventoryItemType _itemType = InventoryItemType.PANTS_SPACEFLEX;

        public PantsSpaceflex()
            : base(_itemTextureName, _itemName, _pelvisTextureName, _thighTextureName, _lowerLegTextureName, _thighTextureName, _lowerLegTextureName) {
            this.NewInventoryItemType = _itemType;
        }
    }
    class PantsHephaestusWork : PantsClothing
    {
        private static String _itemTextureName = "pants_hephaestus_workpants";
        private static String _itemName = "Hephaestus Work Pants";
        private static String _pelvisTextureName = "hephaestus_workpants_pelvis";
        private static String _thighTextureName = "hephaestus_workpants_upperleg";
        private static String _lowerLegTextureName = "hephaestus_workpants_lowerleg";

        private static InventoryItemType _itemType = InventoryItemType.HEPH_WORK_PANTS;

        public PantsHephaestusWork()
            : base(_itemTextureName, _itemName, _pelvisTextureName, _thighTextureName, _lowerLegTextureName, _thighTextureName, _lowerLegTextureName) {
            this.NewInventoryItemType = _itemType;
        }
    }
}
