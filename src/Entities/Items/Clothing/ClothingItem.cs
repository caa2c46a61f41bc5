/*
 * Clothing is built exactly like armor: both constructors forward unchanged to ArmorItem, and the
 * four-argument form skips the compiled body texture.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame.Entities.Items.Clothing
{
    class ClothingItem : ArmorItem
    {
        public ClothingItem(Rectangle spriteBounds, string type, string name, bool ignoreThis) :
            base(spriteBounds, type, name, ignoreThis)
        {
        }
        public ClothingItem(Rectangle spriteBounds, string type, string name) :
            base(spriteBounds, type, name)
        {
        }
    }
}
