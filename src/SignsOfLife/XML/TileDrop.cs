/*
 * Pairs an inventory item type with a drop chance, both stored exactly as given with no range
 * check.
 */
using SpaceGame.Items;

namespace SignsOfLife.XML
{
    class TileDrop
    {
        public InventoryItemType _itemType;
        public float _dropChance;

        public TileDrop(InventoryItemType itemType, float dropChance)
        {
            _itemType = itemType;
            _dropChance = dropChance;
        }
    }
}
