using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    /// <summary>
    /// Base for food: eating takes one from the stack, and the last one removes the item itself.
    /// Subclasses add what the food does to the eater.
    /// </summary>
    class Food : InventoryItem
    {
        public Food(float locX, float locY, string textureName)
            : base(locX, locY, ContentHandler.GetItemTextureBounds(textureName))
        {
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            if (Amount > 1)
            {
                --Amount;
            }
            else
            {
                RemoveSelf();
            }
        }
    }
}
