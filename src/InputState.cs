/*
 * Input modes: normal play or placing a prefab, with NULL as zero.
 */
namespace SpaceGame
{
    enum InputState
    {
        NULL,
        NORMAL,
        PLACING_PREFAB
    }
}
