namespace SpaceGame.Entities.Items.Weapons.Melee.Picks
{
    /// <summary>
    /// A tool for quckly breaking rock to pick up stones.
    /// </summary>
    class GoldPick : Pick
    {
        public GoldPick()
            : base("Gold Pick", "pick_gold", "gold_pickaxe", "pick")
        {
            Name = "Gold Pick";
            // This must differ from other picks so inventory can tell the gold pick apart.
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.GOLD_PICK;
        }
    }
}
