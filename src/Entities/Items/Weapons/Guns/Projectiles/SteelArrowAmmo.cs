/*
 * Defines the steel arrow: an Arrow drawn with the arrow_steel texture, with fixed damage of 4
 * (minimum equal to maximum) and the STEEL_ARROW inventory type used when it is saved.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles {
    class SteelArrowAmmo : Arrow {

        private static string _ammoTextureName = "arrow_steel";

        public SteelArrowAmmo() : base(_ammoTextureName) {
            Name = "Steel Arrow";
            MinDamage = 4.0f;
            MaxDamage = 4.0f;

            //Set inventory type
            NewInventoryItemType = InventoryItemType.STEEL_ARROW;
        }
    }
}
