/*
 * A deposit item whose sprite Deposit looks up by name in the inventory sprite sheet, tagged with
 * the low basalt deposit inventory type.
 */
namespace SpaceGame.Entities.Items.Deposits
{
    class BasaltLow : Deposit
    {
        public static string _depositSpriteName = "deposit_basalt_low";

        public BasaltLow()
            : base(_depositSpriteName)
        {
            this.NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.DEPOSIT_BASALT_LOW;
        }
    }
}
