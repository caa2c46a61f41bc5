using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Crafting
{
    /// <summary>
    /// One ingredient of a recipe or blueprint: an amount of either a material kind (any item of
    /// that MaterialType matches) or, when MaterialType is null, one item type.
    /// </summary>
    class RequiredRecipeMaterial
    {
        private InventoryItemType _inventoryItemType;
        private MaterialType2 _materialType;
        private string _name;
        private int _requiredAmount;

        public RequiredRecipeMaterial(InventoryItemType inventoryItemType, int requiredAmount)
        {
            _inventoryItemType = inventoryItemType;
            _requiredAmount = requiredAmount;
        }

        public InventoryItemType InventoryItemType
        {
            get { return this._inventoryItemType; }
            set { this._inventoryItemType = value; }
        }

        /// <summary>
        /// Null unless the ingredient is a material kind rather than one item type.
        /// </summary>
        public MaterialType2 MaterialType
        {
            get { return this._materialType; }
            set { this._materialType = value; }
        }

        /// <summary>
        /// The text shown for an item-type ingredient.
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public int RequiredAmount
        {
            get { return this._requiredAmount; }
            set { this._requiredAmount = value; }
        }
    }
}
