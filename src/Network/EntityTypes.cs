/*
 * Names network entity kinds; PLAYER_ENTITY, the only member, is 0.
 */
namespace SpaceGame.Network
{
    enum EntityTypes
    {
        PLAYER_ENTITY
    }
}
