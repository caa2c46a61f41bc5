/*
 * A player's backpack container that also keeps a separate list of CombinedAmmo totals, one entry
 * per ammo item type. AddItem, AddItemRandom and RemoveItem pass the item to Container and then
 * have NewHUD recalculate its slots. Those overrides leave the ammo list alone. It changes only
 * through HandleAddAmmo and HandleRemoveAmmo, which walk into container items recursively, and
 * through RemoveCombinedAmmo and RemoveAmmo. Lookups match entries by InventoryItemType.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceGame.Items;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems;
using SpaceGame.UI;
using SpaceGame.Containers;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Entities.Items.Containers;

namespace SpaceGame
{
    class Inventory : Container
    {
        private static string configName = "Backpack";

        private PlayerEntity _player;
        /// <summary>
        /// Holds at most one entry per item type, because HandleAddAmmo merges into an existing
        /// match before it creates a new entry. HandleRemoveAmmo and RemoveAmmo drop entries whose
        /// TotalQuantity falls to zero or below.
        /// </summary>
        private List<CombinedAmmo> _combinedAmmoList = new List<CombinedAmmo>();

        public Inventory(PlayerEntity player, int posX, int posY)
            : base(posX, posY, configName)
        {
            _player = player;
        }

        public override void AddItem(InventoryItem item)
        {
            base.AddItem(item);
            NewHUD.CalculateSlots();
        }

        /// <summary>
        /// Adds through base.AddItem as AddItem does, but leaves out the NewHUD.CalculateSlots
        /// call.
        /// </summary>
        public override void AddItemClean(InventoryItem item)
        {
            base.AddItem(item);
        }

        public override void AddItemRandom(InventoryItem item)
        {
            base.AddItemRandom(item);
            NewHUD.CalculateSlots();
        }

        public override void RemoveItem(InventoryItem item)
        {
            base.RemoveItem(item);
            NewHUD.CalculateSlots();
        }

        /// <summary>
        /// Ammo goes into the CombinedAmmo for its type, or starts a new one, so adding two stacks
        /// of the same type in turn yields one entry that holds both. A ContainerItem is not
        /// tracked itself; each item in its contents is passed back through this method, so ammo
        /// nested at any depth is counted. Any other item is ignored.
        /// </summary>
        public void HandleAddAmmo(InventoryItem item)
        {
            if (item is Ammo)
            {
                bool addedInCombined = false;

                foreach (CombinedAmmo combinedAmmo in _combinedAmmoList)
                {
                    if (combinedAmmo.InventoryItemType == item.NewInventoryItemType)
                    {
                        combinedAmmo.AddAmmo(item as Ammo);
                        addedInCombined = true;
                        break;
                    }
                }

                if (!addedInCombined)
                {
                    CombinedAmmo combinedAmmo = new CombinedAmmo(item.NewInventoryItemType);
                    combinedAmmo.AddAmmo(item as Ammo);
                    _combinedAmmoList.Add(combinedAmmo);
                }
            }
            else if (item is ContainerItem)
            {
                ContainerItem containerItem = (ContainerItem)item;
                foreach (InventoryItem containerInventoryItem in containerItem.GetContainerUI().Contents)
                {
                    HandleAddAmmo(containerInventoryItem);
                }
            }
        }

        public void HandleRemoveAmmo(InventoryItem item)
        {
            if (item is Ammo)
            {
                int numCombinedAmmo = _combinedAmmoList.Count;
                // Walks the list from the end and changes only the first matching entry. The break
                // right after Remove stops the loop before it reads the shortened list.
                for (int i=numCombinedAmmo-1;i>=0;--i)
                {
                    CombinedAmmo combinedAmmo = _combinedAmmoList[i];
                    if (combinedAmmo.InventoryItemType == item.NewInventoryItemType)
                    {
                        combinedAmmo.RemoveAmmo(item as Ammo);
                        if (combinedAmmo.TotalQuantity <= 0)
                        {
                            _combinedAmmoList.Remove(combinedAmmo);
                        }
                        break;
                    }
                }
            }
            else if (item is ContainerItem)
            {
                ContainerItem containerItem = (ContainerItem)item;
                foreach (InventoryItem containerInventoryItem in containerItem.GetContainerUI().Contents)
                {
                    HandleRemoveAmmo(containerInventoryItem);
                }
            }
        }

        /// <summary>
        /// Returns the first entry of the given type, or null when that type is not tracked.
        /// </summary>
        public CombinedAmmo GetCombinedAmmo(InventoryItemType itemType)
        {
            CombinedAmmo combinedAmmo = null;
            foreach (CombinedAmmo curCombinedAmmo in _combinedAmmoList)
            {
                if (curCombinedAmmo.InventoryItemType == itemType)
                {
                    combinedAmmo = curCombinedAmmo;
                    break;
                }
            }

            return combinedAmmo;
        }

        /// <summary>
        /// The result follows the order of heldItem.PossibleActualAmmoType, so types listed first
        /// come first. If nothing matches, the result is an empty list rather than null.
        /// </summary>
        public List<CombinedAmmo> GetMatchingCombinedAmmo(HeldItem heldItem)
        {
            List<CombinedAmmo> combinedAmmoList = new List<CombinedAmmo>();

            List<InventoryItemType> possibleAmmoTypes = heldItem.PossibleActualAmmoType;
            foreach (InventoryItemType possibleAmmoItemType in possibleAmmoTypes)
            {
                foreach (CombinedAmmo curCombinedAmmo in _combinedAmmoList)
                {
                    if (possibleAmmoItemType == curCombinedAmmo.InventoryItemType)
                    {
                        combinedAmmoList.Add(curCombinedAmmo);
                    }
                }
            }

            return combinedAmmoList;
        }

        public void RemoveCombinedAmmo(CombinedAmmo combinedAmmo)
        {
            _combinedAmmoList.Remove(combinedAmmo);
        }

        /// <summary>
        /// Takes ammoAmount from one type's total by passing this inventory to
        /// CombinedAmmo.RemoveAmmoAmount, and drops the entry once it is empty. An untracked type
        /// does nothing.
        /// </summary>
        public void RemoveAmmo(InventoryItemType ammoType, int ammoAmount)
        {
            CombinedAmmo combinedAmmo = GetCombinedAmmo(ammoType);
            if (combinedAmmo != null)
            {
                combinedAmmo.RemoveAmmoAmount(this, ammoAmount);
                if (combinedAmmo.TotalQuantity <= 0)
                {
                    _combinedAmmoList.Remove(combinedAmmo);
                }
            }
        }

        public PlayerEntity GetPlayer()
        {
            return _player;
        }
    }
}
