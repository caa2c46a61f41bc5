/*
 * Defines the stackable tall mushroom with its texture key, "Fungi" category, display name and
 * inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials {
    class FungiTallMushroom : Fungi {

        public FungiTallMushroom():base("fungi_mushroom_tall")
        {
            this.Category = "Fungi";
            this.Stackable = true;
            this.Name = "Tall Mushroom";
            this.NewInventoryItemType = InventoryItemType.FUNGI_TALL_MUSHROOM;
        }
    }
}
