/*
 * Gems as inventory items in the Gems category. Gem looks up the icon bounds by name, Ruby only
 * passes a name through, and RubyRaw fixes the raw ruby sprite, item type and display name.
 */
using System;
using SignsOfLife;
using SpaceGame;
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class Gem : InventoryItem
    {
        public Gem(String itemName)
            : base(0, 0, ContentHandler.GetItemTextureBounds(itemName))
        {
            Category = "Gems";
        }
    }


    class Ruby : Gem
    {
        public Ruby(String itemName)
            : base(itemName)
        {
        }
    }

    class RubyRaw : Ruby
    {
        public RubyRaw()
            : base("gem_ruby_raw")
        {
            NewInventoryItemType = InventoryItemType.GEM_RUBY_RAW;
            Name = "Raw Ruby";
        }
    }
}
