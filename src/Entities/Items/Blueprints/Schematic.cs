/*
 * An empty item type with only a parameterless constructor and no state.
 */
using SpaceGame.Entities;

namespace SpaceGame.Entities.Items.Blueprints
{
    class Schematic
    {
        public Schematic()
        {
        }

    }
}
