using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    /// <summary>
    /// Stackable fungus item with the short mushroom texture and name.
    /// </summary>
    class FungiShortMushroom : Fungi
    {
        public FungiShortMushroom() : base("fungi_mushroom_short")
        {
            Category = "Fungi";
            Stackable = true;
            Name = "Short Mushroom";
            NewInventoryItemType = InventoryItemType.FUNGI_SHORT_MUSHROOM;
        }
    }
}
