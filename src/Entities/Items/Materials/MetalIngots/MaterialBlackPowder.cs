/*
 * Defines stackable black powder as a plain material with its texture key, display name and
 * inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials.MetalIngots {
    class MaterialBlackPowder : Material {

        public MaterialBlackPowder()
            : base("black_powder") {
                this.Name = "Black Powder";
                NewInventoryItemType = InventoryItemType.BLACK_POWDER;
                Stackable = true;
        }
    }
}
