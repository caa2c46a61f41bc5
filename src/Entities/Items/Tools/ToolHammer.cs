/*
 * Defines the hammer tool, passing its texture key to the Tool base and then setting its display
 * name, description and inventory type.
 */
using SpaceGame.Entities;
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Tools
{
    /// <summary>
    /// Used for constructing structures.
    /// </summary>
    class ToolHammer : Tool
    {
        public ToolHammer()
            : base("tool_hammer")
        {
            Name = "Hammer";
            Description = "A hammer, it is used for mashing things together.";
            NewInventoryItemType = InventoryItemType.TOOL_HAMMER;
        }
    }
}
