/*
 * Defines the wood board material. It is a Material created with the key "wood_board", marked
 * stackable, tagged WOOD_BOARD and BOARD, and given a fuel value of 3.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
using SpaceGame.Types;
using SpaceGame.Entities.Items.Materials;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialBoard : Material
    {
        public MaterialBoard()
            : base("wood_board")
        {
            this.Stackable = true;
            this.Name = "Wood Board";
            this.NewInventoryItemType = InventoryItemType.WOOD_BOARD;
            this.MaterialType = MaterialType2.BOARD;
            this.FuelValue = 3;
        }
    }
}
