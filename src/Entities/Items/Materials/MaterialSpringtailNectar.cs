/*
 * Defines stackable springtail nectar as an organic material. Unlike the egg and poultry, it sets
 * no material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SignsOfLife.Entities.Items.Materials;

namespace SpaceGame.Entities.Items.Materials {
    class MaterialSpringtailNectar : OrganicMaterial {

        public MaterialSpringtailNectar()
            : base("springtail_nectar") {
            this.Name = "Springtail Nectar";
            this.Stackable = true;
            NewInventoryItemType = InventoryItemType.SPRINGTAIL_NECTAR;
        }
    }
}
