/*
 * Defines stackable raw poultry as an organic material with a name, description, inventory type
 * and the MEAT material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials {
    class MaterialRawPoultry : OrganicMaterial {
        public MaterialRawPoultry()
            : base("meat_chicken") {
            this.Name = "Raw Poultry";
            this.Description = "Delicious!";
            this.Stackable = true;
            NewInventoryItemType = InventoryItemType.RAW_POULTRY;
            MaterialType = MaterialType2.MEAT;

        }
    }
}
