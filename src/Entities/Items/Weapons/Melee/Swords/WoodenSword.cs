/*
 * Specialises Sword with the wooden sword's name and textures and the sword collision bone. On
 * equip, it also hides the back arm bones.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Utils;

using SpaceGame.Entities;
using SpaceGame.Particles;
using SpaceGame.Items;
using SpaceGame.Entities.HeldItems;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using ProjectMercury;

namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    class WoodenSword : Sword
    {
        /// <summary>
        /// "Wooden Sword" is both the display name and the key Sword uses to load melee config
        /// data, including the collision points.
        /// </summary>
        public WoodenSword()
            : base("Wooden Sword", "sword_wooden", "sword_wooden", "sword")
        {
            NewInventoryItemType = InventoryItemType.WOODEN_SWORD;
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity); // the player hides primary arms; we want to watch this individual weapon
            // These three hides run after base.Equipped, so they apply on top of whatever the base
            // equip sets up.
            hide("backUpperarm"); // ehhhhhhhhhhhhhhhhhhhhhhhhh
            hide("backForearm");
            hide("backHand");
        }
    }
}
