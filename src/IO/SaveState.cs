/*
 * Plain container for one batch of pending world changes, sorted by kind of object and by
 * operation: insert, update or remove. It covers inventory items, bank and inventory contents,
 * chunks, players, living and dynamic entities, static prefabs and bushes. No field has an
 * initializer and the constructor is empty, so every list stays null until a caller assigns one.
 * Code that reads a SaveState must handle null lists. It holds no logic, so the order in which the
 * groups are applied is decided by whoever consumes it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Flora;
using SpaceGame.Items;
using SpaceGame.Prefabs;

namespace SpaceGame.IO
{
    class SaveState
    {
        /// <summary>
        /// Name and time fields are stored as given, with no validation; strings start null and
        /// TimeMS starts at zero.
        /// </summary>
        private string _mapName;
        private string _universeName;
        private int _timeMS;

        /// <summary>
        /// General item changes come as three separate lists; an item placed in more than one list
        /// is not detected here.
        /// </summary>
        private List<InventoryItem> _insertInventoryItems;
        private List<InventoryItem> _updateInventoryItems;
        private List<InventoryItem> _removeInventoryItems;

        /// <summary>
        /// Bank contents only have insert and remove lists; there is no update list for bank items.
        /// </summary>
        private List<InventoryItem> _insertInventoryItemsInBank;
        private List<InventoryItem> _removeInventoryItemsInBank;

        /// <summary>
        /// Inventory contents carry all three operations, like the general item group.
        /// </summary>
        private List<InventoryItem> _insertInventoryItemsInInventory;
        private List<InventoryItem> _updateInventoryItemsInInventory;
        private List<InventoryItem> _removeInventoryItemsInInventory;

        /// <summary>
        /// Chunks are held as a single changed set rather than being split by operation.
        /// </summary>
        private List<Chunk> _changedChunks;

        /// <summary>
        /// Players only have an update list; this class has no insert or remove lists for them.
        /// </summary>
        private List<PlayerEntity> _updatePlayers;

        /// <summary>
        /// Living and dynamic entities each get the full insert, update and remove set.
        /// </summary>
        private List<LivingEntity> _insertLivingEntities;
        private List<LivingEntity> _updateLivingEntities;
        private List<LivingEntity> _removeLivingEntities;

        private List<DynamicEntity> _insertDynamicEntities;
        private List<DynamicEntity> _updateDynamicEntities;
        private List<DynamicEntity> _removeDynamicEntities;

        /// <summary>
        /// Static prefabs and bushes only have insert and remove lists, so a change to one must be
        /// expressed through those lists.
        /// </summary>
        private List<StaticPrefab> _insertStaticPrefabs;
        private List<StaticPrefab> _removeStaticPrefabs;

        private List<Bush> _insertBushes;
        private List<Bush> _removeBushes;

        #region constructor
        /// <summary>
        /// Leaves every list null, so callers assign only the groups they need.
        /// </summary>
        public SaveState() { }
        #endregion

        #region properties
        public string MapName
        {
            get { return _mapName; }
            set { _mapName = value; }
        }

        public string UniverseName
        {
            get { return _universeName; }
            set { _universeName = value; }
        }

        public int TimeMS
        {
            get { return _timeMS; }
            set { _timeMS = value; }
        }

        /// <summary>
        /// Each setter stores the caller's list reference, so later edits the caller makes to that
        /// list are visible through this object as well.
        /// </summary>
        public List<InventoryItem> InsertInventoryItems
        {
            get { return _insertInventoryItems; }
            set { _insertInventoryItems = value; }
        }

        public List<InventoryItem> UpdateInventoryItems
        {
            get { return _updateInventoryItems; }
            set { _updateInventoryItems = value; }
        }

        public List<InventoryItem> RemoveInventoryItems
        {
            get { return _removeInventoryItems; }
            set { _removeInventoryItems = value; }
        }

        public List<InventoryItem> InsertInventoryItemsInBank
        {
            get { return _insertInventoryItemsInBank; }
            set { _insertInventoryItemsInBank = value; }
        }

        public List<InventoryItem> RemoveInventoryItemsInBank
        {
            get { return _removeInventoryItemsInBank; }
            set { _removeInventoryItemsInBank = value; }
        }

        public List<InventoryItem> InsertInventoryItemsInInventory
        {
            get { return _insertInventoryItemsInInventory; }
            set { _insertInventoryItemsInInventory = value; }
        }

        public List<InventoryItem> UpdateInventoryItemsInInventory
        {
            get { return _updateInventoryItemsInInventory; }
            set { _updateInventoryItemsInInventory = value; }
        }

        public List<InventoryItem> RemoveInventoryItemsInInventory
        {
            get { return _removeInventoryItemsInInventory; }
            set { _removeInventoryItemsInInventory = value; }
        }

        public List<Chunk> ChangedChunks
        {
            get { return _changedChunks; }
            set { _changedChunks = value; }
        }

        public List<PlayerEntity> UpdatePlayers
        {
            get { return _updatePlayers; }
            set { _updatePlayers = value; }
        }

        public List<LivingEntity> InsertLivingEntities
        {
            get { return _insertLivingEntities; }
            set { _insertLivingEntities = value; }
        }

        public List<LivingEntity> UpdateLivingEntities
        {
            get { return _updateLivingEntities; }
            set { _updateLivingEntities = value; }
        }

        public List<LivingEntity> RemoveLivingEntities
        {
            get { return _removeLivingEntities; }
            set { _removeLivingEntities = value; }
        }

        public List<DynamicEntity> InsertDynamicEntities
        {
            get { return _insertDynamicEntities; }
            set { _insertDynamicEntities = value; }
        }

        public List<DynamicEntity> UpdateDynamicEntities
        {
            get { return _updateDynamicEntities; }
            set { _updateDynamicEntities = value; }
        }

        public List<DynamicEntity> RemoveDynamicEntities
        {
            get { return _removeDynamicEntities; }
            set { _removeDynamicEntities = value; }
        }

        public List<StaticPrefab> InsertStaticPrefabs
        {
            get { return _insertStaticPrefabs; }
            set { _insertStaticPrefabs = value; }
        }

        public List<StaticPrefab> RemoveStaticPrefabs
        {
            get { return _removeStaticPrefabs; }
            set { _removeStaticPrefabs = value; }
        }

        public List<Bush> InsertBushes
        {
            get { return _insertBushes; }
            set { _insertBushes = value; }
        }

        public List<Bush> RemoveBushes
        {
            get { return _removeBushes; }
            set { _removeBushes = value; }
        }
        #endregion
    }
}
