using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials;
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Materials
{
    /// <summary>
    /// Builds the small battery inventory item from its texture region, with the electrical
    /// category, its display name and its inventory type.
    /// </summary>
    class Battery : InventoryItem
    {
        public Battery() : base(0,0, ContentHandler.GetItemTextureBounds("smallBattery")) {
            Category = "Electrical";
            Name = "Small Battery";
            NewInventoryItemType = InventoryItemType.SMALL_BATTERY;
        }
   }
}
