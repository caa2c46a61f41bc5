using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Weapons.Melee.Picks
{
    /// <summary>
    /// A tool for quckly breaking rock to pick up stones.
    /// </summary>
    class GemPick : Pick
    {        
        public GemPick()
            : base("Gem Pick", "pick_gem", "gem_pickaxe", "pick")
        {
            Name = "Gem Pick";
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.GEM_PICK;
        }
    }
}
