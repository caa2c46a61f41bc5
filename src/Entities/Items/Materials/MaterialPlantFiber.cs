/*
 * Defines the plant fiber material, a stackable Material created with the key "plant_fibers" and
 * tagged PLANT_FIBER for both inventory and material type. Its fuel value is 1, a third of the
 * wood board's 3.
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
    class MaterialPlantFiber : Material
    {
        public MaterialPlantFiber()
            : base("plant_fibers")
        {
            this.Name = "Plant Fiber";
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.PLANT_FIBER;
            this.MaterialType = MaterialType2.PLANT_FIBER;
            this.FuelValue = 1;
        }
    }
}
