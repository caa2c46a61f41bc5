/*
 * Defines a potion item that passes its texture key to the potion base and sets its display name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Consumables.Potions {
    class HealPotion : Potion {

        private static string _textureName = "potion_normal_health";

        public HealPotion()
            : base(_textureName)
        {
            Name = "heal potion";
        }
    }
}
