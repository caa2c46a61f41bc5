/*
 * Elevator entity on DynamicEntity, built with all four base constructor values zero; its Update
 * changes no state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace SpaceGame.Entities
{
  class Elevator : DynamicEntity
  {
    public Elevator() : base(0, 0, 0, 0)
    {

    }

    public override void Update(GameTime gameTime, Map map)
    {
      Vector2 mapPos = new Vector2(X, Y);
      Vector2 pos = Pos;
    }
  }
}
