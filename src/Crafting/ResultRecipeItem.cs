/*
 * Holds a recipe's output as an item type and an amount, both fixed by the constructor and exposed
 * only through read-only properties.
 */
using SpaceGame.Items;

namespace SpaceGame.Crafting
{
    /// <summary>
    /// What a recipe makes: an amount of one item type.
    /// </summary>
    class ResultRecipeItem
    {
        private InventoryItemType _inventoryItemType;
        private int _amount;

        /// <summary>
        /// The values are stored as given, with no checks, so a null type or a zero or negative
        /// amount is kept unchanged.
        /// </summary>
        public ResultRecipeItem(InventoryItemType inventoryItemType, int amount)
        {
            _inventoryItemType = inventoryItemType;
            _amount = amount;
        }

        public InventoryItemType InventoryItemType
        {
            get { return this._inventoryItemType; }
        }

        public int Amount
        {
            get { return this._amount; }
        }
    }
}
