/*
 * Defines the satchel container item, placed at 0,0 with a new SatchelContainer. It then links
 * that container's UI back to this satchel as its physical item.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Containers {
    class Satchel : ContainerItem {
        public Satchel()
            : base(0f, 0f, new SatchelContainer(100, 100), ContentHandler.GetItemTextureBounds("container_leather_satchel"))
        {
            Name = "satchel";
            this.GetContainerUI().SetPhysicalItem(this);
            this.NewInventoryItemType = InventoryItemType.SATCHEL;
        }
    }
}
