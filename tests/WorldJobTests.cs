using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SignsOfLife.Entities.Items.HeldItems.Misc.Seeds;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Weapons.Melee.Swords;
using SpaceGame.Flora;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.States;
using SpaceGame.Utils;
using Xunit;
using TheGame = SpaceGame.SpaceGame;

namespace SpaceGame.Tests
{
    /// <summary>
    /// The world's jobs in a world that the game makes and plays: a new character in a new small
    /// world of the kind that has life, made as the loading screen makes it and played by the
    /// game's own state, frame by frame. Afterwards the start menu is the current state again.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class WorldJobTests : IDisposable
    {
        private static int _worlds;
        private readonly TheGame _game;

        public WorldJobTests(StartedGame game)
        {
            _game = game.Game;
            // As the game loads its data at start, with the textures (other tests read the data
            // files alone).
            Config.LoadData();
        }

        public void Dispose()
        {
            TheGame.SetState(new StartMenuState());
        }

        /// <summary>
        /// The loading screen's work done here: the world is made on this thread, as its worker
        /// thread would, and the loading screen then hands over to the game. The player stands
        /// in the middle of the world, where a first arrival puts it, and plays at once (New
        /// World would begin with the intro).
        /// </summary>
        private GameState Play()
        {
            StartMenuState start = Assert.IsType<StartMenuState>(TheGame.GetState());
            PlayerEntity player = new PlayerEntity(0, 0, 37, 112);
            player.MachineName = "Tester";
            start.CreateCharacter(player, new List<ArmorItem>());
            Map map = TheGame.CreateNewMap("World" + (++_worlds), MapSize.SMALL, MapGenType.NEW_EARTH, "sandbox");
            TheGame._map = map;
            TheGame.SetState(new MapLoadingState(true));
            _game.RunOneFrame();
            _game.RunOneFrame();
            return Assert.IsType<GameState>(TheGame.GetState());
        }

        /// <summary>
        /// Frames of the game's own update, each as long as given (under a second, as a frame
        /// is), until the condition holds or the count runs out.
        /// </summary>
        private static bool RunUntil(GameState state, int milliseconds, int frames, Func<bool> condition)
        {
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                {
                    return true;
                }
                state.Update(new GameTime(TimeSpan.FromMilliseconds((double)i * milliseconds), TimeSpan.FromMilliseconds(milliseconds)));
            }
            return condition();
        }

        private static IEnumerable<LivingEntity> ActiveMobs(Map map)
        {
            return map.ActiveChunks.SelectMany(c => c.Mobs);
        }

        [Fact]
        public void ACreatureThatTheChunksSpawnTurnsOnThePlayerWhoShootsIt()
        {
            GameState state = Play();
            Map map = TheGame._map;
            PlayerEntity player = TheGame._playerEntity;

            // The chunks around the player spawn creatures out of sight as the world runs; one is
            // taken that the player can come within its sight of, not one deep in a cave.
            Hog hog = null;
            Func<Hog, bool> nearTheSurface = h => h.isOnGround() &&
                Math.Abs(h.CurGlobalCenter.Y - map.GetHighestBlock((int)((h.CurGlobalCenter.X - 200) / Map.TILE_WIDTH)) * Map.TILE_HEIGHT) < 500;
            Assert.True(RunUntil(state, 500, 3000, () => (hog = ActiveMobs(map).OfType<Hog>().FirstOrDefault(nearTheSurface)) != null));
            float health = hog.Health;

            // The player comes up to it, standing on the ground a few steps away.
            int tileX = (int)((hog.CurGlobalCenter.X - 200) / Map.TILE_WIDTH);
            player.X = tileX * Map.TILE_WIDTH;
            player.Y = map.GetHighestBlock(tileX) * Map.TILE_HEIGHT - player.Height;
            player.Moved(map, true);

            // The player's pistol fires from above the hog straight down at it, as its trigger
            // does; the round flies with the world's projectiles.
            new Pistol_9mm().Fire(player, map, hog.CurGlobalCenter - new Vector2(0, 60), MathHelper.Pi);
            RunUntil(state, 16, 10, () => hog.Health < health);

            Assert.True(hog.Health < health);
            Assert.Equal(AIState.ANGRY, hog.AIState);
            Assert.Same(player, hog.Target);
        }

