/*
 * Defines the large tech table furniture item: it sets its texture, name, description and
 * inventory type, and flags it as an optional surface to stand on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechTableLarge : FurnitureItem
    {
        public TechTableLarge()
            : base("tech_table_large")
        {
            Name = "Large Tech Table";
            Description = "A sweet (large) techmological table.";
            StandOn = true;
            StandOnOptional = true;
            NewInventoryItemType = InventoryItemType.TECH_TABLE_LARGE;
        }
    }
}
