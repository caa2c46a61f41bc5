/*
 * Loading screen that draws a starfield, a title with cycling dots and a checklist of progress
 * lines while a map is loaded or generated on a thread-pool thread. LoadMap and CreateNewMap queue
 * the work and return at once. The worker sets the title through SetLoadingText and finally stores
 * its map in SpaceGame._map. Update polls that field: the first frame it is non-null marks loading
 * finished, and the following Update switches to a new GameState. The progress lines are static,
 * so loader code can add, update and finish them by id; the add and set methods do nothing until
 * Initialize creates the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Threading;

using SpaceGame.UI.Menus;
using SpaceGame.States;
using SpaceGame.Maps;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.States.MapLoadingStateStuff;

namespace SpaceGame.States
{
    class MapLoadingState : State
    {
        /// <summary>
        /// Title drawn above the progress lines. It is static so worker threads can change it
        /// through SetLoadingText.
        /// </summary>
        static private string _loadingText = "";

        /// <summary>
        /// Every 200 ms another dot is added to the title, cycling from 0 to 3 dots.
        /// </summary>
        private const float PERIOD_TIME_MS = 200;

        private GraphicsDevice _graphicsDevice;
        private SpriteBatch _spriteBatch;
        private Texture2D _backgroundTexture;
        private Texture2D _checkTexture;

        private int _numPeriods;
        private float _curPeriodTimeMS;

        /// <summary>
        /// Null until Initialize, which creates a fresh list and so drops lines from any earlier
        /// loading screen.
        /// </summary>
        static private List<LoadingTextLine> _loadingTextLines;

        /// <summary>
        /// Set on the first Update that sees a map; the switch to GameState waits for the next
        /// Update.
        /// </summary>
        private bool _finishedLoading = false;
        private bool _centerPlayer = true;

        public MapLoadingState(bool centerPlayer)
        {
            _centerPlayer = centerPlayer;
        }

        public override void Initialize(GraphicsDevice graphicsDevice, GameWindow gameWindow)
        {
            base.Initialize(graphicsDevice, gameWindow);

            _graphicsDevice = graphicsDevice;
            _spriteBatch = new SpriteBatch(graphicsDevice);

            _loadingTextLines = new List<LoadingTextLine>();
        }
        
        public override void LoadContent(GraphicsDevice graphicsDevice)
        {
            base.LoadContent(graphicsDevice);

            _backgroundTexture = ContentHandler.GetTexture("Sprites/Background/stars_new");
            _checkTexture = ContentHandler.GetTexture("Sprites/check");
        }
        
        public override void Dispose()
        { 
            base.Dispose();
        }
        
        public override void Start()
        {
            base.Start();
            _curPeriodTimeMS = PERIOD_TIME_MS;
        }
        
        public override void End()
        {
            base.End();
        }
        
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (!_finishedLoading)
            {
                // Any map already in SpaceGame._map counts as finished, so the field must be null
                // when a load starts for the screen to wait for the new map.
                if (SpaceGame._map != null)
                {
                    Logger.WriteLine("Finished loading map: " + SpaceGame._map.Name);
                    _finishedLoading = true;
                    _numPeriods = 0;
                }
                else
                {
                    // The timer is reset to the full period instead of carrying over the
                    // overshoot, so on slow frames the dots advance a little less often than every
                    // 200 ms.
                    _curPeriodTimeMS -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (_curPeriodTimeMS <= 0)
                    {
                        _curPeriodTimeMS = PERIOD_TIME_MS;
                        _numPeriods++;
                        if (_numPeriods > 3)
                        {
                            _numPeriods = 0;
                        }
                    }
                }
            }
            else
            {
                if (SpaceGame._map != null)
                {
                    Logger.WriteLine("Switching state to GameState for map: " + SpaceGame._map.Name);
                    SpaceGame.SetState(new GameState(_centerPlayer));
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            _graphicsDevice.Clear(Color.Black);
            Vector2 fixedPos = new Vector2(SpaceGame.SCREEN_WIDTH / 2, SpaceGame.SCREEN_HEIGHT / 2);

            _spriteBatch.Begin();
            _spriteBatch.Draw(_backgroundTexture, fixedPos,
                _backgroundTexture.Bounds, Color.White, 0.0f,
                new Vector2(_backgroundTexture.Bounds.Width / 2, _backgroundTexture.Bounds.Height / 2), 1.0f,
                SpriteEffects.None, 0.0f);

            string drawLoadingText = _loadingText;
            // Measured before the dots are appended, so the title's left edge stays put while the
            // dots grow to its right.
            Vector2 titleTextSize = ContentHandler._titleFont.MeasureString(drawLoadingText);

            for (int i = 0; i < _numPeriods; ++i)
            {
                drawLoadingText += ".";
            }

            Graphics.DrawStrokedString(_spriteBatch, ContentHandler._titleFont, drawLoadingText, fixedPos+
                new Vector2((int)(-titleTextSize.X / 2), 0), Color.Cyan, Color.Black);

            int numLoadingTextLines = _loadingTextLines.Count;
            for (int i = 0; i < numLoadingTextLines; ++i)
            {
                LoadingTextLine loadingTextLine = _loadingTextLines[i];
                string curLoadingLine = loadingTextLine.GetCompiledTextLine();

                Vector2 textSize = ContentHandler._spriteFont.MeasureString(curLoadingLine);
                // Lines start 20 units below the screen center and sit 10 apart, each centered on
                // its own width.
                Graphics.DrawStrokedString(_spriteBatch, curLoadingLine, fixedPos +
                    new Vector2((int)(-textSize.X / 2), 20 + i * 10), Color.Cyan);

                if (loadingTextLine.IsFinished())
                {
                    _spriteBatch.Draw(_checkTexture, 
                        new Vector2((int)(fixedPos.X + (textSize.X / 2) + 5),
                            (int)(fixedPos.Y - (_checkTexture.Height / 2) + 25 + i * 10)), 
                        _checkTexture.Bounds, Color.Cyan);
                }
            }

            _spriteBatch.End();
        }

        /// <summary>
        /// Queues the load on the thread pool and returns at once; the only sign of completion is
        /// SpaceGame._map being set.
        /// </summary>
        public void LoadMap(string mapName)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                ThreadedLoadMap), mapName);
        }

        public void LoadMap(MapData mapData)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                ThreadedLoadMapFromData), mapData);
        }

        public void CreateNewMap(string mapName, MapSize mapSize, MapGenType worldGenType)
        {
            Logger.WriteLine("Starting new thread for creating map: "+mapName);

            CreateNewMapState createNewMapState = new CreateNewMapState(mapName, mapSize, worldGenType);

            ThreadPool.QueueUserWorkItem(new WaitCallback(
                ThreadedCreateNewMap), createNewMapState);
        }

        /// <summary>
        /// Runs on a thread-pool thread; stateInfo is the map name string queued by LoadMap.
        /// </summary>
        private void ThreadedLoadMap(Object stateInfo)
        {
            SetLoadingText("Loading Map");

            string mapName = (string)stateInfo;

            Map map = SpaceGame.LoadWorld(mapName);
            SpaceGame._map = map;
        }

        private void ThreadedLoadMapFromData(Object stateInfo)
        {
            SetLoadingText("Loading Map");

            MapData mapData = (MapData)stateInfo;

            Map map = SpaceGame.LoadWorldFromData(mapData);
            // UniverseName is copied from the data before the map is stored in SpaceGame._map, the
            // field Update polls.
            map.UniverseName = mapData._universeName;
            SpaceGame._map = map;
        }

        private void ThreadedCreateNewMap(Object stateInfo)
        {
            SetLoadingText("Generating Map");

            // The as cast gives null for anything but the CreateNewMapState queued by
            // CreateNewMap.
            CreateNewMapState createNewMapState = stateInfo as CreateNewMapState;

            string mapName = createNewMapState._mapName;
            MapSize mapSize = createNewMapState._mapSize;

            Logger.WriteLine("ThreadedCreateMap - starting for map: " + mapName);

            MapGenType worldGenType = createNewMapState._worldGenType;
            Map map = SpaceGame.CreateNewMap(mapName, mapSize, worldGenType, "sandbox");

            SpaceGame._map = map;

            Logger.WriteLine("ThreadedCreateMap - finished creating map: " + mapName);
        }

        static public void SetLoadingText(string loadingText)
        {
            _loadingText = loadingText;
        }

        /// <summary>
        /// Unlike the other line methods, this one has no null check, so Initialize must have run.
        /// </summary>
        static public void ClearLoadingStrings()
        {
            _loadingTextLines.Clear();
        }

        /// <summary>
        /// Adds a line with a null id, which the id-based update and finish methods never match, so
        /// this line cannot be changed later.
        /// </summary>
        static public void AddLoadingTextLine(string loadingString)
        {
            AddLoadingTextLine(loadingString, null, false);
        }

        static public void AddLoadingTextLine(string loadingString, string id, bool hasPercent)
        {
            if (_loadingTextLines == null)
            {
                return;
            }

            LoadingTextLine textLine = new LoadingTextLine(loadingString, id, hasPercent);
            _loadingTextLines.Add(textLine);
        }

        /// <summary>
        /// Updates every line whose id equals the given one, not only the first, and skips lines
        /// with a null id. SetLoadingTextLine and FinishTextLine match lines the same way.
        /// </summary>
        static public void SetLoadingTextLinePercent(string id, int percent)
        {
            if (_loadingTextLines == null)
            {
                return;
            }

            foreach (LoadingTextLine textLine in _loadingTextLines)
            {
                if (textLine.GetID() != null)
                {
                    if (textLine.GetID() == id)
                    {
                        textLine.SetPercent(percent);
                    }
                }
            }
        }

        static public void SetLoadingTextLine(string id, string message, bool hasPercent)
        {
            if (_loadingTextLines == null)
            {
                return;
            }

            foreach (LoadingTextLine textLine in _loadingTextLines)
            {
                if (textLine.GetID() != null)
                {
                    if (textLine.GetID() == id)
                    {
                        textLine.SetMessage(message, hasPercent);
                    }
                }
            }
        }

        static public void FinishTextLine(string id)
        {
            if (_loadingTextLines != null)
            {
                foreach (LoadingTextLine textLine in _loadingTextLines)
                {
                    if (textLine.GetID() != null)
                    {
                        if (textLine.GetID() == id)
                        {
                            textLine.SetFinished(true);
                        }
                    }
                }
            }
        }
    }
}
