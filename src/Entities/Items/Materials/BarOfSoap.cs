/*
 * Stackable cleaning-product inventory item, built from the barOfSoap texture bounds at position
 * zero.
 */
using Demina;
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    internal class BarOfSoap : InventoryItem
    {
        public BarOfSoap() : base(0, 0, ContentHandler.GetItemTextureBounds("barOfSoap"))
        {
            Category = "Cleaning Product";
            Stackable = true;
            Name = "Bar of Soap";
            NewInventoryItemType = InventoryItemType.BAR_OF_SOAP;
        }
    }
}
