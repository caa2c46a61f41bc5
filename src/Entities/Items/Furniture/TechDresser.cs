/*
 * Container furniture whose UI is a GumpTechDrawer built with 100 and 100. It can be stood on, but
 * that is optional. After setting its name, flags and inventory type, the constructor links that
 * UI back to this physical item.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.Containers;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechDresser : ContainerItem
    {
        public TechDresser()
            : base(0, 0, new GumpTechDrawer(100,100), ContentHandler.GetItemTextureBounds("tech_dresser"))
        {
            this.Name = "Tech Dresser";
            this.Description = "An.";
            this.StandOn = true;
            this.StandOnOptional = true;
            this.NewInventoryItemType = InventoryItemType.TECH_DRESSER;
            this.GetContainerUI().SetPhysicalItem(this);
        }
    }
}
