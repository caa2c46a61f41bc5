/*
 * Plated hide helmet built on HelmetArmor from the "plated_hide_cap" texture, with the
 * PLATED_HIDE_HELMET item type.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Armor
{
    class PlatedHideHelmet : HelmetArmor
    {
        private static string _itemName = "Plated Hide Helmet";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.PLATED_HIDE_HELMET;

        private static string _textureName = "plated_hide_cap";

        public PlatedHideHelmet()
            : base(_textureName, _itemName)
        {
            NewInventoryItemType = _itemType;
            // Set after the base constructor has run, so this helmet ends up with _drawSkinUnder
            // true.
            _drawSkinUnder = true;
        }
    }
}
