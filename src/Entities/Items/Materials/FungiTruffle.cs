/*
 * Defines the truffle item. It passes its texture name to Fungi, then sets the category,
 * stackability, display name and inventory item type.
 */
using SpaceGame.Items;// AddItemToDictionary(InventoryItem item)

namespace SpaceGame.Entities.Items.Materials
{
    class FungiTruffle : Fungi
    {
        public FungiTruffle() : base("fungi_truffle") 
        {
            Category = "Fungi";
            Stackable = true;
            Name = "Truffle";
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.FUNGI_TRUFFLE;
        }
    }
}
