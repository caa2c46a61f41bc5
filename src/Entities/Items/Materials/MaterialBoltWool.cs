/*
 * Stackable wool bolt item, built on the bolt_wool material.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialBoltWool : Material
    {
        public MaterialBoltWool()
            : base("bolt_wool")
        {
            Name = "Wool Bolt";
            Stackable = true;
            NewInventoryItemType = InventoryItemType.WOOL_BOLT;
        }
    }
}
