using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;

namespace SpaceGame.Background.ParallaxMaps
{
    /// <summary>
    /// Open space around the starting asteroid: a star field turning with the world and a sun
    /// that rises and sets, with a far planet.
    /// </summary>
    class PM_Asteroid : ParallaxMap
    {
        private Texture2D _fullStarTexture;

        public PM_Asteroid(Map map) : base(map)
        {
        }

        protected override void LoadContent()
        {
            _fullStarTexture = ContentHandler.GetTexture("Sprites/Background/stars_new");
        }

        public override void Update(GameTime gameTime, Entity targetEntity, Vector2 screenGameFieldPosition)
        {
            foreach (CelestialObject co in _celestialObjects)
                co.Update(gameTime, _rotationOrigin, _map);
        }

        /// <summary>
        /// Like the other skies, the star field is a square twice the longer screen side, turning
        /// about the bottom centre of the screen.
        /// </summary>
        public override void Generate()
        {
            int max = SpaceGame.SCREEN_WIDTH > SpaceGame.SCREEN_HEIGHT ? SpaceGame.SCREEN_WIDTH : SpaceGame.SCREEN_HEIGHT;
            max *= 2;

            _fullStarBounds = new Rectangle(0, 0, max, max);
            _rotationOrigin = new Vector2(SpaceGame.SCREEN_WIDTH * .5f, SpaceGame.SCREEN_HEIGHT);

            Vector2 startPosition = new Vector2(_rotationOrigin.X - SpaceGame.SCREEN_WIDTH / 2, _rotationOrigin.Y - (SpaceGame.SCREEN_HEIGHT / 2) * 0.75f);

            // The sun alone lights the asteroid: day while it is up, night while it is down.
            CelestialObject sun = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "sun"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "sun"),
                                                  startPosition,
                                                  new Color(255, 204, 0));
            sun.LightValue = 1.0f;
            sun.Scale = (SpaceGame.SCREEN_WIDTH / 1680f) * 0.35f;
            sun.RotationDegPerSecond = 360 / 2400f;
            sun.RotationDeg = 25;
            sun.IsLightSource = true;
            _celestialObjects.Add(sun);

            CelestialObject planet = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "planet_2"),
                                                  startPosition,
                                                  Color.White);
            planet.Scale = (SpaceGame.SCREEN_WIDTH / 1680f) * 0.75f;
            planet.RotationDegPerSecond = 360 / 8640f;
            planet.RotationDeg = 200;
            _celestialObjects.Add(planet);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor, float worldRotationDeg, RenderTarget2D curRenderTarget)
        {
            float scaleX = _fullStarBounds.Width / (float)_fullStarTexture.Bounds.Width;
            float scaleY = _fullStarBounds.Height / (float)_fullStarTexture.Bounds.Height;

            spriteBatch.Begin();
            spriteBatch.Draw(_fullStarTexture, new Vector2(SpaceGame.SCREEN_WIDTH * .5f, SpaceGame.SCREEN_HEIGHT), _fullStarTexture.Bounds, Color.White, MathHelper.ToRadians(worldRotationDeg), new Vector2(_fullStarTexture.Bounds.Width / 2, _fullStarTexture.Bounds.Height / 2), new Vector2(scaleX, scaleY), SpriteEffects.None, 0);
            spriteBatch.End();

            // Celestial objects begin and end their own batches.
            foreach (CelestialObject co in _celestialObjects)
                co.Draw(spriteBatch, _map.LightPercent);
        }
    }
}
