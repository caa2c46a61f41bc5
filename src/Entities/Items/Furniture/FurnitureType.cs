/*
 * Names the single furniture kind, TABLE, whose value is 0.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    enum FurnitureType
    {
        TABLE
    }
}
