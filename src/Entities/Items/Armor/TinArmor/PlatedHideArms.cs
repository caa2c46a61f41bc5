/*
 * Arm armor configured by texture names alone. ArmArmor receives the icon texture, the display
 * name, and the upper-arm and forearm sprites, and the constructor records the plated hide arms
 * inventory type. The front and back arms reuse the same two textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class PlatedHideArms : ArmArmor
    {
        static string _itemName = "Plated Hide Arms";
        static InventoryItemType _itemType = InventoryItemType.PLATED_HIDE_ARMS;
        static string _textureName = "plated_hide_arms";
        static string _frontUpperArmTextureName = "plated_hide_upperarm";
        static string _backUpperArmTextureName = "plated_hide_upperarm";
        static string _frontLowerArmTextureName = "plated_hide_forearm";
        static string _backLowerArmTextureName = "plated_hide_forearm";

        public PlatedHideArms()
            : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
