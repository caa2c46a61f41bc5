using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Background
{
    /// <summary>
    /// Fire on a tree segment. Damage builds up while something keeps burning the segment and
    /// the segment is burnt through at a damage of 1; once nothing burns it, the fire dies down
    /// and the burning segment is dead.
    /// </summary>
    class BurningTreeSegment
    {
        private static string _texturePath = "SpriteSheets/EffectsSpriteSheet";
        private static string _textureMapPath = "SpriteSheets/EffectsSpriteSheetMap";

        private static string[] _burnNames = { "tileburn_stage1", "tileburn_stage2", "tileburn_stage3", "tileburn_stage4" };

        /// <summary>
        /// Damage per second while burning: two seconds of fire burn a segment through.
        /// </summary>
        private static float BURN_SPEED = 0.5f;
        /// <summary>
        /// Damage lost per second once nothing burns the segment.
        /// </summary>
        private static float COOL_SPEED = 0.5f;

        private static Texture2D _texture;
        private static Rectangle[] _burnBounds;

        public TreeSegment _treeSegment;
        private float _damage;
        private bool _burning;
        private bool _isDead;

        /// <summary>
        /// Set by the map once the segment has been reported burnt through.
        /// </summary>
        public bool _broke = false;

        public BurningTreeSegment(TreeSegment treeSegment)
        {
            _treeSegment = treeSegment;
        }

        public float Damage
        {
            set { _damage = value; }
            get { return _damage; }
        }

        public bool IsDead
        {
            set { _isDead = value; }
            get { return _isDead; }
        }

        /// <summary>
        /// Must be called every tick to keep the fire going; Update clears the flag at the end of
        /// each tick.
        /// </summary>
        public void Burn()
        {
            _burning = true;
        }

        public void Update(GameTime gameTime, Map map)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;

            if (_burning)
            {
                _damage += seconds * BURN_SPEED;
                if (_damage > 1)
                {
                    _damage = 1;
                }
            }
            else if (_damage > 0)
            {
                _damage -= seconds * COOL_SPEED;
                if (_damage <= 0)
                {
                    _damage = 0;
                    _isDead = true;
                }
            }

            _burning = false;
        }

        /// <summary>
        /// Draws in its own additive batch. The four stages each cover a quarter of the damage,
        /// turned with the segment and stretched over it.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            if (_texture == null)
            {
                _texture = ContentHandler.GetTexture(_texturePath);
                _burnBounds = new Rectangle[_burnNames.Length];
                for (int i = 0; i < _burnNames.Length; i++)
                {
                    _burnBounds[i] = ContentHandler.GetCompiledRectangle(_textureMapPath, _burnNames[i]);
                }
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            for (int i = 0; i < _burnBounds.Length; i++)
            {
                float alpha = MathHelper.Clamp(_damage * _burnBounds.Length - i, 0f, 1f);
                Rectangle bounds = _burnBounds[i];
                spriteBatch.Draw(_texture, _treeSegment._position - screenGameFieldPosition, bounds, Color.White * alpha,
                    _treeSegment._rotationRad, new Vector2(bounds.Width / 2f, bounds.Height / 2f),
                    new Vector2((float)_treeSegment._width / bounds.Width, (float)Tree.SEGMENT_HEIGHT / bounds.Height), SpriteEffects.None, 0f);
            }

            spriteBatch.End();
        }
    }
}
