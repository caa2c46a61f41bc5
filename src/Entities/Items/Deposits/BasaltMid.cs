/*
 * Defines the mid basalt deposit: the Deposit base gets the sprite name and the constructor tags
 * it with its inventory type.
 */
using SpaceGame.Items;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Deposits;
using SignsOfLife;
using Demina;

namespace SpaceGame.Entities.Items.Deposits
{
    class BasaltMid : Deposit
    {
        /// <summary>
        /// This name is public and static, so it can be read without making an instance.
        /// </summary>
        public static string _depositSpriteName = "deposit_basalt_mid";

        public BasaltMid()
            : base(_depositSpriteName)
        {
            NewInventoryItemType = InventoryItemType.DEPOSIT_BASALT_MID;
        }
    }
}