        [Fact]
        public void BushesStandInANewWorldAndASeedPlantedInHoedGroundGrowsIntoOne()
        {
            GameState state = Play();
            Map map = TheGame._map;
            PlayerEntity player = TheGame._playerEntity;
            Assert.NotEmpty(map._chunks.Cast<Chunk>().SelectMany(c => c.Bushes));

            // Grassy dirt near the player, away from other plants, hoed bare.
            int playerTileX = (int)(player.CurGlobalCenter.X / Map.TILE_WIDTH);
            int tileX = Enumerable.Range(playerTileX - 60, 120).First(x =>
            {
                int y = map.GetHighestBlock(x);
                Vector2 spot = new Vector2(x * Map.TILE_WIDTH + 16, y * Map.TILE_HEIGHT);
                Chunk chunk = map.GetChunkAtTile(x, y);
                return map.GetTileUnsafe(x, y).TileID == (int)TileType.TILE_DIRT
                    && map.GetHighestBlock(x - 1) == y && map.GetHighestBlock(x + 1) == y
                    && chunk.GrowingPlants.All(p => Vector2.Distance(p._baseCenter, spot) > 96)
                    && chunk.NearbyBushes.All(b => Vector2.Distance(b.BaseCenter, spot) > 96);
            });
            int tileY = map.GetHighestBlock(tileX);
            new Hoe().HitBlock(player, map, tileX, tileY);

            // A juicy seed dropped over it lands, plants itself, becomes a seedling and, in game
            // time, a bush.
            SeedJuicy seed = new SeedJuicy();
            map.AddNewItem(tileX * Map.TILE_WIDTH + 16 - seed.Width / 2, (tileY - 3) * Map.TILE_HEIGHT, seed);
            Vector2 ground = new Vector2(tileX * Map.TILE_WIDTH + 16, tileY * Map.TILE_HEIGHT);
            Func<Bush> grown = () => map.GetChunkAtTile(tileX, tileY).Bushes.FirstOrDefault(b => Vector2.Distance(b.BaseCenter, ground) < 16);
            Assert.True(RunUntil(state, 16, 200, () => seed._planted == 1));
            Assert.True(RunUntil(state, 999, 800, () => grown() != null));
            Assert.True(seed.IsDead);
        }

