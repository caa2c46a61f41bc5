/*
 * Defines a stackable grey rock material, drawn with the stone_grey texture and tagged with the
 * ROCK material type.
 */
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials.MetalIngots
{
    class MaterialGreyRock : Material
    {
        public MaterialGreyRock() : base("stone_grey")
        {
            Name = "Grey Rock";
            NewInventoryItemType = InventoryItemType.GREY_ROCK;

            MaterialType = MaterialType2.ROCK;
            Stackable = true;
        }
    }
}
