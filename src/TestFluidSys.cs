using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;

namespace SpaceGame
{
    /// <summary>
    /// Cellular water on the foreground tile grid. Each open cell holds from 0 (dry) to about 1
    /// (full) water; every step water falls into the open cell below and then levels out with its
    /// open left and right neighbours. Only wet cells are stored. Water enters through tile
    /// changes that carry fluid content, and a placed tile pushes the water out of its cell.
    /// </summary>
    class TestFluidSys
    {
        private const float FULL = 1f;
        /// <summary>
        /// Cells left with less than this dry up, so thin films do not spread forever.
        /// </summary>
        private const float MIN_WATER = 0.005f;
        /// <summary>
        /// Share of the level difference passed to each side neighbour per step.
        /// </summary>
        private const float SPREAD = 0.25f;
        private const double STEP_TIME_MS = 50;

        private static readonly Color WATER_COLOR = new Color(40, 100, 220);

        private Map _map;
        private Dictionary<Point, float> _water = new Dictionary<Point, float>();
        private double _timeSinceStep = 0;
        private Texture2D _pixel;

        public TestFluidSys(Map map)
        {
            _map = map;
            _map.TileChange += OnTileChange;
        }

        /// <summary>
        /// A tile change sets its cell's water to the content it carries. A placed tile carries
        /// none, so the water in its cell is pushed out.
        /// </summary>
        private void OnTileChange(Object map, TileChangeEventArgs e)
        {
            SetWater(new Point(e.x, e.y), e.fluidContent);
        }

        private float GetWater(int tileX, int tileY)
        {
            float amount;
            _water.TryGetValue(new Point(MathUtils.LoopInt(_map.GetNumCols(), tileX), tileY), out amount);
            return amount;
        }

        private void SetWater(Point cell, float amount)
        {
            if (amount < MIN_WATER)
            {
                _water.Remove(cell);
            }
            else
            {
                _water[cell] = amount;
            }
        }

        /// <summary>
        /// Runs one step for each STEP_TIME_MS of game time passed, plus extraSteps more, so the
        /// water moves at the same speed at any frame rate.
        /// </summary>
        public void Update(int extraSteps, GameTime gameTime)
        {
            _timeSinceStep += gameTime.ElapsedGameTime.TotalMilliseconds;
            int steps = extraSteps;
            while (_timeSinceStep >= STEP_TIME_MS)
            {
                _timeSinceStep -= STEP_TIME_MS;
                steps++;
            }

            for (int i = 0; i < steps; i++)
            {
                Step();
            }
        }

        /// <summary>
        /// Every flow is worked out from the levels at the start of the step and only moves water
        /// from one cell to another, so the total amount is kept.
        /// </summary>
        private void Step()
        {
            if (_water.Count == 0)
            {
                return;
            }

            Dictionary<Point, float> next = new Dictionary<Point, float>(_water);
            foreach (KeyValuePair<Point, float> cell in _water)
            {
                Point p = cell.Key;
                float remaining = cell.Value;

                Point below = new Point(p.X, p.Y + 1);
                if (IsOpen(below))
                {
                    float fall = Math.Min(remaining, FULL - Level(_water, below));
                    if (fall > 0)
                    {
                        Move(next, p, below, fall);
                        remaining -= fall;
                    }
                }

                // Only the higher cell of a pair passes water, so each pair is settled once.
                foreach (int side in new int[] { -1, 1 })
                {
                    Point neighbour = new Point(MathUtils.LoopInt(_map.GetNumCols(), p.X + side), p.Y);
                    if (IsOpen(neighbour))
                    {
                        float difference = remaining - Level(_water, neighbour);
                        if (difference > 0)
                        {
                            Move(next, p, neighbour, difference * SPREAD);
                        }
                    }
                }
            }

            _water.Clear();
            foreach (KeyValuePair<Point, float> cell in next)
            {
                SetWater(cell.Key, cell.Value);
            }
        }

        private static float Level(Dictionary<Point, float> water, Point cell)
        {
            float amount;
            water.TryGetValue(cell, out amount);
            return amount;
        }

        private static void Move(Dictionary<Point, float> water, Point from, Point to, float amount)
        {
            water[from] = Level(water, from) - amount;
            water[to] = Level(water, to) + amount;
        }

        /// <summary>
        /// Open means inside the map rows and free of a foreground tile. Rows above and below the
        /// map hold no water.
        /// </summary>
        private bool IsOpen(Point cell)
        {
            return cell.Y >= 0 && cell.Y < _map.GetNumRows() && _map.GetTileUnsafe(cell.X, cell.Y) == null;
        }

