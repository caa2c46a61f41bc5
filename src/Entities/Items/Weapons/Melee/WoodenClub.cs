/*
 * A wooden club weapon. It passes its name, two texture names and an animation name to Club, then
 * sets its inventory type.
 */
using Demina;
using SpaceGame.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Effects;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Melee {
    class WoodenClub : Club {

        public WoodenClub()
            :base("Wooden Club", "club_wood", "club_wood", "club") {

            Name = "Wooden Club";
            NewInventoryItemType = InventoryItemType.WOODEN_CLUB;

        }



    }
}
