/*
 * Defines a container placed at a given position whose settings come from the base Container
 * class, looked up by a fixed static configuration name.
 */
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Containers;
namespace SpaceGame.UI.Containers
{
    class TechSmallFootlockerContainer : global::SpaceGame.Containers.Container
    {
        public TechSmallFootlockerContainer(int posX, int posY) : base(posX, posY, configName)
        {

        }

        #region private members


        private static string configName = "Small Tech Footlocker";


        #endregion
    }
}
