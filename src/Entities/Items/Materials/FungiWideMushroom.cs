/*
 * Defines the wide mushroom item. It passes its texture name to Fungi, then sets the category,
 * stackability, display name and inventory item type.
 */
using SpaceGame.Items;// AddItemToDictionary(InventoryItem item)

namespace SpaceGame.Entities.Items.Materials
{
    class FungiWideMushroom : Fungi
    {
        public FungiWideMushroom() : base("fungi_mushroom_wide")
        {
            Category = "Fungi";
            Stackable = true;
            Name = "Wide Mushroom";
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.FUNGI_WIDE_MUSHROOM;
        }
    }
}
