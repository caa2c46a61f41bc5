/*
 * Defines the bone material, a stackable Material created with the key "bone" and tagged BONE for
 * both inventory and material type. It sets no fuel value, so it keeps whatever Material gives by
 * default.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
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
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.BONE;
            this.MaterialType = MaterialType2.BONE;
        }
    }
}