        [Fact]
        public void SunlightFadesIntoTheGroundAndALitCampfireLightsTheDarkAroundIt()
        {
            GameState state = Play();
            Map map = TheGame._map;
            PlayerEntity player = TheGame._playerEntity;
            RunUntil(state, 16, 2, () => false);

            // Under the player: the sun lights the surface and falls off in the ground.
            int tileX = (int)(player.CurGlobalCenter.X / Map.TILE_WIDTH);
            int surface = map.GetHighestBlock(tileX);
            Assert.True(map.GetLightLevelAtTile(tileX, surface) > map.GetLightLevelAtTile(tileX, surface + 2));
            Assert.True(map.GetLightLevelAtTile(tileX, surface + 2) > 0);

            // A pocket dug deep enough is dark, until a campfire lit in it lights it.
            int floor = surface + 9;
            for (int x = tileX - 1; x <= tileX + 1; x++)
            {
                for (int y = floor - 3; y < floor; y++)
                {
                    map.SetTile(x, y, null, true);
                }
            }
            RunUntil(state, 16, 2, () => false);
            Assert.Equal(0, map.GetLightLevelAtTile(tileX, floor - 2));

            SP_Campfire campfire = new SP_Campfire();
            map.AddStaticPrefab(campfire, new IntPoint(tileX, floor - 1));
            campfire.Light();
            DateTime until = DateTime.Now.AddSeconds(20);
            while (map.GetLightLevelAtTile(tileX, floor - 2) == 0 && DateTime.Now < until)
            {
                // The light is worked out on another thread and stamped by the next refresh, which
                // any change on screen asks for.
                player._refreshStaticLightingNextUpdate = true;
                RunUntil(state, 16, 1, () => false);
                Thread.Sleep(10);
            }
            Assert.True(map.GetLightLevelAtTile(tileX, floor - 2) > 0);

            // Drawn, its fire is cut out to the campfire's sprite: nothing shows above it.
            GraphicsDevice device = TheGame.GetGraphicsDevice();
            using (RenderTarget2D target = new RenderTarget2D(device, TheGame.SCREEN_WIDTH, TheGame.SCREEN_HEIGHT))
            using (SpriteBatch spriteBatch = new SpriteBatch(device))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                campfire.Draw(spriteBatch, map._screenGameFieldPosition, Matrix.Identity);
                device.SetRenderTarget(null);

                Vector2 spriteTop = campfire.Position + new Vector2(0, Map.TILE_HEIGHT - ContentHandler.GetItemTextureBounds("campfire").Height) - map._screenGameFieldPosition;
                Color[] sprite = new Color[1], above = new Color[campfire.Width * 6];
                target.GetData(0, new Rectangle((int)spriteTop.X + 1, (int)spriteTop.Y + 1, 1, 1), sprite, 0, 1);
                target.GetData(0, new Rectangle((int)spriteTop.X, (int)spriteTop.Y - 6, campfire.Width, 6), above, 0, above.Length);
                Assert.NotEqual(Color.Transparent, sprite[0]);
                Assert.All(above, color => Assert.Equal(Color.Transparent, color));
            }
        }

        [Fact]
        public void TheWorldsClockTurnsDayIntoNightAndTheSkyAndTheGroundDarken()
        {
            GameState state = Play();
            Map map = TheGame._map;
            PlayerEntity player = TheGame._playerEntity;
            int tileX = (int)(player.CurGlobalCenter.X / Map.TILE_WIDTH);
            int surface = map.GetHighestBlock(tileX);
            RunUntil(state, 16, 2, () => false);
            Assert.True(map.IsDay());
            byte dayLight = map.GetLightLevelAtTile(tileX, surface);
            Color daySky = map.ParallaxMap.GetBackgroundColor();

            Assert.True(RunUntil(state, 999, 2000, () => map.IsNight()));

            RunUntil(state, 16, 2, () => false);
            Assert.True(map.GetLightLevelAtTile(tileX, surface) < dayLight);
            Assert.True(map.ParallaxMap.GetBackgroundColor().B < daySky.B);
        }

        [Fact]
        public void TheParallaxTerrainIsDrawnAnewEachFrameInTheLayerLaidOverTheSky()
        {
            GameState state = Play();

            // Whatever the terrain's layer held before a frame is drawn over by the frame.
            GraphicsDevice device = TheGame.GetGraphicsDevice();
            device.SetRenderTarget(Graphics.StencilRenderTarget);
            device.Clear(Color.Red);
            device.SetRenderTarget(null);

            _game.RunOneFrame();

            Color[] layer = new Color[Graphics.StencilRenderTarget.Width * Graphics.StencilRenderTarget.Height];
            Graphics.StencilRenderTarget.GetData(layer);
            Assert.DoesNotContain(Color.Red, layer);
            // The sky behind the world shows through it: the placeholder art is clear in the
            // corner.
            Color[] sky = new Color[1];
            state._backgroundRenderTarget.GetData(0, new Rectangle(0, 0, 1, 1), sky, 0, 1);
            Assert.Equal(Color.Transparent, sky[0]);
        }
    }
}
