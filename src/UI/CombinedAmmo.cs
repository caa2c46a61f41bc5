/*
 * Groups the ammo stacks that share one inventory item type and keeps a cached sum of their
 * amounts. Ammo is used from the first stack in the list, and stacks that run empty are dropped
 * from both this group and the given inventory.
 */
using System.Collections.Generic;
using SpaceGame.Items;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;

namespace SpaceGame.UI
{
    class CombinedAmmo
    {
        private InventoryItemType _itemType;
        private List<Ammo> _ammoItems = new List<Ammo>();
        private int _totalQuantity;

        public CombinedAmmo(InventoryItemType itemType)
        {
            _itemType = itemType;
        }

        public void AddAmmo(Ammo ammo)
        {
            // A stack already in the list is ignored, so adding it twice doesn't count its amount
            // twice.
            if (_ammoItems.Contains(ammo) == false) {
                _ammoItems.Add(ammo);
                CalculateTotalQuantity();
            }
        }

        public void RemoveAmmo(Ammo ammo)
        {
            if (_ammoItems.Contains(ammo) == true) {
                _ammoItems.Remove(ammo);
                CalculateTotalQuantity();
            }
        }

        public void CalculateTotalQuantity()
        {
            _totalQuantity = 0;
            foreach (Ammo ammoItem in _ammoItems) {
                _totalQuantity += ammoItem.Amount;
            }
        }

        public void RemoveAmmoAmount(Inventory inventory, int amountToRemove)
        {
            Ammo ammo = GetItem();
            // Example: with stacks of 30 and 50, removing 40 uses up the 30 stack and removes it
            // (10 left), then the 50 stack drops to 40. If the stacks run out first, the rest of
            // the request is dropped with no error.
            while (ammo != null && amountToRemove > 0) {
                if (ammo.Amount > amountToRemove) {
                    ammo.Amount -= amountToRemove;
                    amountToRemove = 0;
                } else {
                    amountToRemove -= ammo.Amount;
                    // It leaves the list before the next GetItem, or the loop would fetch the same
                    // spent stack again.
                    RemoveAmmo(ammo);
                    inventory.RemoveItem(ammo);
                    ammo = GetItem();
                }
            }

            // Needed because the partial-stack branch changes Amount directly without updating the
            // cached total.
            CalculateTotalQuantity();
        }

        public Ammo GetItem()
        {
            if (_ammoItems.Count > 0) {
                return _ammoItems[0];
            } else {
                return null;
            }
        }

        // ACCESSORS
        public InventoryItemType InventoryItemType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }

        public List<Ammo> AmmoItems
        {
            get { return _ammoItems; }
        }

        public int TotalQuantity
        {
            get { return _totalQuantity; }
            set { _totalQuantity = value; }
        }
    }
}
