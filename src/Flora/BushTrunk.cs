/*
 * Holds one bush trunk's sprite data, world position and flip state, and draws it shifted by the
 * screen position. The constructor turns the flip choice into a SpriteEffects value once, and Draw
 * reuses it. Update has an empty body, and the ID ties the trunk to its bush.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.XML;

namespace SpaceGame.Flora
{
    class BushTrunk
    {
        int _ID;
        BushTrunkData _bushTrunkData;
        Vector2 _position;
        bool _flipped = false;
        SpriteEffects _spriteEffects;

        public BushTrunk(BushTrunkData bushTrunkData, Vector2 position, bool flipped)
        {
            _bushTrunkData = bushTrunkData;
            _flipped = flipped;
            _position = position;

            // A flipped trunk is mirrored horizontally; the chosen effect is stored for every
            // later Draw call.
            if (flipped)
            {
                _spriteEffects = SpriteEffects.FlipHorizontally;
            }
            else
            {
                _spriteEffects = SpriteEffects.None;
            }
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Subtracting screenGameFieldPosition converts world coordinates to screen
            // coordinates, and with origin Vector2.Zero the sprite's top-left corner lands there;
            // position (300,120) with screen (250,100) draws at (50,20).
            spriteBatch.Draw(_bushTrunkData.SpriteSheet, _position - screenGameFieldPosition, _bushTrunkData.SpriteBounds,
                Color.White, 0f, Vector2.Zero, 1f, _spriteEffects, 0f);
        }

        /// <summary>
        /// Key to identify the bush that this BushTrunk belongs to.
        /// </summary>
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// Bottom middle of the trunk. Main point of reference for the trunk.
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public bool Flipped
        {
            get { return _flipped; }
            set { _flipped = value; }
        }

        public BushTrunkData BushTrunkData
        {
            get { return _bushTrunkData; }
            set { _bushTrunkData = value; }
        }
    }
}
