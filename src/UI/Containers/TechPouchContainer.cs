/*
 * Container subclass that passes its position and the "Tech Pouch" config name to the base
 * constructor.
 */
using SpaceGame.Containers;

namespace SpaceGame.UI.Containers
{
    class TechPouchContainer : Container
    {
        private static string configName = "Tech Pouch";

        public TechPouchContainer(int posX, int posY) :
            base(posX, posY, configName)
        { }
    }
}
