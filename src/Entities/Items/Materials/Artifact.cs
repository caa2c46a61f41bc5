/*
 * Inventory item drawn from the time_artifact_inactive sprite bounds. It is named Boombox in the
 * Musical Device category and typed ARTIFACT.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class Artifact : InventoryItem
    {
        public Artifact()
            : base(0, 0, ContentHandler.GetItemTextureBounds("time_artifact_inactive"))
        {
            Category = "Musical Device";
            Name = "Boombox";
            NewInventoryItemType = InventoryItemType.ARTIFACT;
        }
      
    }

    
}
