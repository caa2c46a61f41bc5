using SpaceGame.Containers;

namespace SpaceGame
{
    /// <summary>
    /// Container built from the "Leather Satchel" config.
    /// </summary>
    class SatchelContainer : Container
    {
        private static string configName = "Leather Satchel";

        public SatchelContainer(int posX, int posY) :
            base(posX, posY, configName)
        { }
    }
}
