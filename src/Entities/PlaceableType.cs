/*
 * Names the single placeable kind, TORCH, whose value is 0.
 */
namespace SpaceGame.Entities
{
    enum PlaceableType
    {
        TORCH
    }
}
