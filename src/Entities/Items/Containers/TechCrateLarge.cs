using SpaceGame.Items;
using SpaceGame.UI.Containers;

namespace SpaceGame.Entities.Items.Containers
{
    /// <summary>
    /// Large crate found in the world, with its own container UI; it can be stood on.
    /// </summary>
    class TechCrateLarge : ContainerItem
    {
        public TechCrateLarge()
            : base(0, 0, new TechCrateLargeContainer(100, 100), ContentHandler.GetItemTextureBounds("container_tech_crate_large"))
        {
            this.Name = "Large Tech Crate";
            // Links the UI back to this item so that the container and the placed item refer to
            // each other.
            this.GetContainerUI().SetPhysicalItem(this);
            StandOn = true;
            this.NewInventoryItemType = InventoryItemType.TECH_CRATE_LARGE;
        }
    }
}
