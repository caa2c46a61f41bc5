using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Containers
{
    /// <summary>
    /// Portable container item whose contents live in a BagContainer sized 100 by 100.
    /// </summary>
    class Bag : ContainerItem
    {
        public Bag()
            : base(0f, 0f, new BagContainer(100, 100), ContentHandler.GetItemTextureBounds("container_leather_bag"))
        {
            Name = "bag";
            // Links the container UI back to this item so the UI can reach the physical bag.
            this.GetContainerUI().SetPhysicalItem(this);
            this.NewInventoryItemType = InventoryItemType.BAG;
        }
    }
}
