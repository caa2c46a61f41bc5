/*
 * Dynamic entity kinds; SpikeTrap is the only one, at zero.
 */
namespace SpaceGame.Entities
{
    enum DynamicEntityType
    {
        SpikeTrap
    }
}
