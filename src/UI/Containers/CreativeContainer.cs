using System;
using SpaceGame.Containers;
using SpaceGame.Entities.Items;
using SpaceGame.Items;

namespace SpaceGame.UI.Containers
{
    /// <summary>
    /// Container built from the "Creative" config that holds one new item of every item type that
    /// has a class, laid out at random, for taking whatever the player wants.
    /// </summary>
    class CreativeContainer : Container
    {
        private static string configName = "Creative";

        public CreativeContainer() :
            base(20, 90, configName)
        {
            foreach (InventoryItemType itemType in Enum.GetValues(typeof(InventoryItemType)))
            {
                // Types without a class give null and are left out.
                InventoryItem item = InventoryItemHandler.GetNewItemByItemType(itemType);
                if (item != null)
                {
                    AddItemRandom(item);
                }
            }
        }
    }
}
