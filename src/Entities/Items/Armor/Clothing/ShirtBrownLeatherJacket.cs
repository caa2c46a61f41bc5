/*
 * Defines the brown leather jacket by passing fixed texture names to the ShirtClothing
 * constructor, then setting its inventory item type once the base constructor has run. The
 * upper-arm and forearm names are each passed twice, so both pairs of arm parameters receive the
 * same textures.
 */
using SpaceGame.Entities.Items;// ItemAnimation

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class ShirtBrownLeatherJacket : ShirtClothing
    {
        private static string _itemTextureName = "shirt_leather_jacket";
        private static string _itemName = "Brown Leather Jacket";
        private static string _torsoTextureName = "shirt_leather_jacket_torso";
        private static string _upperArmTextureName = "shirt_leather_jacket_upperarm";
        private static string _forearmTextureName = "shirt_leather_jacket_lowerarm";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.SHIRT_BROWN_LEATHER_JACKET;

        /// <summary>
        /// The names are static fields because a base(...) call cannot read instance fields.
        /// </summary>
        public ShirtBrownLeatherJacket() : base(_itemTextureName, _itemName, _torsoTextureName, _upperArmTextureName, _forearmTextureName, _upperArmTextureName, _forearmTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
