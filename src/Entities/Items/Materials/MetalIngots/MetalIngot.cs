/*
 * Material items for metal ingots: each concrete ingot passes a sprite name up through Material
 * for its texture bounds, then sets its display name, inventory item type and material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials.MetalIngots
{
    class MetalIngot : Material
    {
        #region constructor
        /// <summary>
        /// Stackability is set here so ingot subclasses only supply identity fields.
        /// </summary>
        public MetalIngot(string spriteName)
            : base(spriteName)
        {
            Stackable = true;
        }
        #endregion
    }

    class TinIngot : MetalIngot
    {
        #region constructor
        public TinIngot()
            : base("ingot_tin")
        {
            Name = "Tin Ingot";
            NewInventoryItemType = InventoryItemType.TIN_INGOT;
            MaterialType = MaterialType2.TIN_INGOT;
        }
        #endregion
    }
}
