using SpaceGame.Containers;

namespace SpaceGame.UI.Containers
{
    /// <summary>
    /// The player's bank (SpaceGame._bank): a container built from the "Cargo Hold" config, kept
    /// with the player rather than with a world.
    /// </summary>
    class CargoHoldContainer : Container
    {
        private static string configName = "Cargo Hold";

        public CargoHoldContainer(int posX, int posY) :
            base(posX, posY, configName)
        { }
    }
}
