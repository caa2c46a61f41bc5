/*
 * A single leaf sprite placed at a bush limb tip. It is drawn from shared cluster data with its
 * own scale, rotation and optional horizontal flip, and Jiggle fires a cached leaf particle effect
 * at its position.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using SpaceGame.Particles;
using SpaceGame.XML;

namespace SpaceGame.Flora
{
	class BushLeafCluster
	{
		int _ID;

		BushLeafClusterData _bushLeafClusterData;

		Vector2 _position;
		float _scale;
		bool _flipped;
		/// <summary>
		/// Set only in the constructor, so changing Flipped later does not change how the sprite is
		/// drawn.
		/// </summary>
		SpriteEffects _spriteEffects;
		float _rotation;

		public BushLeafCluster(BushLeafClusterData bushLeafClusterData,
			Vector2 globalLimbTipPosition, float scale, bool flipped, float rotation)
		{
			_bushLeafClusterData = bushLeafClusterData;
			// Kept in game-field coordinates; Draw subtracts the screen position to get screen
			// coordinates.
			_position = globalLimbTipPosition;
			_scale = scale;
			_flipped = flipped;
			_rotation = rotation;

			if (flipped)
			{
				_spriteEffects = SpriteEffects.FlipHorizontally;
			}
			else
			{
				_spriteEffects = SpriteEffects.None;
			}
		}

		/// <summary>
		/// Does nothing; a cluster changes only when its properties are set from outside.
		/// </summary>
		public void Update(GameTime gameTime)
		{

		}

		public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
		{
			// The data's Origin is the pivot for both the rotation and the scale.
			spriteBatch.Draw(_bushLeafClusterData.SpriteSheet, _position - screenGameFieldPosition,
				_bushLeafClusterData.SpriteBounds, Color.White, _rotation, _bushLeafClusterData.Origin, _scale,
				_spriteEffects, 0.0f);
		}

		public void Jiggle()
		{
			// Uses the current Position, so a cluster moved after it was built emits its leaves at
			// the new spot.
			ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/bush_leaves").Trigger(Position);
		}

		public int ID { get { return _ID; } set { _ID = value; } }
		public Vector2 Position { get { return _position; } set { _position = value; } }
		public float Rotation { get { return _rotation; } set { _rotation = value; } }
		public float Scale { get { return _scale; } set { _scale = value; } }
		public bool Flipped { get { return _flipped; } set { _flipped = value; } }
		public BushLeafClusterData BushLeafClusterData { get { return _bushLeafClusterData; } set { _bushLeafClusterData = value; } }
	}
}
