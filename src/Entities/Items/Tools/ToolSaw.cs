/*
 * Defines the saw tool: it gives Tool the tool_saw texture name, sets its name and description,
 * and tags instances with the TOOL_SAW inventory type.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Consumables.Potions;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Tools
{
    class ToolSaw : Tool
    {
        public ToolSaw()
            : base("tool_saw")
        {
            this.Name = "Saw";
            this.Description = "A small hand saw used for cutting various materials.";
            this.NewInventoryItemType = InventoryItemType.TOOL_SAW;
        }
    }
}
