using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    /// <summary>
    /// Stackable fungus item with the sporepod texture and name.
    /// </summary>
    class FungiSporepod : Fungi
    {
        public FungiSporepod() : base("fungi_sporepod")
        {
            Category = "Fungi";
            Stackable = true;
            Name = "Sporepod";
            NewInventoryItemType = InventoryItemType.FUNGI_SPOREPOD;
        }
    }
}
