using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Tools
{
    /// <summary>
    /// Base for hand tools that crafting asks for; the texture name is also the key of the
    /// inventory sprite.
    /// </summary>
    class Tool : InventoryItem
    {
        public Tool(string textureName)
            : base(0, 0, ContentHandler.GetItemTextureBounds(textureName))
        {
            Category = "Tools";
        }
    }
}
