using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SignsOfLife.XML;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Flora;
using SpaceGame.Types;
using SpaceGame.Utils;

namespace SpaceGame.Background
{
    /// <summary>
    /// Dresses a map's surface from one biome's data: clusters of background scenery, tall grass
    /// and ground scatter, trees and bushes; and draws what it placed. Scenery waits in
    /// BackgroundObjects until Map hands it to the chunks; everything else goes straight into the
    /// chunk it stands in.
    /// </summary>
    class Biome
    {
        // Chance that a level stretch of grass gets tall grass.
        private static readonly double TALL_GRASS_CHANCE = 0.5;
        // Chance that a surface tile gets ground scatter.
        private static readonly double GROUND_SCATTER_CHANCE = 0.15;
        // Trees stand at least this many tiles apart.
        private static readonly int MIN_TREE_SPACING = 4;
        // The longest level base, in tiles, that a background object is fitted to.
        private static readonly int MAX_BASE_TILES = 16;

        private BiomeData _biomeData;
        private List<BackgroundObject> _backgroundObjects = new List<BackgroundObject>();

        public Biome(string name)
        {
            _biomeData = Config.GetBiomeConfigData(name);
        }

        public List<BackgroundObject> BackgroundObjects
        {
            get { return _backgroundObjects; }
        }

        /// <summary>
        /// Nothing of the biome itself changes over time; the chunks update their own plants.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        #region Generation

        /// <summary>
        /// Walks the surface from left to right, putting down one weighted cluster after another:
        /// each spreads between its minimum and maximum count of objects of its type over its
        /// width, and is followed by a gap of up to the same width.
        /// </summary>
        public void GenerateBackgroundFoliage(Map map)
        {
            List<IWeighted> clusters = _biomeData.BackgroundObjectClusters.Cast<IWeighted>().ToList();
            if (clusters.Count == 0) return;

            int numCols = map.GetNumCols();
            int tileX = 0;

            while (tileX < numCols)
            {
                BackgroundObjectCluster cluster = WeightedRandomization.Choose(clusters, MathUtils.random) as BackgroundObjectCluster;
                int clusterTiles = System.Math.Max(1, (int)(cluster._clusterWidth / Map.TILE_WIDTH));
                int count = MathUtils.random.Next(cluster._clusterMinCount, cluster._clusterMaxCount + 1);

                for (int i = 0; i < count; i++)
                {
                    int baseX = tileX + MathUtils.random.Next(clusterTiles);
                    if (baseX < numCols)
                    {
                        PlaceBackgroundObject(map, cluster, baseX);
                    }
                }

                tileX += clusterTiles + MathUtils.random.Next(clusterTiles + 1);
            }
        }

        /// <summary>
        /// Tall grass on grass-covered ground: the widest of the biome's three tall grasses that
        /// fits the level stretch (4, 2 or 1 tiles), with gaps left at random.
        /// </summary>
        public void GenerateBackgroundGrass(Map map)
        {
            int numCols = map.GetNumCols();
            int tileX = 0;

            while (tileX < numCols)
            {
                int tileY = map.GetHighestBlock(tileX);

                int run = 0;
                while (run < 4 && tileX + run < numCols && map.GetHighestBlock(tileX + run) == tileY && IsGrass(map.GetTileUnsafe(tileX + run, tileY)))
                {
                    run++;
                }

                if (run == 0)
                {
                    tileX++;
                    continue;
                }

                int width = run >= 4 ? 4 : (run >= 2 ? 2 : 1);
                string name = width == 4 ? _biomeData.TallGrass128Name : (width == 2 ? _biomeData.TallGrass64Name : _biomeData.TallGrass32Name);

                BackgroundObjectType type = Config.GetBackgroundObjectType(name);
                if (type != null && MathUtils.random.NextDouble() < TALL_GRASS_CHANCE)
                {
                    AddGroundScatter(map, type, 1f, tileX, tileY);
                }

                tileX += width;
            }
        }

