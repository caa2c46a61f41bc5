using SpaceGame.Items;
using SpaceGame.UI.Containers;

namespace SpaceGame.Entities.Items.Containers
{
    /// <summary>
    /// Small crate found in the world, with its own container UI; it can be stood on.
    /// </summary>
    class TechCrateSmall : ContainerItem
    {
        public TechCrateSmall()
            : base(0, 0, new TechCrateSmallContainer(100, 100), ContentHandler.GetItemTextureBounds("container_tech_crate_small"))
        {
            this.Name = "Small Tech Crate";
            // Links the UI back to this item so that the container and the placed item refer to
            // each other.
            this.GetContainerUI().SetPhysicalItem(this);
            StandOn = true;
            this.NewInventoryItemType = InventoryItemType.TECH_CRATE_SMALL;
        }
    }
}
