/*
 * Tech Shower furniture using the tech_shower sprite. It is flagged for custom item collisions,
 * with one 20 × 7 rectangle at (8, 50).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Furniture.Tech
{
    class TechShower : FurnitureItem
    {
        public TechShower()
            : base("tech_shower")
        {
            Name = "Tech Shower";
            Description = "An.";
            HasCustomItemCollisions = true;
            NewInventoryItemType = InventoryItemType.TECH_SHOWER;
            _itemCollisionRects.Add(new Rectangle(8, 50, 20, 7));
        }
    }
}
