/*
 * Bundles a list of InventoryItem and a list of ContainerItem into one object. The constructor
 * stores the given list references, not copies, so changes to those lists show through the public
 * fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.UI;
using SpaceGame.Entities;
using SpaceGame.Maps;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Containers;

namespace SpaceGame.ThreadStates
{
    class InsertItemInContainerState 
    {
        public List<InventoryItem> _queuedInsertItems;
        public List<ContainerItem> _queuedInsertContainerItemInContainer;

        public InsertItemInContainerState(List<InventoryItem> queuedInsertItems, List<ContainerItem> queuedInsertContainerItemInContainer)
        {
            _queuedInsertItems = queuedInsertItems;
            _queuedInsertContainerItemInContainer = queuedInsertContainerItemInContainer;
        }
    }
}
