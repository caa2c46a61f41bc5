using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;

namespace SpaceGame.Prefabs.StaticPrefabs
{
    /// <summary>
    /// A pad the player binds to with a right-click; a bound player who dies comes back standing
    /// on it instead of at the map's spawn point. It takes no tiles, so it stands on the ground.
    /// </summary>
    class SP_Respawner : StaticPrefab
    {
        private static int[,] _tileData = new int[3, 2];

        private Rectangle _currentBounds;
        private Texture2D _itemTexture;

        public SP_Respawner()
            : base("Respawner", _tileData)
        {
            _itemTexture = ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet");
            _currentBounds = ContentHandler.GetItemTextureBounds("respawner");
        }

        /// <summary>
        /// Puts the player on the pad, its feet on the pad's bottom and centred on it.
        /// </summary>
        public void StartRespawn(PlayerEntity playerEntity)
        {
            Vector2 respawnLoc = new Vector2(X + Width / 2 - playerEntity.Width / 2, Y + Height - playerEntity.Height);
            Map.Teleport(playerEntity, respawnLoc);
        }

        /// <summary>
        /// Binds the local player's respawn to this pad.
        /// </summary>
        public override void RightClicked(float globalMouseX, float globalMouseY)
        {
            SpaceGame._playerEntity.RespawnID = ID;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);
            // The sprite's bottom sits on the pad's bottom, so a taller sprite reaches upward.
            spriteBatch.Draw(_itemTexture, new Vector2(Position.X, Position.Y + Height - _currentBounds.Height) - screenGameFieldPosition, _currentBounds, Color.White);
            spriteBatch.End();
        }

        public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);
            spriteBatch.Draw(_itemTexture, new Vector2(screenX, screenY + Height - _currentBounds.Height), _currentBounds, color);
            spriteBatch.End();
        }
    }
}
