/*
 * Names two overlay styles stored in a byte: NULL 0 and ORE 1.
 */
namespace SpaceGame.Types
{
    public enum OverlayStyle : byte
    {
        NULL, ORE
    }
}
