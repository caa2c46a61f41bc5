/*
 * Declares a RiggedEntity subclass whose constructor only forwards 0, 0, 32 and 5 to the base,
 * adding no behavior.
 */
using SpaceGame.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Data.SQLite;
using Lidgren.Network;
using SpaceGame.Crafting;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Consumables.Potions;

namespace SpaceGame.Entities.Items.Consumables.Potions
{
    class SpikeTrap : RiggedEntity
    {
        public SpikeTrap()
            : base(0, 0, 32, 5)
        {
        }
    }
}
