/*
 * A Gem subtype with no members of its own; its constructor passes the item name to Gem.
 */
using System;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class Saphire : Gem
    {
        public Saphire(String itemName)
            : base(itemName)
        {
        }
    }
}
