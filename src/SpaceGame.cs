/*
 * The Game subclass that owns the graphics device manager and one current State, and exposes much
 * of the game through static fields and methods. The constructor sets a windowed 1280 by 720 back
 * buffer. Initialize sets up the static handlers, creates the client and server, enters
 * StartMenuState and then applies the saved resolution, screen mode, anti-aliasing, shadow and
 * volume settings. Update and Draw forward each frame to the current state. The world methods load
 * or generate a Map while posting progress lines to MapLoadingState.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SpaceGame.Entities;
using SpaceGame.IO;
using System.Collections.Concurrent;
using SpaceGame.States;
using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;
using SpaceGame.Utils;
using SpaceGame.Network;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using SpaceGame.Audio;
using SpaceGame.Particles;
using ProjectMercury;
using SpaceGame.UI;
using SpaceGame.UI.Containers;
using SpaceGame.Maps;

namespace SpaceGame
{
    class SpaceGame : Game
    {
        /// <summary>
        /// Only read and written through the GameRunning property; nothing here sets it.
        /// </summary>
        private static bool _gameRunning = false;

        #region Fields & Variables

        private static GraphicsDeviceManager _graphicsDeviceManager;
        public static Hud _hud;
        public static Map _map;
        public static PlayerEntity _playerEntity;

        public static Server _server;
        public static Client _client;

        /// <summary>
        /// Set in the constructor; QuitGame and HasFocus use it, so they need a constructed game.
        /// </summary>
        private static SpaceGame _instance;
        public static CargoHoldContainer _bank; // This is something you access globally.
        public static CreativeContainer _creativeContainer;

        public static bool DEBUGCLEAN = false;

        /// <summary>
        /// The constructor's starting back buffer size; ChangeResolution overwrites both values
        /// once a state exists.
        /// </summary>
        public static int SCREEN_WIDTH = 1280;
        public static int SCREEN_HEIGHT = 720;

        public static GameTime _curGameTime;
        public static long _curTime;
        public static bool _paused = false;
        public static Stopwatch _stopWatch = new Stopwatch();

        public static bool _inGameMenuOpen = false;

        // Holds the current state we're in.
        private static State _curState;

        private static GraphicsDevice _graphicsDevice;
        public static GameWindow _gameWindow;

        #endregion

        public SpaceGame()
        {
            // Stores this instance so the static QuitGame and HasFocus can reach it.
            _instance = this;

            _graphicsDeviceManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            _graphicsDeviceManager.PreferredBackBufferWidth = SCREEN_WIDTH;
            _graphicsDeviceManager.PreferredBackBufferHeight = SCREEN_HEIGHT;
            // The device is made without multisampling, which a display without it (a virtual
            // one) would fail to make at all, unlike in XNA; Initialize then applies the saved
            // anti-aliasing setting.
            _graphicsDeviceManager.PreferMultiSampling = false;

            _graphicsDeviceManager.IsFullScreen = false;
            _graphicsDeviceManager.ApplyChanges();
        }

        #region Initialization

        protected override void Initialize()
        {
            IOHandler.Initialize();
            GeomUtils.Initialize();
            MathUtils.Initialize();
            AudioHandler.Initialize();

            ContentHandler.Initialize(this.Services, Content.RootDirectory, Content);
            GraphicsUtils.Initialize();

            NewHUD.Initialize();
            ParticleHandler.Initialize(_graphicsDeviceManager, Content);
            Graphics.Initialize(GraphicsDevice);
            EventInput.Initialize(Window);

            IsMouseVisible = true;

            _client = new Client();
            _server = new Server();

            // Game.Initialize creates the device and calls LoadContent, so config and song data
            // load here, before the start menu state is set below.
            base.Initialize();

            // Captured only after base.Initialize has made the device. SetState passes these to
            // each state, so calling it before this point would hand the state null.
            _graphicsDevice = GraphicsDevice;
            _gameWindow = Window;

            // Set starting game state.
            SetState(new StartMenuState());
            // ChangeResolution does nothing while no state exists, so it has to follow SetState.
            ChangeResolution(IO.Settings.ResolutionX, IO.Settings.ResolutionY);

            // Any saved index other than 0 or 1 leaves the windowed mode set in the constructor.
            switch (IO.Settings.ScreenModeIndex)
            {
                case 0:
                    SetFullscreen(false);
                    break;
                case 1:
                    SetFullscreen(true);
                    break;
            }

            // As with screen mode, an index other than 0 or 1 changes nothing here.
            SetAntiAliasing(IO.Settings.AntiAliasingIndex);
            SetShadowQuality(IO.Settings.ShadowQualityIndex);
            // Saved volumes are divided by 11 to get the value passed on, e.g. a setting of 11
            // gives 1.0 and 5 gives about 0.45.
            AudioHandler.SetCategoryVolume("Default", IO.Settings.SoundFXVolume / 11.0f);
            AudioHandler.SetMusicVolume(IO.Settings.MusicVolume / 11.0f);
        }

        protected override void LoadContent()
        {
            Config.LoadData();
            // Every song record from the config is registered before AudioHandler.LoadContent
            // runs.
            foreach (XML.SongData songData in Config.GetSongDatas())
            {
                AudioHandler.AddSongData(songData);
            }
            AudioHandler.LoadContent();
        }

        #endregion

        #region Tick Methods (Update, Draw)
        protected override void Update(GameTime gameTime)
        {
            _curGameTime = gameTime;
            // DateTime.ToFileTime gives local time in 100-nanosecond ticks since 1601 UTC, kept
            // for other code to read.
            _curTime = DateTime.Now.ToFileTime();

            // Frames before a state has been set are skipped rather than failing.
            if (_curState != null)
            {
                _curState.Update(gameTime);
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            if (_curState != null)
            {
                _curState.Draw(gameTime);
            }
        }

        protected override void UnloadContent()
        {

        }
        #endregion
        #region Exit
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            if (_curState != null)
            {
                // Ends the current state on exit but, unlike SetState, does not dispose it.
                _curState.End();
            }

            Console.WriteLine("Exiting");
            base.OnExiting(sender, args);
        }
        #endregion

        #region Settings Modification
        public static void ChangeResolution(int width, int height)
        {
            // With no current state nothing changes, not even SCREEN_WIDTH and SCREEN_HEIGHT.
            if (_curState != null)
            {
                SCREEN_WIDTH = width;
                SCREEN_HEIGHT = height;
                _graphicsDeviceManager.PreferredBackBufferWidth = SCREEN_WIDTH;
                _graphicsDeviceManager.PreferredBackBufferHeight = SCREEN_HEIGHT;
                _graphicsDeviceManager.ApplyChanges();

                // The back buffer is resized first, then the state and Graphics are given the new
                // size.
                _curState.ChangeResolution(width, height);
                Graphics.ChangeResolution(width, height);
            }
        }

        public static void SetFullscreen(bool full)
        {
            // Both branches set IsFullScreen to the argument and apply it at once.
            if (full)
            {
                _graphicsDeviceManager.IsFullScreen = true;
                _graphicsDeviceManager.ApplyChanges();
            }
            else
            {
                _graphicsDeviceManager.IsFullScreen = false;
                _graphicsDeviceManager.ApplyChanges();
            }
        }

        public static void SetAntiAliasing(int antiAliasingIndex)
        {
            // Only 0 (off) and 1 (on) are recognized; other indices leave multisampling as it was.
            switch (antiAliasingIndex)
            {
                case 0:
                    _graphicsDeviceManager.PreferMultiSampling = false;
                    _graphicsDeviceManager.ApplyChanges();
                    break;
                case 1:
                    _graphicsDeviceManager.PreferMultiSampling = true;
                    _graphicsDeviceManager.ApplyChanges();
                    break;
            }
        }

        public static void SetShadowQuality(int shadowQualityIndex)
        {
            switch (shadowQualityIndex)
            {
                case 0:
                    // The shadow setting is kept as a flag on GameInput; indices other than 0 or 1
                    // leave it unchanged.
                    GameInput.goodLighting = false;
                    break;
                case 1:
                    GameInput.goodLighting = true;
                    break;
            }
        }

        /// <summary>
        /// Sets the current game state, assuming the game is currently running.
        /// </summary>
        /// <param name="state"></param>
        public static void SetState(State state)
        {
            // Ends the current state.
            if (_curState != null)
            {
                // The old state is ended and then disposed, so a state instance cannot be set
                // again after being replaced.
                _curState.End();
                _curState.Dispose();
            }

            // Changes the current state.
            _curState = state;
            // Initialize, LoadContent and Start run in this order on the new state, using the
            // stored device and window, which stay null until the game's Initialize has captured
            // them.
            _curState.Initialize(_graphicsDevice, _gameWindow);
            _curState.LoadContent(_graphicsDevice);
            _curState.Start();
        }

        public static State GetState()
        {
            return _curState;
        }
        #endregion

        /// <summary>
        /// Loads a saved world from the current universe in NewSaveHandler and readies it step by
        /// step, opening and finishing a MapLoadingState line around each step: chunks, map setup,
        /// stored creatures, chunk setup and the parallax background.
        /// </summary>
        public static Map LoadWorld(String worldName)
        {
            MapLoadingState.AddLoadingTextLine("Loading Chunks", "loadingchunks", true);
            Map map = NewSaveHandler.RetrieveWorld(NewSaveHandler.UniverseName, worldName);
            MapLoadingState.FinishTextLine("loadingchunks");
            MapLoadingState.AddLoadingTextLine("Initializing Map", "initmap", false);
            map.Initialize();
            MapLoadingState.FinishTextLine("initmap");

            MapLoadingState.AddLoadingTextLine("Loading Creatures", "loadcreatures", false);
            List<LivingEntity> retrievedEntities = NewSaveHandler.RetrieveLivingEntities(map, map.UniverseName);
            foreach (LivingEntity ll in retrievedEntities)
            {
                map.AddMobToWorld(ll, false);
            }
            // Spawning is turned on only after all stored creatures have been added back.
            map.SpawningEnabled = true;
            MapLoadingState.FinishTextLine("loadcreatures");

            MapLoadingState.AddLoadingTextLine("Initializing Chunks", "initchunks", false);
            map.InitializeChunks();
            MapLoadingState.FinishTextLine("initchunks");

            MapLoadingState.AddLoadingTextLine("Initializing Background", "initback", false);
            map.ParallaxMap.Generate();
            MapLoadingState.FinishTextLine("initback");

            // Return the map that was created.
            return map;
        }

        /// <summary>
        /// Follows the same steps as LoadWorld, but takes the universe and map name from mapData.
        /// Creatures are looked up by mapData's universe name, not by the loaded map's
        /// UniverseName.
        /// </summary>
        public static Map LoadWorldFromData(MapData mapData)
        {
            MapLoadingState.AddLoadingTextLine("Loading Chunks", "loadingchunks", true);
            Map map = NewSaveHandler.RetrieveWorld(mapData._universeName, mapData._mapName);
            MapLoadingState.FinishTextLine("loadingchunks");
            MapLoadingState.AddLoadingTextLine("Initializing Map", "initmap", false);
            map.Initialize();
            MapLoadingState.FinishTextLine("initmap");

            MapLoadingState.AddLoadingTextLine("Loading Creatures", "loadcreatures", false);
            List<LivingEntity> retrievedEntities = NewSaveHandler.RetrieveLivingEntities(map, mapData._universeName);
            foreach (LivingEntity ll in retrievedEntities)
            {
                map.AddMobToWorld(ll, false);
            }
            map.SpawningEnabled = true;
            MapLoadingState.FinishTextLine("loadcreatures");

            MapLoadingState.AddLoadingTextLine("Initializing Chunks", "initchunks", false);
            map.InitializeChunks();
            MapLoadingState.FinishTextLine("initchunks");

            MapLoadingState.AddLoadingTextLine("Initializing Background", "initback", false);
            map.ParallaxMap.Generate();
            MapLoadingState.FinishTextLine("initback");

            // Return the map that was created.
            return map;
        }

        /// <summary>
        /// Builds, saves and readies a new map. The size picks the chunk grid passed to Prepare:
        /// SMALL 16x16, MEDIUM 32x16, LARGE 64x16. A size outside these three skips Prepare. The
        /// map is then generated, initialized and inserted into the save. Post-insert generation
        /// follows, and every chunk gets the map's MapId before the chunks and background are set
        /// up.
        /// </summary>
        public static Map CreateNewMap(String worldName, MapSize mapSize, MapGenType mapType, String universeName)
        {
            Map world = new Map();
            world.UniverseName = universeName;
            Chunk chunk;
            switch (mapSize)
            {
                case MapSize.SMALL:
                    world.Prepare(16, 16);
                    break;
                case MapSize.MEDIUM:
                    world.Prepare(32, 16);
                    break;
                case MapSize.LARGE:
                    world.Prepare(64, 16);
                    break;
            }
            world.Generate(mapType);
            world.Initialize();

            MapLoadingState.AddLoadingTextLine("Saving Map", "savingmap", false);
            NewSaveHandler.InsertNewWorld(universeName, worldName, world);
            world.GeneratePostInsert();
            MapLoadingState.FinishTextLine("savingmap");
            // Walks both dimensions of the chunk array from lower to upper bound, so every chunk
            // is visited. They receive MapId only after InsertNewWorld and GeneratePostInsert have
            // run.
            for (int i = world._chunks.GetLowerBound(0); i <= world._chunks.GetUpperBound(0); i++)
            {
                for (int j = world._chunks.GetLowerBound(1); j <= world._chunks.GetUpperBound(1); j++)
                {
                    chunk = world._chunks[i, j];
                    chunk.MapId = world.MapId;
                }
            }

            world.InitializeChunks();
            world.ParallaxMap.Generate();
            return world;
        }

        /// <summary>
        /// Always builds a 16 by 16 map.
        /// </summary>
        public static Map CreateNewMapFromData(MapData mapData)
        {
            Map world = new Map();
            world.Prepare(16, 16);
            // Unlike CreateNewMap, UniverseName is set after Generate and Initialize here, so
            // those steps run before the map has its universe name.
            world.Generate(mapData._mapGenType);
            world.Initialize();
            world.UniverseName = mapData._universeName;

            MapLoadingState.AddLoadingTextLine("Saving Map", "savingmap", false);
            NewSaveHandler.InsertNewWorld(mapData._universeName, mapData._mapName, world);
            world.GeneratePostInsert();
            MapLoadingState.FinishTextLine("savingmap");
            Chunk chunk;
            for (int i = world._chunks.GetLowerBound(0); i <= world._chunks.GetUpperBound(0); i++)
            {
                for (int j = world._chunks.GetLowerBound(1); j <= world._chunks.GetUpperBound(1); j++)
                {
                    chunk = world._chunks[i, j];
                    chunk.MapId = world.MapId;
                }
            }

            world.InitializeChunks();
            world.ParallaxMap.Generate();
            return world;
        }

        public static void QuitGame()
        {
            // Asks the running game to exit, which leads to OnExiting ending the current state.
            _instance.Exit();
        }

        public static bool HasFocus()
        {
            // IsActive is true while the game window has focus.
            return _instance.IsActive;
        }

        public static bool GameRunning { get { return _gameRunning; } set { _gameRunning = value; } }

        public static GraphicsAdapter GetGraphicsAdapter()
        {
            return GraphicsAdapter.DefaultAdapter;
        }

        public static GraphicsDevice GetGraphicsDevice()
        {
            // Null until Initialize has stored the device.
            return _graphicsDevice;
        }
    }
}
