/*
 * Base for material items: fetches sprite bounds by name, starts at the origin, and files under
 * "materials".
 */
using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials.MetalIngots;

namespace SpaceGame.Entities.Items.Materials
{
    class Material : InventoryItem
    {
        public Material(string name)
            : base(0f, 0f, ContentHandler.GetItemTextureBounds(name))
        {
            Category = "materials";
        }
    }
}
