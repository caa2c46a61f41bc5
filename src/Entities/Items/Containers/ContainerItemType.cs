/*
 * Names three container kinds: BAG 0, CHEST 1, SATCHEL 2.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Containers
{
    enum ContainerItemType
    {
        BAG, CHEST, SATCHEL
    }
}
