using System.Linq;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    /// <summary>
    /// A work shoe from Hephaestus industries, taken from a uniform, and worn to this planet.
    /// </summary>
    class ShoesHephaestusWork : ShoesClothing
    {
        /// <summary>
        /// The inventory icon and the worn shoe both use the same texture key, passed separately so
        /// they could differ.
        /// </summary>
        private static string _itemTextureName = "hephaestus_workshoes";
        private static string _itemName = "Hephaestus Work Shoes";
        private static string _shoeTextureName = "hephaestus_workshoes";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.SHOES_HEPH_WORK;

        public ShoesHephaestusWork()
            : base(_itemTextureName, _itemName, _shoeTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
