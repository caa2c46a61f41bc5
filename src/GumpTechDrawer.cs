/*
 * A container that passes its position and the fixed configuration name "Tech Drawers" to
 * Container, with no behaviour of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Utils;

namespace SpaceGame
{
    class GumpTechDrawer : Container
    {
        static string configName = "Tech Drawers";

        public GumpTechDrawer( int posX, int posY )
            :base( posX, posY, configName)
            
        {
        }
    }
}
