/*
 * Iron greatsword that passes its name and greatsword_iron for the three base keys, then sets its
 * name and type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    class IronGreatSword : GreatSword
    {
        static string _itemName = "Iron Greatsword";
        public IronGreatSword()
            : base(_itemName, "greatsword_iron", "greatsword_iron", "greatsword_iron")
        {
            Name = _itemName;
            NewInventoryItemType = InventoryItemType.IRON_GREATSWORD;
            
        }
    }
}
