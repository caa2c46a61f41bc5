/*
 * A Gem subclass that passes its item name straight through to Gem.
 */
using System;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class Emerald : Gem
    {
        public Emerald(String itemName)
            : base(itemName)
        { }
    }
}
