/*
 * Defines the scissors tool with its texture name, display name, description and inventory item
 * type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Tools
{
    class ToolScissors : Tool
    {
        public ToolScissors()
            : base("tool_scissors") {
            this.Name = "Scissors";
            this.Description = "A small pair of scissors, used for cutting various materials.";
            NewInventoryItemType = InventoryItemType.TOOL_SCISSORS;
        }
    }
}
