using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Background
{
    /// <summary>
    /// A plant that a chunk keeps in its growing plants: it grows on its own as time passes, is
    /// made of segments that tools hit, and is saved in the chunk's data. A chunk drops it once
    /// _isDead is set.
    /// </summary>
    abstract class GrowingPlant
    {
        public int _Id;
        /// <summary>
        /// Middle of the plant's foot, on the top of the ground tile it stands on.
        /// </summary>
        public Vector2 _baseCenter;
        public Map _map;
        public bool _isDead;

        public GrowingPlant()
        {
        }

        public GrowingPlant(Map map)
        {
            _map = map;
        }

        public abstract void Update(GameTime gameTime);

        public abstract void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition);

        public abstract void Serialize(BinaryWriter writer);

        /// <summary>
        /// Quick test against the plant's whole extent, before looking for its segments.
        /// </summary>
        public abstract bool IsPointColliding(Vector2 point);

        /// <summary>
        /// The first segment at the point, or null.
        /// </summary>
        public abstract TreeSegment GetSegmentAt(Vector2 point);

        public abstract List<TreeSegment> GetSegmentsAt(Vector2 point);

        /// <summary>
        /// Takes the whole plant away, as when the ground under it goes; with dropItems the server
        /// drops what the plant is made of.
        /// </summary>
        public abstract void Destroy(bool dropItems);
    }
}
