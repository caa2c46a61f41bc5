/*
 * Defines the silver ingot, a MetalIngot built with the key "ingot_silver" and tagged SILVER_INGOT
 * for both inventory and material type. Stackability and any other traits are left to MetalIngot.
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

namespace SpaceGame.Entities.Items.Materials.MetalIngots
{
    class SilverIngot : MetalIngot
    {
        public SilverIngot()
            : base("ingot_silver")
        {
            this.Name = "Silver Ingot";
            this.NewInventoryItemType = InventoryItemType.SILVER_INGOT;
            this.MaterialType = Types.MaterialType2.SILVER_INGOT;
        }
    }
}
