/*
 * Groups inventory items into one slot. Its name and stackable flag are fixed from the first item,
 * and AddItem appends without checking either. Quantity counts entries while GetTotalQuantity sums
 * each item's Amount, so items with amounts 10, 10 and 5 give Quantity 3 but a total of 25.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceGame.Items;

namespace SpaceGame.UI
{
    class SlotItem
    {
        private String _name;
        private bool _stackable;
        private List<InventoryItem> _items = new List<InventoryItem>();

        public SlotItem(InventoryItem item)
        {
            _items.Add(item);
            _name = item.Name;
            _stackable = item.Stackable;
        }

        public void AddItem(InventoryItem item)
        {
            _items.Add(item);
        }

        public int Quantity
        {
            get
            {
                return _items.Count();
            }
        }

        public bool Stackable
        {
            get
            {
                return _stackable;
            }
        }

        public InventoryItem CurrentItem
        {
            get
            {
                // Returns the first item. Once RemoveItem has emptied the list, the List indexer
                // throws ArgumentOutOfRangeException.
                return _items[0];
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
        }

        public List<InventoryItem> Contents
        {
            // Returns the live list, so changes made through it change this slot.
            get { return _items; }
        }

        public void RemoveItem(InventoryItem item)
        {
            // List.Remove drops only the first matching entry and leaves the list unchanged if the
            // item is absent. The name and stackable flag are not updated.
            _items.Remove(item);
        }

        public int GetTotalQuantity()
        {
            int total = 0;
            foreach (InventoryItem item in _items)
            {
                total += item.Amount;
            }

            return total;
        }
    }
}
