/*
 * Rough ruby item: hands its texture name to the Ruby base, then sets its item type and display
 * name.
 */
using SpaceGame.Items;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
    class RubyRough : Ruby
    {
        public RubyRough() : base("gem_ruby_rough")
	    {
            NewInventoryItemType = InventoryItemType.GEM_RUBY_ROUGH;
            Name = "Rough Ruby";
        }
    }
}
