/*
 * Defines the cotton bolt material, a stackable item with its texture name, display name and
 * inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialBoltCotton : Material
    {
        public MaterialBoltCotton()
            : base("bolt_cotton") {
            this.Name = "Cotton Bolt";
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.COTTON_BOLT;
        }
    }
}
