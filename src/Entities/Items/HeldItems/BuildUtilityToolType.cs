/*
 * Names build tools: NULL is 0, the default, and SELECT_UTILITY_TOOL is 1.
 */
using SpaceGame.Entities.HeldItems;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.HeldItems
{
    enum BuildUtilityToolType
    {
        NULL, SELECT_UTILITY_TOOL
    }
}