        /// <summary>
        /// Draws every wet cell on screen as a block that fills the cell from the bottom up to its
        /// water level.
        /// </summary>
        public void drawBlocky(SpriteBatch spriteBatch, float playerX, float playerY, int playerWidth, int playerHeight, int screenWidth, int screenHeight, Map map)
        {
            Texture2D pixel = GetPixel(spriteBatch);
            DrawVisibleCells(playerX, playerY, playerWidth, playerHeight, screenWidth, screenHeight, map, (tileX, tileY, drawX, drawY) =>
            {
                int height = WaterHeight(GetWater(tileX, tileY));
                spriteBatch.Draw(pixel, new Rectangle((int)drawX, (int)drawY + Map.TILE_HEIGHT - height, Map.TILE_WIDTH, height), WATER_COLOR);
            });
        }

        /// <summary>
        /// Like drawBlocky, but the surface runs smoothly from cell to cell: each cell is drawn as
        /// four strips whose heights blend toward the left and right neighbours' levels.
        /// </summary>
        public void drawNew(SpriteBatch spriteBatch, float playerX, float playerY, int playerWidth, int playerHeight, int screenWidth, int screenHeight, Map map)
        {
            const int STRIPS = 4;
            Texture2D pixel = GetPixel(spriteBatch);
            DrawVisibleCells(playerX, playerY, playerWidth, playerHeight, screenWidth, screenHeight, map, (tileX, tileY, drawX, drawY) =>
            {
                float level = Math.Min(GetWater(tileX, tileY), FULL);
                // At an edge the surface is halfway to the neighbour's level. A dry neighbour
                // counts as level with this cell, so water meets walls flat.
                float left = EdgeLevel(level, tileX - 1, tileY);
                float right = EdgeLevel(level, tileX + 1, tileY);
                int stripWidth = Map.TILE_WIDTH / STRIPS;
                for (int i = 0; i < STRIPS; i++)
                {
                    // The strip centre's place across the cell, from -0.5 at the left edge to 0.5
                    // at the right edge; the level runs from the cell's own at the centre to the
                    // edge level.
                    float t = (i + 0.5f) / STRIPS - 0.5f;
                    float stripLevel = t < 0 ? MathUtils.lerp(-2 * t, level, left) : MathUtils.lerp(2 * t, level, right);
                    int height = WaterHeight(stripLevel);
                    spriteBatch.Draw(pixel, new Rectangle((int)drawX + i * stripWidth, (int)drawY + Map.TILE_HEIGHT - height, stripWidth, height), WATER_COLOR);
                }
            });
        }

        private float EdgeLevel(float level, int neighbourX, int neighbourY)
        {
            float neighbour = Math.Min(GetWater(neighbourX, neighbourY), FULL);
            return neighbour > 0 ? (level + neighbour) / 2 : level;
        }

        private static int WaterHeight(float level)
        {
            return (int)Math.Ceiling(Math.Min(level, FULL) * Map.TILE_HEIGHT);
        }

        /// <summary>
        /// Calls draw for each wet cell in the view centred on the player, with the cell's screen
        /// position. Columns wrap like the map.
        /// </summary>
        private void DrawVisibleCells(float playerX, float playerY, int playerWidth, int playerHeight, int screenWidth, int screenHeight, Map map, Action<int, int, float, float> draw)
        {
            if (_water.Count == 0)
            {
                return;
            }

            float viewLeft = playerX + playerWidth / 2f - screenWidth / 2f + CameraHandler._cameraOffset.X + CameraHandler._screenShakeOffset.X;
            float viewTop = playerY + playerHeight / 2f - screenHeight / 2f + CameraHandler._cameraOffset.Y + CameraHandler._screenShakeOffset.Y;
            int firstX = (int)Math.Floor(viewLeft / Map.TILE_WIDTH);
            int firstY = Math.Max(0, (int)Math.Floor(viewTop / Map.TILE_HEIGHT));
            int lastX = (int)Math.Floor((viewLeft + screenWidth) / Map.TILE_WIDTH);
            int lastY = Math.Min(map.GetNumRows() - 1, (int)Math.Floor((viewTop + screenHeight) / Map.TILE_HEIGHT));

            for (int tileY = firstY; tileY <= lastY; tileY++)
            {
                for (int tileX = firstX; tileX <= lastX; tileX++)
                {
                    if (GetWater(tileX, tileY) > 0)
                    {
                        draw(tileX, tileY, tileX * Map.TILE_WIDTH - viewLeft, tileY * Map.TILE_HEIGHT - viewTop);
                    }
                }
            }
        }

        private Texture2D GetPixel(SpriteBatch spriteBatch)
        {
            if (_pixel == null)
            {
                _pixel = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                _pixel.SetData(new Color[] { Color.White });
            }
            return _pixel;
        }
    }
}
