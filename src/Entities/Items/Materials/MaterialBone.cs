using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.NetworkedStuff;
using SpaceGame.Entities.AI;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.NetworkedStuff.MapStuff;
using SpaceGame.Network.Packets;
using SpaceGame.Messages;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
using SpaceGame.Pathfinding;
using SpaceGame.Types;
using SpaceGame.Entities.Items.Materials;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialBone : Material
    {
        public MaterialBone()
            : base("bone")
        {
            this.Name = "Bone";
            // No FuelValue is set here, so it keeps whatever Material defaults to.
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.BONE;
            this.MaterialType = MaterialType2.BONE;
        }
    }
}
