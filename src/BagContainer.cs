/*
 * Container subclass that passes its position and the "Leather Bag" config name to the base
 * constructor.
 */
using SpaceGame.Containers;

namespace SpaceGame
{
    class BagContainer : Container
    {
        private static string configName = "Leather Bag";

        public BagContainer(int posX, int posY) :
            base(posX, posY, configName)
        { }
    }
}
