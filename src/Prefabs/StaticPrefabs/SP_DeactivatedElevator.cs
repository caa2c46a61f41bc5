/*
 * Static prefab for a deactivated elevator. Its tile data is one row of eight 999 entries, and it
 * draws one sprite cut from the inventory sprite sheet. The first Draw works in game-field
 * coordinates with a scissor rasterizer state and sorts by texture. The second draws at a given
 * screen point with deferred sorting.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Prefabs.StaticPrefabs
{
    class SP_DeactivatedElevator : StaticPrefab
    {
        private static int[,] _tileData = { { 999, 999, 999, 999, 999, 999, 999, 999 } };

        Rectangle _currentBounds;

        //256x256
        Texture2D _itemTexture;


        public SP_DeactivatedElevator()
            : base("Deactivated Elevator", _tileData)
        {
            _cutOutBounds = true;

            _itemTexture = ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet");
            // The same bounds are used by both Draw overloads.
            _currentBounds = ContentHandler.GetItemTextureBounds("elevator_tech_256");
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, null, null, _scissorRasterizerState, null, transformMatrix);
            // Position is in game-field space; subtracting screenGameFieldPosition gives the
            // screen spot before the transform applies.
            spriteBatch.Draw(_itemTexture, Position + new Vector2(0, 0) - screenGameFieldPosition, _currentBounds, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);
            // Drawn in white at the given point, with the default origin and scale.
            spriteBatch.Draw(_itemTexture, new Vector2(screenX, screenY), _currentBounds, Color.White);
            spriteBatch.End();
        }
    }
}
