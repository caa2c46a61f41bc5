/*
 * Data for one smelting recipe: a required material and its quantity, an additive and its
 * quantity, the resulting item and its quantity, and a processing time. All are set once by the
 * constructor and kept in public fields.
 */
using SpaceGame.Items;
namespace SpaceGame.XML
{
    class SmeltingRecipe
    {
        public InventoryItemType _requiredMaterial;
        public int _requiredMaterialQuantity;
        public InventoryItemType _additiveMaterial;
        public int _additiveMaterialQuantity;
        public InventoryItemType _result;
        public int _resultQuantity;
        public float _processingTime;

        public SmeltingRecipe(InventoryItemType requiredMaterial, int requiredMaterialQuantity,
            InventoryItemType additiveMaterial, int additiveMaterialQuantity,
            InventoryItemType result, int resultQuantity, float processingTime)
        {
            _requiredMaterial = requiredMaterial;
            _requiredMaterialQuantity = requiredMaterialQuantity;
            _additiveMaterial = additiveMaterial;
            _additiveMaterialQuantity = additiveMaterialQuantity;
            _result = result;
            _resultQuantity = resultQuantity;
            _processingTime = processingTime;
        }
    }
}
