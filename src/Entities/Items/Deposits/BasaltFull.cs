/*
 * A full basalt deposit item: the base Deposit gets its sprite name, and the instance is tagged
 * with its inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Deposits {
    class BasaltFull : Deposit {
        public static string _depositSpriteName = "deposit_basalt_full";

        public BasaltFull() : base(_depositSpriteName) {
            NewInventoryItemType = InventoryItemType.DEPOSIT_BASALT_FULL;
        }
    }
}
