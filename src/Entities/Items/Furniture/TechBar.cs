/*
 * Tech bar furniture, a FurnitureItem built from the "tech_bar" texture key with a name,
 * description and the TECH_BAR type.
 */
using Microsoft.Xna.Framework;

using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechBar : FurnitureItem
    {
        public TechBar()
            : base("tech_bar")
        {
            Name = "Tech Bar";
            Description = "An.";

            NewInventoryItemType = InventoryItemType.TECH_BAR;
        }
    }
}
