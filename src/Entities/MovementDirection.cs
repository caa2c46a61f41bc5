namespace SpaceGame.Entities
{
    /// <summary>
    /// Values of DynamicEntity.Direction: -1 faces and moves left, 1 right.
    /// </summary>
    enum MovementDirection
    {
        Left = -1,
        Right = 1
    }
}
