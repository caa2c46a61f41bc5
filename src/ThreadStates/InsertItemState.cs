/*
 * Pairs a universe name with a list of queued inventory items in one object; the constructor keeps
 * the caller's list reference, not a copy.
 */
using System.Collections.Generic;
using SpaceGame.Items;

namespace SpaceGame.ThreadStates
{
    class InsertItemState
    {
        public string _universeName;
        public List<InventoryItem> _queuedInsertItems;

        public InsertItemState(string universeName, List<InventoryItem> queuedInsertItems)
        {
            this._universeName = universeName;
            this._queuedInsertItems = queuedInsertItems;
        }
    }
}
