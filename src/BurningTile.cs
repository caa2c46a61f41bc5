/*
 * Tracks the heat damage on one map tile. Burn arms the tile with a speed multiplier, a power and
 * a density. Update then grows the damage while the tile is armed; otherwise it decays the damage
 * at 8 per second until it reaches zero and marks the tile dead. Update also caps the damage by a
 * limit derived from power and density, and lights the tile in proportion to the damage. Because
 * Update clears the armed flag at its end, Burn must be called again before every Update to keep
 * the tile burning. Draw layers four burn-stage sprites additively, and each stage fades in over
 * one unit of damage.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;

namespace SpaceGame {
    class BurningTile {

        private static string _texturePath = "SpriteSheets/EffectsSpriteSheet";
        private static string _textureMapPath = "SpriteSheets/EffectsSpriteSheetMap";

        private static string _burn1Name = "tileburn_stage1";
        private static string _burn2Name = "tileburn_stage2";
        private static string _burn3Name = "tileburn_stage3";
        private static string _burn4Name = "tileburn_stage4";

        private IntPoint _tile;
        /// <summary>
        /// Damage stays between 0 and at most 4, because Update clamps it to maxDamage. It drives
        /// both the light radius and the stage alphas in Draw.
        /// </summary>
        private float _damage;
        private bool _burning;
        private bool _isDead;

        private float _curSpeedMultiplier;
        private int _curDensity;
        private float _curPower;

        //Graphics
        private Texture2D _texture;

        private Rectangle _burn1Bounds;
        private Rectangle _burn2Bounds;
        private Rectangle _burn3Bounds;
        private Rectangle _burn4Bounds;

        public bool _broke = false;

        /// <summary>
        /// The density is stored now, but _curPower stays 0 until Burn is called, so an Update
        /// before any Burn computes a heat multiplier of 0. The texture and the four stage
        /// rectangles are looked up once per instance.
        /// </summary>
        public BurningTile(int tileX, int tileY, int tileDensity) {
            _tile = new IntPoint(tileX, tileY);
            _curDensity = tileDensity;

            _texture = ContentHandler.GetTexture(_texturePath);

            _burn1Bounds = ContentHandler.GetCompiledRectangle(_textureMapPath, _burn1Name);
            _burn2Bounds = ContentHandler.GetCompiledRectangle(_textureMapPath, _burn2Name);
            _burn3Bounds = ContentHandler.GetCompiledRectangle(_textureMapPath, _burn3Name);
            _burn4Bounds = ContentHandler.GetCompiledRectangle(_textureMapPath, _burn4Name);

        }


        public int TileX { 
            set { _tile.X = value; } 
            get { return _tile.X; } 
        }
        public int TileY { 
            set { _tile.Y = value; } 
            get { return _tile.Y; } 
        }
        public float Damage { 
            set { _damage = value; } 
            get { return _damage; }
        }

        public bool IsDead { 
            set { _isDead = value; } 
            get { return _isDead; } 
        }

        public void Burn(float speedMultiplier, float power, int density) {
            _burning = true;
            _curSpeedMultiplier = speedMultiplier;
            _curDensity = density;
            _curPower = power;
        }

        public void Update(GameTime gameTime, Map map) {
            if (Map._coloredLighting) {
                // The light is centred on the tile using 32-pixel tiles, and its radius is 1.5
                // times the damage, so full damage of 4 gives a radius of 6.
                map.WuColoredLightRadiusDynamic(new Vector2((TileX * 32 + 16), (TileY * 32) + 16), Damage * 1.5f, Color.Red);
            }
            else {
                map.WuLightRadiusDynamic(new Vector2((TileX * 32 + 16), (TileY * 32) + 16), Damage * 1.5f);
            }

            // Hotter sources burn faster against denser tiles. For example, power 30 against
            // density 5 gives 6, and any ratio above 10 is held at 10.
            float heatMultipier = _curPower / (float)_curDensity;

            if (heatMultipier > 10) {
                heatMultipier = 10;
            }

            float maxDamage = 4;

            // _curDensity / 4 is integer division. With density 40 and power 5, 10 > 5, so
            // maxDamage = 5 / 10 * 4 = 2. With density 3 the quotient is 0, and the cap stays at 4
            // for any non-negative power.
            if ((_curDensity / 4) > _curPower) {
                //Determine if it's maxed out or not
                maxDamage = _curPower / (_curDensity / 4) * 4;
            }

            if (_burning) {
                //Linear growth
                Damage = Damage + ((gameTime.ElapsedGameTime.Milliseconds / 1000f) * _curSpeedMultiplier * heatMultipier); //per second
            }
            else {
                if (_damage > 0) {
                    // Decay runs at 8 per second, so full damage of 4 clears in half a second. The
                    // tile is marked dead only when positive damage drops to zero; a tile that
                    // never gained damage is never marked dead here.
                    _damage -= (gameTime.ElapsedGameTime.Milliseconds / 1000f) * 8; //per second

                    if (_damage <= 0) {
                        _damage = 0;
                        _isDead = true;
                    }
                }
            }

            // The cap is applied after either branch, so a Burn call with a lower power or higher
            // density pulls existing damage down to the new cap at once.
            if (Damage > maxDamage) {
                Damage = maxDamage;
            }
       
            //Reset
            _burning = false;
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition) {
            // Converts the tile centre from world to screen space using the map's tile size.
            Vector2 pos = new Vector2((TileX * Map.TILE_WIDTH + (Map.TILE_WIDTH / 2)) - screenGameFieldPosition.X, (TileY * Map.TILE_HEIGHT + (Map.TILE_HEIGHT / 2)) - screenGameFieldPosition.Y);

            // Each tile opens and closes its own additive batch, so the caller must not have a
            // batch open when calling Draw.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            // Each stage alpha is the damage minus the stage index, clamped to 0..1. For example,
            // damage 2.5 gives 1, 1, 0.5 and 0 for stages one to four.
            float burn1A = Damage;
            float burn2A = Damage - 1;
            float burn3A = Damage - 2;
            float burn4A = Damage - 3;

            if (burn1A < 0) { burn1A = 0; }
            if (burn2A < 0) { burn2A = 0; }
            if (burn3A < 0) { burn3A = 0; }
            if (burn4A < 0) { burn4A = 0; }

            if (burn1A > 1) { burn1A = 1; }
            if (burn2A > 1) { burn2A = 1; }
            if (burn3A > 1) { burn3A = 1; }
            if (burn4A > 1) { burn4A = 1; }

            Color c = Color.White;

            // A fully shown stage gets alpha 128 and a half-shown one gets 64.
            byte alphaAttribute = 128;

            // Each sprite is offset by half its bounds so all four stages share the tile centre.
            c.A = (byte)(burn1A * alphaAttribute); spriteBatch.Draw(_texture, new Vector2(pos.X - (_burn1Bounds.Width / 2), pos.Y - (_burn1Bounds.Height / 2)), _burn1Bounds, c);
            c.A = (byte)(burn2A * alphaAttribute); spriteBatch.Draw(_texture, new Vector2(pos.X - (_burn2Bounds.Width / 2), pos.Y - (_burn2Bounds.Height / 2)), _burn2Bounds, c);
            c.A = (byte)(burn3A * alphaAttribute); spriteBatch.Draw(_texture, new Vector2(pos.X - (_burn3Bounds.Width / 2), pos.Y - (_burn3Bounds.Height / 2)), _burn3Bounds, c);
            c.A = (byte)(burn4A * alphaAttribute); spriteBatch.Draw(_texture, new Vector2(pos.X - (_burn4Bounds.Width / 2), pos.Y - (_burn4Bounds.Height / 2)), _burn4Bounds, c);

            spriteBatch.End();
        }


    }
}
