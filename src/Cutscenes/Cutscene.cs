/*
 * Base class for cutscenes, where every member is an empty virtual. A subclass overrides only the
 * phases it needs. CS_Intro sets itself up in Start, which must come before Update. It also uses
 * the three draw hooks: below the background, on the entity layer, and over the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Utils;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Particles;
using ProjectMercury;
using SpaceGame.Entities.Enemies;
using SpaceGame.Items;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities.Vehicles;

namespace SpaceGame.Cutscenes
{
    class Cutscene
    {
        public Cutscene()
        {

        }

        public virtual void Start()
        {

        }

        public virtual void Update(GameTime gameTime)
        {

        }

        public virtual void DrawBelowBackground(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {

        }

        public virtual void DrawEntities(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {

        }

        public virtual void DrawScreenOver(SpriteBatch spriteBatch)
        {

        }


    }
}
