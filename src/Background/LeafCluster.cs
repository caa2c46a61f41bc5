/*
 * Holds one leaf sprite placed in world space and draws it relative to the camera position,
 * optionally mirrored horizontally. It also keeps the tree limb it was created with, which
 * GetAttachedLimb returns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Items;

namespace SpaceGame.Background
{
	class LeafCluster
	{
		/// <summary>
		/// Shared and mutable by all clusters, so changing it resizes every cluster at its next
		/// draw; a cluster with scale 1.0 draws at 0.65.
		/// </summary>
		public static float SCALE_OFFSET = 0.65f;

		public Texture2D _texture;
		public Rectangle _leafClusterBound;
		public bool _isFlipped;
		public Vector2 _centerLocation;
		public float _rotation;
		public float _scale;
		public TreeLimb _attachedLimb;
		public int _attachedLimbId;

		public LeafCluster( Texture2D texture, Rectangle leafClusterBound, bool isFlipped, Vector2 centerLocation, float rotation, float scale, TreeLimb attachedLimb )
		{
			_texture = texture;
			_leafClusterBound = leafClusterBound;
			_isFlipped = isFlipped;
			_centerLocation = centerLocation;
			_rotation = rotation;
			_scale = scale;
			_attachedLimb = attachedLimb;
		}

		public void Draw( SpriteBatch spriteBatch, Vector2 screenGameFieldPosition )
		{
			// The two branches differ only in SpriteEffects. Mirroring happens around the origin,
			// which is the bound's center, so a flipped cluster stays in place.
			if ( _isFlipped )
			{
				// The origin uses integer division, so a 33-pixel-wide bound gets origin X 16, not
				// 16.5.
				spriteBatch.Draw(	_texture,
									new Vector2( _centerLocation.X - screenGameFieldPosition.X, _centerLocation.Y - screenGameFieldPosition.Y ),
									_leafClusterBound,
									Color.White,
									_rotation,
									new Vector2( _leafClusterBound.Width / 2, _leafClusterBound.Height / 2 ),
									_scale * SCALE_OFFSET,
									SpriteEffects.FlipHorizontally,
									0f );
			}
			else
			{
				spriteBatch.Draw( _texture,
									new Vector2( _centerLocation.X - screenGameFieldPosition.X, _centerLocation.Y - screenGameFieldPosition.Y ),
									_leafClusterBound,
									Color.White,
									_rotation,
									new Vector2( _leafClusterBound.Width / 2, _leafClusterBound.Height / 2 ),
									_scale * SCALE_OFFSET,
									SpriteEffects.None,
									0f );
			}
		}

		public TreeLimb GetAttachedLimb()
		{
			return _attachedLimb;
		}
	}
}
