using System;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Particles;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Particles.Gibs
{
	/// <summary>
	/// Collision particle that fades from full to zero alpha over its lifetime and keeps spinning
	/// until its position is frozen.
	/// </summary>
	class Gib : CollisionParticle
	{
		public Gib( Entity emittingEntity, Vector2 position, Vector2 velocity, string particleName, int lifeTime )
			: base( emittingEntity, position, velocity, particleName, lifeTime )
		{
			DoLerpAlpha = true;
			StartAlpha = 1f;
			EndAlpha = 0f;
		}

		public override void Update( GameTime gameTime, Map map )
		{
			base.Update( gameTime, map );

			if( !FrozenPosition )
			{
				// 2.5 full turns (5π rad) per second, scaled by frame time: a 16 ms frame adds
				// about 0.25 rad.
				_rotation += (float)( gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0 * ( Math.PI * 2.0 * 2.5 ) );
			}
		}
	}
}
