/*
 * Projectile that flies straight along its firing rotation, deals a fixed 10 damage, dies on
 * ground contact and is drawn stretched along its path. Once dead it neither updates nor draws.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Mobs;
using SpaceGame.Utils;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Types;

namespace SpaceGame.Entities
{
	class Round_9mm : Projectile
	{
		public Round_9mm ( float x, float y, int width, int height, float rotation, DynamicEntity owner )
			: base( x, y, width, height, owner )
		{
			_speed = 40;
			// The rotation in radians is converted to degrees and shifted by -90 before becoming a
			// direction vector. That vector is scaled by _speed and added to any starting
			// velocity.
			Vector2 angle = GeomUtils.angleDegToVector( GeomUtils.RadianToDegree( rotation ) - 90 );
			Velocity = Velocity + angle * _speed;

			Name = "Round 9mm";
			this.ProjectileType = ProjectileType.ROUND_9MM;
			this.MinDamage = 10;
			this.MaxDamage = 10;
		}
		
		public override void Update( Map map, GameTime gameTime )
		{
			if( !IsDead )
				base.Update ( map, gameTime );
		}		
		protected override void hitGround()
		{
			// Hitting ground marks the round dead; Update and Draw both check IsDead and stop.
			_isColliding = true;
			IsDead = true;			
		}

		public override void Draw( SpriteBatch spriteBatch, Vector2 screenGameFieldPosition )
		{
			if( !IsDead )
			{
				float entityLoopOffsetX = _map.DetermineEntityLoopOffsetX( this );

				// The Atan2 rotation of the velocity aligns the sprite with its flight. An X scale
				// of _speed / Width stretches the 5 px source along the path.
				spriteBatch.Draw( Graphics._entitySpriteSheet, new Vector2( entityLoopOffsetX + X - screenGameFieldPosition.X, Y - screenGameFieldPosition.Y ),
					new Rectangle( 0, 166, 5, 5 ), Color.White, -(float)Math.Atan2( _vel.X, _vel.Y ) - 1.5707f, new Vector2( Width, Height / 2f ), new Vector2( _speed/Width, .75f ), SpriteEffects.None, 0 );
			}
		}
	}
}
