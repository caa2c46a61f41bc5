/*
 * Builds and animates an earthlike layered sky and terrain backdrop for a map. LoadContent fills
 * the texture fields and the hill and mountain lists, and Generate then uses them to create
 * randomly placed clouds, three orbiting celestial objects and distant mountains and hills
 * carrying small debris details. Update passes one vertical offset, taken from the target entity's
 * depth, to the clouds and terrain and advances the celestial objects around a shared rotation
 * origin. Draw paints the gradient sky and two star fields weighted by the map's LightPercent,
 * then the celestial objects, then the clouds. Draw needs Generate to have run first, since
 * Generate sets the star bounds and the rotation origin.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Utils;
using SpaceGame.Background.ParallaxNew;
using SpaceGame.Entities;
#endregion

namespace SpaceGame.Background.ParallaxMaps
{
    class PM_NewEarth : ParallaxMap
    {
        /// <summary>
        /// The cloud sprite sheet and its named-rectangle map; GenerateClouds cuts each cloud's
        /// source rectangle out of the sheet by name.
        /// </summary>
        private static string _cloudTexturePath = "SpriteSheets/ParallaxCloudSpriteSheet";
        private static string _cloudTextureMapPath = "SpriteSheets/ParallaxCloudSpriteSheetMap";
        /// <summary>
        /// GenerateHills takes the rock, plant and grass-base pieces placed on the hills from this
        /// sheet and map.
        /// </summary>
        private static string _parallaxBackgroundDebris = "SpriteSheets/Biomes/ParallaxBackground/earthlikeParallaxBackgroundDebris";
        private static string _parallaxBackgroundDebrisMapPath = "SpriteSheets/Biomes/ParallaxBackground/earthlikeParallaxBackgroundDebrisMap";

        private Texture2D _cloudTexture;
        private Texture2D _planetBackground;
        private Texture2D _starTexture;
        private Texture2D _fullStarTexture;
        private Texture2D _fullDayStarTexture;

        private Texture2D _parallaxBackgroundDebrisTexture;
        /// <summary>
        /// LoadContent fills both lists and GenerateHills picks from them at random, so they must
        /// be filled before Generate runs.
        /// </summary>
        private List<Texture2D> _parallaxBackgroundHillTextures = new List<Texture2D>();
        private List<Texture2D> _parallaxBackgroundMountainTextures = new List<Texture2D>();

        /// <summary>
        /// After Generate this list is ordered by Distance, largest first, so the farthest clouds
        /// are drawn first and nearer ones over them.
        /// </summary>
        private List<Cloud> _clouds = new List<Cloud>();

        public PM_NewEarth(Map map) : base(map)
        {
        }

        protected override void LoadContent()
        {
            _cloudTexture = ContentHandler.GetTexture(_cloudTexturePath);
            _planetBackground = ContentHandler.GetTexture("gradient");
            _starTexture = ContentHandler.GetTexture("Sprites/star");
            _fullStarTexture = ContentHandler.GetTexture("Sprites/Background/stars_new");
            _fullDayStarTexture = ContentHandler.GetTexture("Sprites/Background/day_stars_new");
            _parallaxBackgroundDebrisTexture = ContentHandler.GetTexture(_parallaxBackgroundDebris);

            _parallaxBackgroundHillTextures.Add(ContentHandler.GetTexture("Sprites/BGTest/hill"));
            _parallaxBackgroundHillTextures.Add(ContentHandler.GetTexture("Sprites/BGTest/hill_1"));
            _parallaxBackgroundMountainTextures.Add(ContentHandler.GetTexture("Sprites/BGTest/mountain"));
        }

        public override void Update(GameTime gameTime, Entity targetEntity, Vector2 screenGameFieldPosition)
        {
            // The fraction is 1 at Y = 0 and 0 at ground level, which is the tile row times 32
            // pixels. For a float Y of 1600 and a ground at tile 100 (3200 pixels), depthMul is
            // 0.5, and on a 1080-pixel screen the offset is 270 plus _offset.Y.
            float depthMul = 1.0f - (targetEntity.Y / (_map.GroundLevelTileY * 32));
            float parallaxOffsetY = depthMul * SpaceGame.SCREEN_HEIGHT / 2f + _offset.Y;

            // Clouds and terrain share the same vertical offset, while celestial objects only turn
            // about _rotationOrigin.
            foreach (ParallaxItem pi in _clouds)
                pi.Update(gameTime, _map, targetEntity, screenGameFieldPosition, parallaxOffsetY); 
            
            foreach (CelestialObject co in _celestialObjects)
                co.Update(gameTime, _rotationOrigin, _map);

            foreach (ParallaxBackgroundObject pbo in _parallaxTerrain)
                pbo.Update(gameTime, _map, parallaxOffsetY);
        }

        public override void Generate()
        {
            GenerateClouds();

            // Sorting ascending and then reversing leaves the largest Distance first. A larger
            // Distance gives a smaller cloud scale in GenerateClouds, so these are the farthest
            // clouds.
            IOrderedEnumerable<Cloud> sorted = from element in _clouds orderby element.Distance select element;
            _clouds = sorted.ToList<Cloud>();
            _clouds.Reverse();
            
            // The star field is a square twice the larger screen side. At 1920x1080 it is 3840
            // square, and its 1920 half-side is more than the roughly 1445-pixel distance from the
            // bottom-centre pivot to a top corner, so the rotated field still covers the screen.
            int max = SpaceGame.SCREEN_WIDTH > SpaceGame.SCREEN_HEIGHT ? SpaceGame.SCREEN_WIDTH : SpaceGame.SCREEN_HEIGHT;
            max *= 2;

            int width, height;
            width = height = max;

            _fullStarBounds = new Rectangle(0,0,width, height);
            // The bottom-centre of the screen; Draw rotates the star fields about this same point.
            _rotationOrigin = new Vector2(SpaceGame.SCREEN_WIDTH * .5f, SpaceGame.SCREEN_HEIGHT);

            // The start position works out to (0, 0.625 x screen height), for example (0, 675) at
            // 1080 pixels high. The moon and the second planet use the same start.
            CelestialObject star = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "sun"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "sun"),
                                                  new Vector2(_rotationOrigin.X - SpaceGame.SCREEN_WIDTH/2, _rotationOrigin.Y - (SpaceGame.SCREEN_HEIGHT / 2) * 0.75f),
                                                  new Color(255, 204, 0));

            star.LightValue = 1.0f;
            // Scale follows screen width against a 1680-pixel base: 0.5 at 1680 wide, about 0.571
            // at 1920.
            star.Scale = (SpaceGame.SCREEN_WIDTH/1680f) * 0.5f;
            // At 360/2400 degrees per second a full turn takes 2400 seconds. The moon's rate gives
            // 8640 seconds and the second planet's 4320.
            star.RotationDegPerSecond = 360 / 2400f;
            star.RotationDeg = 360 + 25;
            // Only the sun is flagged as a light source; the other two bodies get a LightValue of
            // 0.2.
            star.IsLightSource = true;
            _celestialObjects.Add(star);

            CelestialObject moon = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "moon"),
                                                ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "moon_glow"),
                                                  new Vector2(_rotationOrigin.X - SpaceGame.SCREEN_WIDTH / 2, _rotationOrigin.Y - (SpaceGame.SCREEN_HEIGHT / 2) * 0.75f),
                                                  Color.White);

            
            moon.RotationDegPerSecond = 360 / 8640f;
            moon.LightValue = 0.2f;
            moon.Scale = (SpaceGame.SCREEN_WIDTH / 1680f) * 0.5f;

            moon.RotationDeg = 50;
            _celestialObjects.Add(moon);

            // This call takes one rectangle fewer than the sun and moon, using the overload
            // without a second source rectangle.
            CelestialObject moon2 = new CelestialObject(ContentHandler.GetTexture("SpriteSheets/CelestialObjects"),
                                                  ContentHandler.GetCompiledRectangle("SpriteSheets/CelestialObjectsMap", "planet_2"),
                                                  new Vector2(_rotationOrigin.X - SpaceGame.SCREEN_WIDTH / 2, _rotationOrigin.Y - (SpaceGame.SCREEN_HEIGHT / 2) * 0.75f),
                                                  Color.White);


            moon2.LightValue = 0.2f;
            moon2.Scale = (SpaceGame.SCREEN_WIDTH / 1680f) * 0.5f;

            moon2.RotationDegPerSecond = 360 / 4320f;
            moon2.RotationDeg = 250;
            _celestialObjects.Add(moon2);

            GenerateHills();
        }

        private void GenerateClouds()
        {
            List<Rectangle> cloudTexturesForGeneration = new List<Rectangle>();

            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_large_1"));
            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_large_2"));
            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_large_3"));
            
            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_long_1"));

            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_medium_1"));
            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_medium_2"));

            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_small_1"));
            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_small_2"));
            cloudTexturesForGeneration.Add(ContentHandler.GetCompiledRectangle(_cloudTextureMapPath, "cloud_small_3"));

            // The count is 130 times CloudDensity, rounded up by the float comparison: a density
            // of 0.5 gives 65 clouds, 0.51 gives 67, and 0 gives none.
            for (int i = 0; i < 130f * _map.CloudDensity; i++)
            {
                // Each of up to two rerolls happens when a fresh random value exceeds the current
                // distance. Small distances are therefore replaced more often, which skews the
                // result toward the far end.
                float distance = (float)MathUtils.random.NextDouble();
                if (MathUtils.random.NextDouble() > distance)
                    distance = (float)MathUtils.random.NextDouble();

                if(MathUtils.random.NextDouble() > distance)
                    distance = (float)MathUtils.random.NextDouble();

                // Distance 0 maps to 1.0 and distance 1 to 0.25. After halving and width scaling
                // at 1680 pixels, that is 0.5 down to 0.125.
                float scale = ((1.0f - distance) * 0.75f) + 0.25f;
                scale *= 0.5f;
                scale *= (SpaceGame.SCREEN_WIDTH / 1680f);
                
                Rectangle clip = cloudTexturesForGeneration[MathUtils.random.Next(cloudTexturesForGeneration.Count())];

                // X falls in [-w/2, screen width + w/2), where w is the scaled clip width, so
                // clouds can hang over either edge. With w = 200 on a 1920 screen the range is
                // [-100, 2020).
                float potentialSpawnRange = SpaceGame.SCREEN_WIDTH + clip.Width * scale;
                
                float randomX = (float)MathUtils.random.NextDouble() * potentialSpawnRange - ((clip.Width * scale) / 2);

                Cloud cloud = new Cloud(randomX, 0, _cloudTexture, clip, scale);
                cloud.Distance = distance;
                // About half the clouds are mirrored, which adds variety from the same nine clips.
                if (MathUtils.random.NextDouble() < 0.5)
                    cloud.isFlipped = true;
                _clouds.Add(cloud);
            }
        }

        private void GenerateHills()
        {
            List<Rectangle> hillDetails = new List<Rectangle>();
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "background_testrock_0"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "background_testrock_1"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "mushroom"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "mushroom_brown"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "cliffthing1"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "cliffthing2"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "flower_yellow"));
            hillDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "flower_purple"));

            List<Rectangle> baseDetails = new List<Rectangle>();
            baseDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "woodland_grassy_base_0"));
            baseDetails.Add(ContentHandler.GetCompiledRectangle(_parallaxBackgroundDebrisMapPath, "woodland_grassy_base_1"));

            // This adds eight mountains at random whole-pixel X positions across the map's full
            // width in pixels. Their scale falls in [0.035, 0.06) and their distance in [0.2,
            // 0.25).
            for (int i = 0; i < 8; i++)
            {
                Texture2D texture = this._parallaxBackgroundMountainTextures[MathUtils.random.Next(this._parallaxBackgroundMountainTextures.Count)];
                float xPos = (int)(MathUtils.random.NextDouble() * (_map.GetNumCols() * Map.TILE_WIDTH));
                
                float minScale = 0.035f;
                float scale = (float)(MathUtils.random.NextDouble() * 0.025f) + minScale;

                float distance = 0.2f + (float)(MathUtils.random.NextDouble() * 0.05f);
                
                float yPos = SpaceGame.SCREEN_HEIGHT * distance;

                // The factor is 1 + scale/0.25 - 0.2, so larger pieces sit lower. At 1080 high and
                // distance 0.2, scale 0.05 keeps Y at 216, while scale 0.035 gives about 203.
                yPos *= (1 + (((scale / 0.25f) - 0.2f)));

                ParallaxBackgroundObject pbo = new ParallaxBackgroundObject(texture, texture.Bounds, new Vector2(xPos, yPos), scale, distance);

                _parallaxTerrain.Add(pbo);
            }

            int numHills = 15;

            for (int i = 0; i < numHills; i++)
            {
                // Hill scale falls in [0.05, 0.25).
                float scale = (float)(MathUtils.random.NextDouble() * 0.2f) + 0.05f;

                if ((MathUtils.random.NextDouble() * scale) > 0.25)
                {
                    i--;
                    continue;
                }

                Texture2D texture = this._parallaxBackgroundHillTextures[MathUtils.random.Next(this._parallaxBackgroundHillTextures.Count)];
                float xPos = (int)(MathUtils.random.NextDouble() * (_map.GetNumCols() * Map.TILE_WIDTH));
                // Every hill uses distance 0.35. At 1080 high and scale 0.1, Y is 378 x 1.2 =
                // 453.6.
                float distance = 0.35f;
                float yPos = SpaceGame.SCREEN_HEIGHT * distance;
                
                yPos *= (1 + (((scale / 0.25f) - 0.2f)));
                    
                ParallaxBackgroundObject pbo = new ParallaxBackgroundObject(texture, texture.Bounds, new Vector2(xPos, yPos), scale, distance);

                int maxDetails = 20;
                // Smaller hills get more detail attempts. Scale 0.1 gives minDetails 50 and so 25
                // to 49 attempts, while scale 0.25 gives 20 and 10 to 19 attempts.
                int minDetails = (int)(maxDetails * (0.25f / scale));

                int numDetails = MathUtils.random.Next(minDetails / 2) + (minDetails / 2); 

                for (int details = 0; details < numDetails; details++)
                {
                    Rectangle hillDetail = hillDetails[MathUtils.random.Next(hillDetails.Count)];
                    Rectangle baseDetail = baseDetails[MathUtils.random.Next(baseDetails.Count)];

                    // Details take the hill's scale relative to 0.25, from 0.2 to just under 1.
                    float detailScale = (scale / 0.25f);
                    // X is kept so the scaled detail fits across the hill texture. A detail wider
                    // than the texture gives a negative range, and the bounds check below then
                    // rejects it.
                    float detailXPos = (float)(MathUtils.random.NextDouble() * (texture.Bounds.Width - hillDetail.Width * detailScale));
                    
                    // Y is picked in the texture's upper half and then raised by the scaled detail
                    // height, so the detail's bottom edge lands in that half.
                    float detailYPos = (float)(MathUtils.random.NextDouble() * (texture.Bounds.Height / 2)) - (hillDetail.Height * detailScale);

                    int topLeft = (int)detailXPos;
                    int topRight = (int)(detailXPos + (hillDetail.Width * detailScale));
                    int bottom = (int)(detailYPos + (hillDetail.Height * detailScale));

                    // Both bottom corners must lie inside the hill texture on opaque pixels, so
                    // the detail rests on the hill's surface. A rejected spot is not retried, and
                    // lowering numDetails also shortens the loop.
                    if (!GraphicsUtils.IsPixelWithinTextureBounds(texture, topLeft, bottom) || !GraphicsUtils.IsPixelWithinTextureBounds(texture, topRight, bottom) ||
                        GraphicsUtils.IsPixelOnTextureTransparent(texture, topLeft, bottom) || GraphicsUtils.IsPixelOnTextureTransparent(texture, topRight, bottom))
                    {
                        numDetails--;
                        continue;
                    }

                    // The detail and its grass base both come from the debris sheet, with the base
                    // picked at random.
                    ParallaxBackgroundDebris pbd = new ParallaxBackgroundDebris(_parallaxBackgroundDebrisTexture, 
                        hillDetail, _parallaxBackgroundDebrisTexture, baseDetail, 
                        new Vector2(detailXPos, detailYPos), detailScale);

                    pbo.AddDebris(pbd);
                }

                _parallaxTerrain.Add(pbo);
            }

            // OrderBy is a stable sort, so the terrain list ends up ascending by _movementScale,
            // with mountains and hills mixed.
            _parallaxTerrain = _parallaxTerrain.OrderBy(o => o._movementScale).ToList();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor, float worldRotationDeg, RenderTarget2D curRenderTarget)
        {
            GraphicsDevice device = SpaceGame.GetGraphicsDevice();
            
            DrawParallaxBackground(spriteBatch,screenGameFieldPosition,tintColor,worldRotationDeg);

            // The parallax terrain goes to a target of its own, laid over the sky afterwards; the
            // sky is then drawn into the current target.
            device.SetRenderTarget(curRenderTarget);
            // The target is cleared to transparent so that anything the sky does not cover stays
            // see-through.
            device.Clear(Color.Transparent);
            spriteBatch.Begin();

            DrawBackground(spriteBatch, screenGameFieldPosition, 1);

            // The night stars fade in as light drops: at LightPercent 0.25 they draw at 75% alpha.
            // The day stars below use LightPercent x 0.5, so at most 50%.
            float invLightPercent = 1 - _map.LightPercent;
            // These factors stretch the star texture to the square from Generate, and that square
            // depends on Generate having run first.
            float scaleX=_fullStarBounds.Width/(float)_fullStarTexture.Bounds.Width;
            float scaleY = _fullStarBounds.Height / (float)_fullStarTexture.Bounds.Height;
            spriteBatch.Draw(_fullStarTexture, new Vector2(SpaceGame.SCREEN_WIDTH * .5f, SpaceGame.SCREEN_HEIGHT), _fullStarTexture.Bounds, Color.White * (invLightPercent), MathHelper.ToRadians(worldRotationDeg), new Vector2(_fullStarTexture.Bounds.Width / 2, _fullStarTexture.Bounds.Height / 2), new Vector2(scaleX, scaleY), SpriteEffects.None, 0);
            
            spriteBatch.Draw(_fullDayStarTexture, new Vector2(SpaceGame.SCREEN_WIDTH * .5f, SpaceGame.SCREEN_HEIGHT), _fullStarTexture.Bounds, Color.White * 1 * (_map.LightPercent*0.5f), MathHelper.ToRadians(worldRotationDeg), new Vector2(_fullStarTexture.Bounds.Width / 2, _fullStarTexture.Bounds.Height / 2), new Vector2(scaleX, scaleY), SpriteEffects.None, 0);
            spriteBatch.End();
            
            // Celestial objects are drawn between the two batches, after the sky's End and before
            // the clouds' Begin.
            foreach (CelestialObject star in _celestialObjects)
                star.Draw(spriteBatch, _map.LightPercent);

            spriteBatch.Begin();
            
            // Clouds are drawn in list order, farthest first.
            foreach (Cloud cloud in _clouds)
                cloud.Draw(spriteBatch, screenGameFieldPosition, tintColor);

            spriteBatch.End();
        }

        public override Color GetBackgroundColor()
        {
            Color retColor = new Color(113/255f, 70/255f, 236/255f);
            // With LightPercent 0 the colour is black and with 1 it is the full purple. At 0.5 it
            // is about (56, 35, 118).
            retColor = Color.Lerp(Color.Black, retColor, _map.LightPercent);
            
            return retColor;
        }

        public override void DrawBackground(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, float alpha)
        {
            // The amount is shifted down by 0.25, so even at full light the sky is tinted to 75%
            // of white.
            Color colorMul = Color.Lerp(Color.Black, Color.White, _map.LightPercent - 0.25f);

            // A one-pixel-wide column of the gradient, skipping its first row and column, is
            // stretched to the whole screen. Width scales by SCREEN_WIDTH, and the height-1 rows
            // scale to screen height, so a 256-pixel gradient's 255 rows scale by 1080/255 to fill
            // 1080.
            spriteBatch.Draw(_planetBackground, new Vector2(0, 0), new Rectangle(1, 1, 1, _planetBackground.Height - 1), colorMul * alpha, 0, Vector2.Zero, new Vector2(SpaceGame.SCREEN_WIDTH, (float)SpaceGame.SCREEN_HEIGHT / (_planetBackground.Height - 1)), SpriteEffects.None, 0);
        }
    }
}
