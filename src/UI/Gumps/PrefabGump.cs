/*
 * A container window built from a whole gump texture, with empty mouse hooks and CanDropAt
 * returning false, all for subclasses to override.
 */
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI.Gumps
{
    class PrefabGump : global::SpaceGame.Containers.Container
    {
        public PrefabGump(int posX, int posY, Texture2D gumpTexture)
            : base (posX, posY, gumpTexture, gumpTexture.Bounds)
        {
        }
        public virtual bool CanDropAt(float mouseX, float mouseY)
        {
            return false;
        }

        public virtual void MouseDown(float localMouseX, float localMouseY)
        {

        }

        public virtual void MouseUp(float localMouseX, float localMouseY)
        {

        }
    }
}
