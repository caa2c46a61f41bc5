/*
 * Arm armor configured by texture names alone. ArmArmor receives the icon texture, the display
 * name, and the upper-arm and forearm sprites, and the constructor records the copper arms
 * inventory type. The front and back arms share the same two textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class CopperArms : ArmArmor
    {
        static string _itemName = "Copper Arms";
        static InventoryItemType _itemType = InventoryItemType.COPPER_ARMS;
        static string _textureName = "copper_arms";
        static string _frontUpperArmTextureName = "copper_upperarm";
        static string _backUpperArmTextureName = "copper_upperarm";
        static string _frontLowerArmTextureName = "copper_forearm";
        static string _backLowerArmTextureName = "copper_forearm";

        public CopperArms()
            : base(_textureName,
            _itemName,
            _frontUpperArmTextureName,
            _backUpperArmTextureName,
            _frontLowerArmTextureName,
            _backLowerArmTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
