/*
 * Dog treat inventory item created at 0,0 from the "dog_treat" texture, filed under the Misc
 * category with the DOG_TREAT type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class DogTreat : InventoryItem
    {
        public DogTreat()
            : base(0, 0, ContentHandler.GetItemTextureBounds("dog_treat"))
        {
            Category = "Misc";
            Name = "Dog Treat";

            NewInventoryItemType = InventoryItemType.DOG_TREAT;
        }
    }
}
