/*
 * Defines mushroom-type material items. Fungi looks up its icon bounds from a texture name, and
 * FungiGreyMushroom is a stackable Grey Mushroom in the Fungi category with its own inventory
 * type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities.Items.Materials
{
    class Fungi : InventoryItem
    {
        public Fungi(string name)
            : base(0, 0, ContentHandler.GetItemTextureBounds(name))
        {
        } 
    }


    class FungiGreyMushroom : Fungi
    {

        public FungiGreyMushroom()
            : base("fungi_greymushroom")
        {
            Category = "Fungi";
            Stackable = true;

            Name = "Grey Mushroom";

            NewInventoryItemType = InventoryItemType.FUNGI_GREY_MUSHROOM;
        }

    }

}
