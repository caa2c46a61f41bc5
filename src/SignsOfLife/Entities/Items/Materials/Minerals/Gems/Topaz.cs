/*
 * A Gem subtype adding nothing; the constructor hands the item name straight on to Gem.
 */
using System;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class Topaz : Gem
    {
        public Topaz(String itemName)
            : base(itemName)
        {
        }
    }
}
