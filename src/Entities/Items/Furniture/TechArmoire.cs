/*
 * Tech armoire furniture: a ContainerItem built around a GumpTechDrawer that the player can
 * optionally stand on, and that links its container UI back to itself.
 */
using Microsoft.Xna.Framework;

using SpaceGame.Entities.Items.Containers;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechArmoire : ContainerItem
    {
        public TechArmoire() : base(0, 0, new GumpTechDrawer(100, 100), ContentHandler.GetItemTextureBounds("tech_armoire_closed"))
        {
            Name = "Tech Armoire";
            Description = "An.";
            StandOn = true;
            StandOnOptional = true;
            NewInventoryItemType = InventoryItemType.TECH_ARMOIRE;
            // The link needs this, so it runs after the base constructor has stored the container.
            GetContainerUI().SetPhysicalItem(this);
        }
    }
}
