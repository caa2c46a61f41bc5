using Microsoft.Xna.Framework;
using SpaceGame.Containers;

namespace SpaceGame.UI
{
    /// <summary>
    /// The earlier crafting window, kept so items whose root container it is are still treated as
    /// held by a top-level window; the HUD no longer creates one.
    /// </summary>
    class oldCraftingWindow : Container
    {
        public oldCraftingWindow(int posX, int posY)
            : base(posX, posY, ContentHandler.GetTexture("Sprites/Gumps/gump_crafting_old"), new Rectangle(0, 0, 432, 314))
        {
        }
    }
}
