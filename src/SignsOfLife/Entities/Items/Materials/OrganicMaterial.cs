/*
 * Organic material base that sets Decays to false at construction; subclasses such as
 * MaterialRawBacon then fill in the name, item type and material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Entities.Items.Materials;

namespace SignsOfLife.Entities.Items.Materials
{
    class OrganicMaterial : Material
    {
        #region constructor
        public OrganicMaterial(string name)
            : base(name)
        {
            Decays = false;
        }
        #endregion
    }
}
