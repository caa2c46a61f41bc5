/*
 * Defines the refined ruby, passing its texture name to the Ruby base and setting its inventory
 * type and name.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class RubyRefined : Ruby
    {
        public RubyRefined()
            : base("gem_ruby_refined") {
            NewInventoryItemType = InventoryItemType.GEM_RUBY_REFINED;
            Name = "Refined Ruby";
        }
    }
}
