/*
 * Builds and draws a fixed star backdrop with a planet and a glowing moon. Generate sizes a square
 * star field from the screen, sets a rotation origin at the screen's bottom-centre, and adds both
 * celestial objects. Draw stretches the star texture loaded in LoadContent to the bounds set in
 * Generate, centres it on that same bottom-centre point, and then draws each celestial object over
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Utils;

namespace SpaceGame.Background.ParallaxMaps
{
    class PM_Hephaestus : ParallaxMap
    {
        private Texture2D _fullStarTexture;
        public PM_Hephaestus(Map map) : base(map)
	    {
    
	    }


        protected override void LoadContent()
        {
            _fullStarTexture = ContentHandler.GetTexture("stars2");
        }

        
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, Entity targetEntity, Vector2 screenGameFieldPosition)
        {
            

        }


        public override void Generate()
        {
            // The longer screen side is doubled into a square's side. For example, 1680x1050 gives
            // 3360. Centred on the bottom-centre, the square then reaches past the top edge and
            // both sides.
            int maxDimensions;
            if (SpaceGame.SCREEN_WIDTH > SpaceGame.SCREEN_HEIGHT )
            {
                maxDimensions = SpaceGame.SCREEN_WIDTH;
            }
            else
            {
                maxDimensions = SpaceGame.SCREEN_HEIGHT;
            } 

            
            maxDimensions *= 2;


            _fullStarBounds = new Rectangle(0, 0, maxDimensions, maxDimensions);

            // The horizontal centre on the bottom edge is the same point Draw uses as the star
            // texture's centre.
            _rotationOrigin = new Vector2(SpaceGame.SCREEN_WIDTH * 0.5f, SpaceGame.SCREEN_HEIGHT );

            //Create objects
            CelestialObject planetObj = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"), ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "planet_2"), new Vector2( _rotationOrigin.X - SpaceGame.SCREEN_WIDTH / 2, _rotationOrigin.Y - (  ( SpaceGame.SCREEN_HEIGHT / 2) * 0.75f )  ), Color.White);
            // Scales with screen width against a 1680 reference. At 1680 wide the scale is 0.5,
            // and at 1280 it is about 0.38.
            planetObj.Scale =  (float)SpaceGame.SCREEN_WIDTH / (float)1680 * 0.5f ;
            planetObj.RotationDegPerSecond = 0.25f;
            planetObj.RotationDeg = 110;
            _celestialObjects.Add(planetObj);



            // The moon takes an extra glow rectangle and starts at the same computed position as
            // the planet. Only the moon is flagged as a light source.
            CelestialObject moonObj = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"), ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "moon"), ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "moon_glow"), new Vector2( _rotationOrigin.X - SpaceGame.SCREEN_WIDTH / 2, _rotationOrigin.Y - ((SpaceGame.SCREEN_HEIGHT / 2)  * 0.75f) ), Color.White);
            moonObj.Scale = (float)SpaceGame.SCREEN_WIDTH / (float)1680 * 0.5f;
            moonObj.IsLightSource = true;
            _celestialObjects.Add(moonObj);

            // Both objects are given their relative positions after construction and after being
            // added to the list.
            planetObj.SetRelativePosition(0.6f, 0.2f);
            moonObj.SetRelativePosition(0.3f, 0.4f);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor, float worldRotationDeg, RenderTarget2D curRenderTarget)
        {

            // These are stretch factors from texture size to star-field size. A 1024-pixel texture
            // on a 3360 square gives about 3.28 on each axis.
            float scaleX = (float)_fullStarBounds.Width / (float)_fullStarTexture.Bounds.Width;
            float scaleY = (float)_fullStarBounds.Height / (float)_fullStarTexture.Bounds.Height;

            spriteBatch.Begin();
            // The origin is the texture's centre, so the stretched stars are centred on the
            // bottom-centre point. Rotation is 0 and tint is white regardless of the method's
            // arguments.
            spriteBatch.Draw(_fullStarTexture, new Vector2(SpaceGame.SCREEN_WIDTH * 0.5f, SpaceGame.SCREEN_HEIGHT), _fullStarTexture.Bounds, Color.White, 0.0f, new Vector2(_fullStarTexture.Bounds.Width / 2, _fullStarTexture.Bounds.Height / 2), new Vector2(scaleX, scaleY) , SpriteEffects.None, 0);

            spriteBatch.End();

            // The objects are drawn after the star batch ends, so they are layered over the stars.
            foreach (CelestialObject celestrial in _celestialObjects)
            {
                celestrial.Draw(spriteBatch, 0);
            }

        }

    }

}
