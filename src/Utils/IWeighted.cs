/*
 * Requires implementers to expose an integer Weight that can be both read and set.
 */
namespace SpaceGame.Utils
{
    public interface IWeighted
    {
        int Weight { get; set; }
    }
}
