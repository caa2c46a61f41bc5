/*
 * Lets the local player mark a rectangle of tiles. A primary click records the tile under the
 * mouse as one corner and a secondary click records the other, and CalculateBounds turns the two
 * into top-left and bottom-right selection corners. DrawEffect then outlines the selected tiles
 * with four stretched red laser sprites in an additive batch and labels the clicked tiles "L" and
 * "R". Hold animation, per-frame update and held-item drawing are empty, so the tool acts only
 * through clicks and the effect pass.
 */
using System;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.HeldItems.BuildUtilityTools {
    class SelectUtilityTool : BuildUtilityTool {
        private static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
        private static string _itemTextureName = "an_thing";

        private static string _effectTexturePath = "SpriteSheets/EffectsSpriteSheet";
        private static string _effectTextureMapPath = "SpriteSheets/EffectsSpriteSheetMap";

        private static string _laserName = "laser";
        /// <summary>
        /// Shared by all instances; LoadContent trims one pixel from its top and bottom.
        /// </summary>
        private static Rectangle _laserBounds;

        private Texture2D _effectsTexture;

        /// <summary>
        /// Raw clicked tiles, kept as clicked; each is null until its button is first used.
        /// </summary>
        private IntPoint _startPoint;
        private IntPoint _endPoint;

        /// <summary>
        /// Normalised corners: _startSelection holds the smaller X and Y and _endSelection the
        /// larger, both as inclusive tile coordinates.
        /// </summary>
        public IntPoint _startSelection;
        public IntPoint _endSelection;

        public SelectUtilityTool()
            : base(0, 0, ContentHandler.GetCompiledRectangle(_textureMapPath, _itemTextureName)) {
            BuildUtilityToolType = BuildUtilityToolType.SELECT_UTILITY_TOOL;
            Name = "Select Utility Tool";
            Description = "Left click to place the first point, Right click to place the second point. Thats it so far.";

            NewInventoryItemType = InventoryItemType.SELECT_UTILITY_TOOL;
        }

        protected override void LoadContent() {
            base.LoadContent();
            _laserBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, _laserName);
            _laserBounds.Y += 1;
            _laserBounds.Height -= 2;
            _effectsTexture = ContentHandler.GetTexture(_effectTexturePath);
        }

        public override void PlayHoldAnimation() {
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity) {
        }

        public override void DrawHolding(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 drawPosition, bool isFlipped, AnimationPlayer holdAnimationPlayer, PlayerEntity playerEntity, Texture2D manCompiledTexture) {
        }

        /// <summary>
        /// Only the local player's clicks count; the tile is found from the screen offset plus the
        /// mouse position, so it is in world coordinates.
        /// </summary>
        public override void PrimaryAttackStart(PlayerEntity playerEntity) {
            if(playerEntity != SpaceGame._playerEntity) {
                return;
            }
            base.PrimaryAttackStart(playerEntity);
            IntPoint tileLoc = SpaceGame._playerEntity._map.GetTileLocAtPoint(SpaceGame._playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X, SpaceGame._playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);
            _startPoint = tileLoc;
            CalculateBounds();
        }

        public override void SecondaryAttackStart(PlayerEntity playerEntity) {
            if(playerEntity != SpaceGame._playerEntity) {
                return;
            }
            base.PrimaryAttackStart(playerEntity);
            IntPoint tileLoc = SpaceGame._playerEntity._map.GetTileLocAtPoint(SpaceGame._playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X, SpaceGame._playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);
            _endPoint = tileLoc;
            CalculateBounds();
        }

        /// <summary>
        /// Needs at least one of the two points to be set; with only one set, both corners become
        /// copies of it. With both set, it updates the existing corner objects in place, which
        /// exist because the first click already created them. Example: start (5,2) and end (3,7)
        /// give _startSelection (3,2) and _endSelection (5,7).
        /// </summary>
        private void CalculateBounds() {
            if(_startPoint != null && _endPoint == null) {
                _startSelection = new IntPoint(_startPoint.X, _startPoint.Y);
                _endSelection = new IntPoint(_startPoint.X, _startPoint.Y);
                return;
            } else if(_endPoint != null && _startPoint == null) {
                _startSelection = new IntPoint(_endPoint.X, _endPoint.Y);
                _endSelection = new IntPoint(_endPoint.X, _endPoint.Y);
                return;
            }
            if(_endPoint.X >= _startPoint.X) {
                _startSelection.X = _startPoint.X;
                _endSelection.X = _endPoint.X;
            } else {
                _startSelection.X = _endPoint.X;
                _endSelection.X = _startPoint.X;
            }
            if(_endPoint.Y >= _startPoint.Y) {
                _startSelection.Y = _startPoint.Y;
                _endSelection.Y = _endPoint.Y;
            } else {
                _startSelection.Y = _endPoint.Y;
                _endSelection.Y = _startPoint.Y;
            }
        }

        /// <summary>
        /// Draws one laser segment between two world-pixel points. The sprite's origin is its top
        /// centre, placed at startPoint and rotated by the angle getAimAngleRad returns. Its Y
        /// scale is the distance divided by the sprite height, so the sprite's height stretches
        /// over the full length.
        /// </summary>
        public void DrawLaserLine(SpriteBatch _spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint) {
            float distance = Vector2.Distance(startPoint, endPoint);

            float rad = GeomUtils.getAimAngleRad(endPoint.X, endPoint.Y, startPoint.X, startPoint.Y);
            _spriteBatch.Draw(_effectsTexture,
                new Vector2(startPoint.X - screenGameFieldPosition.X,
                            startPoint.Y - screenGameFieldPosition.Y),
                            _laserBounds,
                            Color.Red,
                            rad,
                            new Vector2(_laserBounds.Width / 2, 0),
                            new Vector2(1, distance / _laserBounds.Height),
                            SpriteEffects.None,
                            0);
        }

        public override void DrawEffect(SpriteBatch _spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity) {
            // Nothing is drawn until a selection exists.
            if(_startSelection == null || _endSelection == null) {
                return;
            }
            // The box runs from the top-left of the first tile to the bottom-right of the last, so
            // the extra tile width and height make it include the end tile; tiles 3 to 5 give X
            // from 3*TILE_WIDTH to 6*TILE_WIDTH.
            IntPoint diff = new IntPoint(Math.Abs(_startSelection.X - _endSelection.X), Math.Abs(_startSelection.Y - _endSelection.Y));
            Vector2 topLeftPoint = new Vector2(_startSelection.X * Map.TILE_WIDTH, _startSelection.Y * Map.TILE_HEIGHT);
            Vector2 bottomRightPoint = new Vector2((_startSelection.X + diff.X) * Map.TILE_WIDTH + Map.TILE_WIDTH, (_startSelection.Y + diff.Y) * Map.TILE_HEIGHT + Map.TILE_HEIGHT);
            Vector2 topRightPoint = new Vector2(bottomRightPoint.X, topLeftPoint.Y);
            Vector2 bottomLeftPoint = new Vector2(topLeftPoint.X, bottomRightPoint.Y);


            // Begin is called here on the passed batch, so the caller must have ended any batch on
            // it first, because XNA throws if Begin is called twice without End. Additive blending
            // makes the lasers glow over the scene.
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            DrawLaserLine(_spriteBatch, screenGameFieldPosition, topLeftPoint, topRightPoint);
            DrawLaserLine(_spriteBatch, screenGameFieldPosition, topRightPoint, bottomRightPoint);
            DrawLaserLine(_spriteBatch, screenGameFieldPosition, bottomRightPoint, bottomLeftPoint);
            DrawLaserLine(_spriteBatch, screenGameFieldPosition, bottomLeftPoint, topLeftPoint);

            // Each label is centred on its tile by subtracting half the measured text size, then
            // floored to whole pixels.
            if(_startPoint != null) {
                _spriteBatch.DrawString(Hud._spriteFont2, "L", new Vector2((float)Math.Floor((_startPoint.X * Map.TILE_WIDTH + Map.TILE_WIDTH / 2) - (Hud._spriteFont2.MeasureString("L").X / 2) - screenGameFieldPosition.X), (float)Math.Floor((_startPoint.Y * Map.TILE_HEIGHT + Map.TILE_HEIGHT / 2) - (Hud._spriteFont2.MeasureString("L").Y / 2) - screenGameFieldPosition.Y)), Color.White);
            }
            if(_endPoint != null) {
                _spriteBatch.DrawString(Hud._spriteFont2, "R", new Vector2((float)Math.Floor((_endPoint.X * Map.TILE_WIDTH + Map.TILE_WIDTH / 2) - (Hud._spriteFont2.MeasureString("R").X / 2) - screenGameFieldPosition.X), (float)Math.Floor((_endPoint.Y * Map.TILE_HEIGHT + Map.TILE_HEIGHT / 2) - (Hud._spriteFont2.MeasureString("R").Y / 2) - screenGameFieldPosition.Y)), Color.White);
            }

            _spriteBatch.End();
        }
    }
}
