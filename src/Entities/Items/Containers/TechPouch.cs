/*
 * Defines the tech pouch as a container item around a new TechPouchContainer(100, 100); the
 * constructor then links that container's UI back to this item.
 */
namespace SpaceGame.Entities.Items.Containers
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.UI.Containers;
    using global::SpaceGame.Items;
	
    class TechPouch : ContainerItem
    {
        public TechPouch()
            : base(0, 0, new TechPouchContainer(100, 100), ContentHandler.GetItemTextureBounds("container_tech_pouch"))
        {
            this.Name = "Tech Pouch";
            this.GetContainerUI().SetPhysicalItem(this);
            this.NewInventoryItemType = InventoryItemType.TECH_POUCH;
        }
    }
}
