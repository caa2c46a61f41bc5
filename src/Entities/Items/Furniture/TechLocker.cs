/*
 * Furniture item that uses the closed-locker sprite. It can be stood on, but that is optional, and
 * it carries the tech locker inventory type.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechLocker : FurnitureItem
    {
        public TechLocker()
            : base("tech_locker_closed")
        {
            this.Name = "Tech Locker";
            this.Description = "An.";
            this.StandOn = true;
            this.StandOnOptional = true;
            this.NewInventoryItemType = InventoryItemType.TECH_LOCKER;
        }
    }
}
