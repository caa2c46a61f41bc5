/*
 * Base for ore materials that passes the texture name to Material and sets the materials category
 * and stacking for ores.
 */
using SpaceGame.Entities.Items.Materials;

namespace SignsOfLife.Entities.Items.Materials.Ores
{
    class Ore : Material
    {
        public Ore(string name)
            : base(name)
        {
            Category = "materials";
            Stackable = true;
        }
    }
}