        /// <summary>
        /// Small things lying on the surface tiles: a random scatter type, then a weighted pick
        /// from its list. A tile holds at most one piece of scatter.
        /// </summary>
        public void GenerateInitialGroundScatter(Map map)
        {
            List<List<BackgroundObjectType>> scatterLists = _biomeData.GroundScatterTypeDict.Values.Where(l => l.Count > 0).ToList();
            if (scatterLists.Count == 0) return;

            for (int tileX = 0; tileX < map.GetNumCols(); tileX++)
            {
                if (MathUtils.random.NextDouble() >= GROUND_SCATTER_CHANCE) continue;

                int tileY = map.GetHighestBlock(tileX);
                if (map.GetTileUnsafe(tileX, tileY) == null) continue;
                if (map.GetChunkAtTile(tileX, tileY).GetGroundScatterAtTile(tileX, tileY) != null) continue;

                List<BackgroundObjectType> scatterList = scatterLists[MathUtils.random.Next(scatterLists.Count)];
                BackgroundObjectType type = WeightedRandomization.Choose(scatterList.Cast<IWeighted>().ToList(), MathUtils.random) as BackgroundObjectType;
                float scale = (float)(MathUtils.random.NextDouble() * (type.MaxScale - type.MinScale) + type.MinScale);

                AddGroundScatter(map, type, scale, tileX, tileY);
            }
        }

        /// <summary>
        /// Grown trees on the soil of the surface, each column getting one with the given chance.
        /// </summary>
        public void GenerateInitialTrees(Map map, float chance)
        {
            for (int tileX = 0; tileX < map.GetNumCols(); tileX++)
            {
                if (MathUtils.random.NextDouble() >= chance) continue;

                int tileY = map.GetHighestBlock(tileX);
                if (!IsSoil(map.GetTileUnsafe(tileX, tileY))) continue;

                PlantTree(map, new Vector2(tileX * Map.TILE_WIDTH + Map.TILE_WIDTH / 2, tileY * Map.TILE_HEIGHT), MathUtils.random.Next(2, 4), MathUtils.random.Next(6, 12));
                tileX += MIN_TREE_SPACING;
            }
        }

        /// <summary>
        /// Bushes of any known kind and size on the soil of the surface, each column getting one
        /// with the given chance. They go into the save as they are planted.
        /// </summary>
        public void GenerateInitialBushes(Map map, float chance)
        {
            if (BiomeHandler.BushDataDict == null || BiomeHandler.BushDataDict.Count == 0) return;
            List<int> bushIDs = BiomeHandler.BushDataDict.Keys.ToList();

            for (int tileX = 0; tileX < map.GetNumCols(); tileX++)
            {
                if (MathUtils.random.NextDouble() >= chance) continue;

                int tileY = map.GetHighestBlock(tileX);
                if (!IsSoil(map.GetTileUnsafe(tileX, tileY))) continue;

                PlantBush(map, new Vector2(tileX * Map.TILE_WIDTH + Map.TILE_WIDTH / 2, tileY * Map.TILE_HEIGHT), bushIDs[MathUtils.random.Next(bushIDs.Count)], MathUtils.random.Next(0, 3));
            }
        }

        /// <summary>
        /// A tree whose trunk stands on baseCenter, put into the chunk there.
        /// </summary>
        public void PlantTree(Map map, Vector2 baseCenter, int trunkWidth, int numSegments)
        {
            Chunk chunk = map.GetChunkAtPoint(baseCenter);
            if (chunk == null) return;

            chunk.AddGrowingPlant(new Tree(map, baseCenter, trunkWidth, numSegments));
        }

        /// <summary>
        /// A bush of the given kind standing on baseCenter; size 0, 1 or 2 picks a small, medium
        /// or large trunk.
        /// </summary>
        public void PlantBush(Map map, Vector2 baseCenter, int bushID, int size)
        {
            BushData bushData = BiomeHandler.BushDataDict[bushID];

            map.AddBushToWorld(new Bush(map, baseCenter, bushData, size), true);
        }

