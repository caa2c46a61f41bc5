/*
 * Builds an inventory item from a texture region and tags it with the alien corpse inventory type,
 * using the category and name strings set below.
 */
using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials;
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Materials
{
    class AlienCorpse : InventoryItem
    {
        /// <summary>
        /// Both leading base arguments are zero; the texture bounds come from a named item texture.
        /// </summary>
        public AlienCorpse()
            : base(0, 0, ContentHandler.GetItemTextureBounds("alien_clamped_temp"))
        {
            Category = "Musical Device";
            Name = "Boombox";
            NewInventoryItemType = InventoryItemType.ALIEN_CORPSE;
        }
    }
}
