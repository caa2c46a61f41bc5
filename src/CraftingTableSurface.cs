/*
 * Keeps the hammer and saw slots of the crafting table's WorkTable in step with what sits on this
 * container. Adding or moving an item first runs the base container logic, then CheckAddTool.
 * CheckAddTool stores a hammer or saw in the matching slot of the WorkTable returned by
 * GetPhysicalItem and hands that tool this surface's _map and _curChunk. Removing an item runs the
 * base removal first and then clears the matching WorkTable slot. Items of any other type change
 * no slot.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Items;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Crafting;
using SpaceGame.Types;
using SpaceGame.Containers;
using SpaceGame.Utils;
using SpaceGame.Particles;
using SpaceGame.Entities.Items.Materials.MetalIngots;

namespace SpaceGame 
{
	class CraftingTableSurface : Container
	{
		/// <summary>
		/// Copied onto each hammer or saw placed here, so these should be assigned before tools are
		/// added.
		/// </summary>
		public Map _map;
		public Chunk _curChunk;

		static private string configName = "Crafting Table Surface";
		
		public CraftingTableSurface ( int posX, int posY ) : base( posX, posY, configName )
		{	

		}		

		/// <summary>
		/// Moving an item re-registers it as well, so a hammer dragged to another cell keeps its
		/// WorkTable slot.
		/// </summary>
		public override void moveItem( InventoryItem item, int localX, int localY )
		{
			base.moveItem( item, localX, localY );

            CheckAddTool(item);	
		}

        public override void AddItem(InventoryItem item)
        {
            base.AddItem(item);

            CheckAddTool(item);	
        }

        public override void RemoveItem(InventoryItem item)
        {
            base.RemoveItem(item);

            // Only hammer and saw types touch the table; a null item or any other type leaves both
            // slots unchanged.
            if (item != null)
            {
                WorkTable tempWorkTable = GetPhysicalItem() as WorkTable;

                switch (item.NewInventoryItemType)
                {
                    case (InventoryItemType.TOOL_HAMMER):
                        tempWorkTable._hammerItem = null;
                        break;
                    case (InventoryItemType.TOOL_SAW):
                        tempWorkTable._sawItem = null;
                        break;
                }
            }
        }

        public InventoryItem _hammerItem;
        public InventoryItem _sawItem;

        public void CheckAddTool(InventoryItem item)
        {
            if (item != null)
            {
                WorkTable tempWorkTable = GetPhysicalItem() as WorkTable;
                InventoryItem tempInventoryItem = null;
                if (item.NewInventoryItemType == InventoryItemType.TOOL_HAMMER)
                {
                    // The chained assignment fills the table slot and keeps the item in
                    // tempInventoryItem, so the map and chunk step below is written once for
                    // either tool.
                    tempInventoryItem = tempWorkTable._hammerItem = item;
                }

                else if (item.NewInventoryItemType == InventoryItemType.TOOL_SAW)
                {
                    tempInventoryItem = tempWorkTable._sawItem = item;
                }

                // Still null here means the item was neither a hammer nor a saw.
                if( tempInventoryItem != null)
                {
                    tempInventoryItem._map = _map;
                    tempInventoryItem.CurChunk = _curChunk;
                }
            }		
        }



		
    }
}