        /// <summary>
        /// Picks an object of the cluster's type that fits the level ground starting at tileX and
        /// stands it there, its base on the surface.
        /// </summary>
        private void PlaceBackgroundObject(Map map, BackgroundObjectCluster cluster, int tileX)
        {
            int tileY = map.GetHighestBlock(tileX);
            Tile tile = map.GetTileUnsafe(tileX, tileY);
            if (tile == null) return;

            int baseTiles = 1;
            while (baseTiles < MAX_BASE_TILES && tileX + baseTiles < map.GetNumCols() && map.GetHighestBlock(tileX + baseTiles) == tileY)
            {
                baseTiles++;
            }

            BackgroundObjectType type = BiomeHandler.FindFittingBackgroundObject(_biomeData, cluster, baseTiles * Map.TILE_WIDTH, tile);
            if (type == null) return;

            float scale = BiomeHandler._lastScale;
            bool flipped = MathUtils.random.NextDouble() < 0.5;

            // A flipped sprite has its base mirrored too.
            int baseStartX = flipped ? type.SpriteBounds.Width - type.BaseEndX : type.BaseStartX;
            float x = tileX * Map.TILE_WIDTH - baseStartX * scale;
            float y = tileY * Map.TILE_HEIGHT - type.SpriteBounds.Height * scale;

            // Map files each object under the chunk of its centre, which must lie on the map.
            if (x < 0 || x + type.SpriteBounds.Width > map.GetNumCols() * Map.TILE_WIDTH || y < 0) return;

            _backgroundObjects.Add(new BackgroundObject(map, x, y, type.Texture, type.SpriteBounds, scale, flipped, type.ImageName));
        }

        /// <summary>
        /// Puts a piece of scatter on the tile at (tileX, tileY), its base centred on the tiles it
        /// covers; the chunk of that tile owns it, so it goes when the tile goes.
        /// </summary>
        private void AddGroundScatter(Map map, BackgroundObjectType type, float scale, int tileX, int tileY)
        {
            float baseCenter = (type.BaseStartX + type.BaseEndX) / 2f * scale;
            int coveredTiles = System.Math.Max(1, (int)System.Math.Ceiling((type.BaseEndX - type.BaseStartX) * scale / Map.TILE_WIDTH));

            float x = tileX * Map.TILE_WIDTH + coveredTiles * Map.TILE_WIDTH / 2f - baseCenter;
            float y = tileY * Map.TILE_HEIGHT - type.SpriteBounds.Height * scale;

            BackgroundObject scatter = new BackgroundObject(map, x, y, type.Texture, type.SpriteBounds, scale, MathUtils.random.NextDouble() < 0.5, type.ImageName);
            scatter.TileX = tileX;
            scatter.TileY = tileY;

            map.GetChunkAtTile(tileX, tileY).AddGroundScatter(scatter);
        }

        private static bool IsGrass(Tile tile)
        {
            return tile != null && tile.CoveringType == CoveringType.GRASS;
        }

        private static bool IsSoil(Tile tile)
        {
            return tile != null && tile.TileID == (int)TileType.TILE_DIRT;
        }

        #endregion Generation

        #region Drawing

        /// <summary>
        /// The scenery of the chunks round the player.
        /// </summary>
        public void DrawStaticBackgroundObjects(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Map map)
        {
            foreach (Chunk chunk in map.GetChunkAndSurroundingChunks(SpaceGame._playerEntity.CurGlobalCenter))
            {
                foreach (Entity staticEntity in chunk.StaticEntities)
                {
                    staticEntity.Draw(spriteBatch, screenGameFieldPosition);
                }
            }
        }

        /// <summary>
        /// The tree line flora of the chunks round the player.
        /// </summary>
        public void DrawTreeLine(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            foreach (Chunk chunk in SpaceGame._map.GetChunkAndSurroundingChunks(SpaceGame._playerEntity.CurGlobalCenter))
            {
                foreach (TreeLineFlora treeLineFlora in chunk.TreeLineFloras)
                {
                    treeLineFlora.Draw(spriteBatch, screenGameFieldPosition);
                }
            }
        }

        /// <summary>
        /// What grows or goes as the world changes: the ground scatter and the growing plants of
        /// the chunks round the player.
        /// </summary>
        public void DrawDynamicFoliage(Map map, SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            foreach (Chunk chunk in map.GetChunkAndSurroundingChunks(SpaceGame._playerEntity.CurGlobalCenter))
            {
                foreach (BackgroundObject scatter in chunk.GroundScatter)
                {
                    scatter.Draw(spriteBatch, screenGameFieldPosition);
                }

                foreach (GrowingPlant growingPlant in chunk.GrowingPlants)
                {
                    growingPlant.Draw(spriteBatch, screenGameFieldPosition);
                }
            }
        }

        #endregion Drawing
    }
}
