/*
 * Defines the tech desk furniture item, with its texture, name, description and inventory type,
 * and marks it as something that can be stood on optionally.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechDesk : FurnitureItem
    {
        public TechDesk()
            : base("tech_desk")
        {
            Name = "Tech Desk";
            Description = "An.";
            StandOn = true;
            StandOnOptional = true;
            NewInventoryItemType = InventoryItemType.TECH_DESK;
        }
    }
}
