/*
 * Defines a container whose settings come from a shared configuration name handed to the base
 * Container along with its position; the constructor adds nothing of its own.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items;
using SpaceGame.UI;
using SpaceGame.Entities.Items.HeldItems;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons;
using SpaceGame.Entities.Items.HeldItems.Guns;

namespace SpaceGame
{
    class ChestContainer : Containers.Container
    {

        /// <summary>
        /// Static, so every chest of this class looks up the same configuration entry.
        /// </summary>
        private static String configName = "Gold Footlocker";

        public ChestContainer(int posX, int posY)
            : base(posX, posY, configName)
        {

        }

    }
}
