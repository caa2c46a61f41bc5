/*
 * Defines the stackable brown egg as an organic material with its texture key, name, inventory
 * type and the EGG material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials {
    class MaterialBrownEgg : OrganicMaterial {

        public MaterialBrownEgg()
            : base("egg_brown") {
            this.Name = "Brown Egg";
            this.Stackable = true;
            NewInventoryItemType = InventoryItemType.BROWN_EGG;
            MaterialType = MaterialType2.EGG;
        }
    }
}
