/*
 * Defines the wood bolt, an Arrow built with the "bolt_wood" key and tagged WOODEN_BOLT. Its min
 * and max damage are equal, so every hit deals exactly 4.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
using SpaceGame.Types;
using SpaceGame.Prefabs;
using SpaceGame.Particles;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class WoodBolt : Arrow
    {
        /// <summary>
        /// This is static because a constructor's base(...) call cannot read instance fields.
        /// </summary>
        static string _ammoTextureName = "bolt_wood";

        public WoodBolt()
            : base(_ammoTextureName)
        {
            this.Name = "Wood Bolt";
            this.MinDamage = 4f;
            this.MaxDamage = 4f;
            this.NewInventoryItemType = InventoryItemType.WOODEN_BOLT;
        }
    }
}
