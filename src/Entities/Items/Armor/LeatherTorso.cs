/*
 * Holds two armor items. The leather torso gets its item bounds from the content handler and
 * passes a torso animation texture to TorsoArmor. The bronze helmet passes its texture and name to
 * HelmetArmor and draws skin under itself.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class LeatherTorso : TorsoArmor {

        private static string _armorPieceName = "Leather Torso";
        private static InventoryItemType _itemType = InventoryItemType.LEATHER_TORSO;

        private static string _itemTextureName = "leather_torso";
        private static string _torsoAnimationTextureName = "leather_torso";

        public LeatherTorso()
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _armorPieceName, _torsoAnimationTextureName) {


            NewInventoryItemType = _itemType;

        }


    }

    /// <summary>
    /// A second item class in this file. It is independent of LeatherTorso.
    /// </summary>
    class BronzeHelmet : HelmetArmor {

        private static string _itemName = "Bronze Helmet";
        private static InventoryItemType _itemType = InventoryItemType.BRONZE_HELMET;

        private static string _textureName = "bronze_head";

        public BronzeHelmet()
            : base(_textureName, _itemName) {

            NewInventoryItemType = _itemType;
            // Skin is drawn beneath this helmet, where the jumpsuit pants set the same flag to
            // false.
            _drawSkinUnder = true;

        }


    }
}
