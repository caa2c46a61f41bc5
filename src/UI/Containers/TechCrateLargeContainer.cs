/*
 * A container window whose configuration is looked up by the name "Large Tech Crate"; it adds no
 * behavior beyond its base class.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Audio;
using SpaceGame.Utils;
using SpaceGame.Types;

namespace SpaceGame.UI.Containers
{
    class TechCrateLargeContainer : Container
    {
        private static string configName = "Large Tech Crate";

        public TechCrateLargeContainer( int posX, int posY )
            : base( posX, posY, configName )
        {
        }
    }
}
