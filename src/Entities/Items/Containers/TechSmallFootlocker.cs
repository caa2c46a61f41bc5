/*
 * Defines a small footlocker item that owns its own container UI and can be stood on.
 */
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;
using SpaceGame.Entities.Items.HeldItems;
using SpaceGame.Items;
using SpaceGame.UI.Containers;

namespace SpaceGame.Entities.Items.Containers
{
    class TechSmallFootlocker : ContainerItem
    {
     

        public TechSmallFootlocker()
            : base(0, 0, new TechSmallFootlockerContainer(100, 100), ContentHandler.GetItemTextureBounds("container_small_tech_footlocker")) {
            this.Name = "Small Tech Footlocker";
            // Links the container UI back to this item, so the UI can refer to the physical
            // footlocker.
            this.GetContainerUI().SetPhysicalItem(this);
            StandOn = true;
            StandOnOptional = true;
            this.NewInventoryItemType = InventoryItemType.TECH_SMALL_FOOTLOCKER;
        }


    }
}
