/*
 * Runs a play session as a screen state. Initialize and LoadContent build the render targets, the
 * blur shader, the HUD and the particle cache. Start restores the map's ID counters, the player,
 * the items and the bank from the saves, then brings up the server and client; End saves and stops
 * the server, and Dispose clears the shared static world. Each frame, Update drives input,
 * networking, lighting, simulation and any cutscene through the static SpaceGame fields. Draw
 * composes water, background, foreground and shadow layers in render targets before the HUD and
 * overlays reach the back buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SpaceGame.States
{
    /// <summary>
    /// The world, player, HUD, server and client this class works on live in static SpaceGame
    /// fields, so any two GameState instances would share them.
    /// </summary>
    class GameState : State
    {
        private GraphicsDevice _graphicsDevice;
        private SpriteBatch _spriteBatch;
        private GameInput _input;
        /// <summary>
        /// Full-window target for the parallax backdrop with Graphics.StencilRenderTarget laid over
        /// it. It is the first image drawn to the back buffer each frame.
        /// </summary>
        public RenderTarget2D _backgroundRenderTarget;
        private RenderTarget2D _foregroundRenderTarget;
        /// <summary>
        /// Receives a plain copy of the foreground target each frame, and that copy is what reaches
        /// the back buffer.
        /// </summary>
        private RenderTarget2D _foregroundShadowCombinedRenderTarget;
        /// <summary>
        /// Holds the background tiles drawn with the brightness and contrast effect. They are later
        /// drawn into the foreground target behind the entities.
        /// </summary>
        private RenderTarget2D _tempScreenRenderTarget;
        /// <summary>
        /// ProcessShadows draws the map lighting here and blurs it back into this target. The
        /// stencil pass then draws it at twice its size.
        /// </summary>
        private RenderTarget2D _shadowRenderTarget1;
        /// <summary>
        /// Scratch target for the horizontal blur pass; the vertical pass reads it back into
        /// _shadowRenderTarget1.
        /// </summary>
        private RenderTarget2D _shadowRenderTarget2;
        /// <summary>
        /// Only its bounds are used, as the destination rectangle when the water in
        /// _waterRenderTarget2 is drawn into the foreground. Both targets share the back buffer's
        /// size.
        /// </summary>
        private RenderTarget2D _waterRenderTarget1;
        /// <summary>
        /// The fluid simulation draws into this target at the start of each frame's water step.
        /// </summary>
        private RenderTarget2D _waterRenderTarget2;
        /// <summary>
        /// Sized to the game's screen constants rather than the back buffer. It is the only target
        /// with a 24-bit depth and 8-bit stencil buffer, which the stencil pass in Draw needs.
        /// </summary>
        private RenderTarget2D _stencilRenderTarget;
        /// <summary>
        /// One pixel per map tile, built by InitializeMapVisualizer. It stays null until then, and
        /// the minimap is drawn only once it is set.
        /// </summary>
        private RenderTarget2D _pixelMapRT;
        private Texture2D _whiteSquare;
        /// <summary>
        /// Blur shader whose SampleWeights and SampleOffsets arrays SetBlurEffectParameters fills
        /// before each pass.
        /// </summary>
        private Effect _gaussianBlur;
        /// <summary>
        /// Only BlurAmount is read from this, by ComputeGaussian.
        /// </summary>
        private BloomPostprocess.BloomSettings _bloomSettings;
        /// <summary>
        /// Set by Start only for the intro. While it is null, every cutscene hook in Update and
        /// Draw is skipped.
        /// </summary>
        private Cutscenes.Cutscene _curCutscene;
        /* Performance Profiler Values*/
        private static int _lastFrameDrawTime;
        /// <summary>
        /// Static, so the timings and maxima are shared by every GameState instance and carry over
        /// between sessions.
        /// </summary>
        private static int _maxFrameDrawTime;
        private static int _lastFrameUpdateTime;
        private static int _maxFrameUpdateTime;
        /// <summary>
        /// Milliseconds spent in ProcessShadows. It keeps its last value on frames where shadows
        /// are off.
        /// </summary>
        private static double _lightingProcessingTime;
        private static double _backgroundTileDrawingTime;
        private static double _foregroundTileDrawingTime;
        /* End of Performance Profiler Values */
        private bool _centerPlayer;
        /// <summary>
        /// Created and started once in Initialize. Update and Draw forward the frame to it only
        /// while SpaceGame._inGameMenuOpen is true.
        /// </summary>
        private InGameMenuState _inGameMenuState;
        /// <summary>
        /// Position reused by most of the tile draws in InitializeMapVisualizer instead of building
        /// a new Vector2 for each tile.
        /// </summary>
        private Vector2 tempVector;
        private bool _stopUpdate;
        /// <summary>
        /// Set by the start menu to join another player's game from this one instead of hosting
        /// it; used by the next Start.
        /// </summary>
        public static string _joinAddress;
        /// <summary>
        /// The port that the server listens on and the client connects to.
        /// </summary>
        public static int _port = 25565;
        /// <summary>
        /// Set by the start menu for a world made with New World; the next Start plays its intro.
        /// </summary>
        public static bool _newWorld;

        /// <summary>
        /// When centerPlayer is true, Start moves the player to the surface of the map's middle
        /// column after loading.
        /// </summary>
        public GameState(bool centerPlayer)
        {
            this._centerPlayer = centerPlayer;
        }

        /// <summary>
        /// Clears the container lookup before any container of this session exists. It then creates
        /// the input handler and the render targets, most sized to the current back buffer;
        /// ChangeResolution rebuilds the same set. The in-game menu is built, loaded and started
        /// here and marked closed.
        /// </summary>
        public override void Initialize(GraphicsDevice graphicsDevice, GameWindow gameWindow)
        {
            base.Initialize(graphicsDevice, gameWindow);
            Containers.Container._containerByIdDict.Clear();
            this._graphicsDevice = graphicsDevice;
            this._input = new GameInput(gameWindow);

            PresentationParameters pp = this._graphicsDevice.PresentationParameters;
            this._backgroundRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._foregroundRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._foregroundShadowCombinedRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._tempScreenRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._waterRenderTarget1 = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._waterRenderTarget2 = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);

            this._shadowRenderTarget1 = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._shadowRenderTarget2 = new RenderTarget2D(this._graphicsDevice, _shadowRenderTarget1.Width, _shadowRenderTarget1.Height);
            // Uses SCREEN_WIDTH and SCREEN_HEIGHT, so its size can differ from the
            // back-buffer-sized targets drawn into it.
            this._stencilRenderTarget = new RenderTarget2D(this._graphicsDevice, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            // Preset 0 supplies the blur amount that shapes the shadow blur weights.
            _bloomSettings = BloomPostprocess.BloomSettings.PresetSettings[0];

            this._inGameMenuState = new InGameMenuState();
            _inGameMenuState.Initialize(this._graphicsDevice, SpaceGame._gameWindow);
            _inGameMenuState.LoadContent(this._graphicsDevice);
            _inGameMenuState.Start();
            // The menu starts closed, so the first frames of play are not forwarded to it.
            SpaceGame._inGameMenuOpen = false;
        }

        /// <summary>
        /// Paints the whole map into _pixelMapRT at one pixel per tile. A null tile is white, and
        /// listed tile IDs get a fixed colour. A grass covering and then any listed ore overlay are
        /// drawn over that same pixel, so the last matching draw is the colour that shows. Needs
        /// the SpriteBatch from LoadContent and a loaded SpaceGame._map, and leaves the back buffer
        /// bound when done.
        /// </summary>
        private void InitializeMapVisualizer()
        {
            _whiteSquare = ContentHandler.GetTexture("Sprites/whiteSquare");

            // A one-texel source rectangle inside the white square texture, tinted by each draw's
            // colour.
            Rectangle WhiteRectangle = new Rectangle(1, 1, 1, 1);

            int MapWidth = SpaceGame._map.GetNumCols();
            int MapHeight = SpaceGame._map.GetNumRows();

            // With SCALE at 1, a map of 4000 columns and 1200 rows gives a 4000 by 1200 target; a
            // larger SCALE multiplies both sizes and every draw position.
            const int SCALE = 1;
            _pixelMapRT = new RenderTarget2D(_graphicsDevice, MapWidth * SCALE, MapHeight * SCALE);

            _graphicsDevice.SetRenderTarget(_pixelMapRT);
            // A transparent clear means a tile with an unlisted ID and no covering or overlay
            // leaves a see-through pixel.
            _graphicsDevice.Clear(Color.Transparent);
            _spriteBatch.Begin();

            for (int x = 0; x < MapWidth; x++)
            {
                for (int y = 0; y < MapHeight; y++)
                {
                    tempVector.X = x * SCALE;
                    tempVector.Y = y * SCALE;

                    // The loop bounds keep x within 0 to columns-1 and y within 0 to rows-1 for
                    // GetTileUnsafe.
                    Tile tile = SpaceGame._map.GetTileUnsafe(x, y);
                    if (tile == null)
                    {
                        _spriteBatch.Draw(_whiteSquare, new Vector2(x * SCALE, y * SCALE), WhiteRectangle, Color.White);
                        continue;
                    }
                    // A tile ID without a branch here gets no base colour, though its covering or
                    // overlay may still be drawn.
                    if (tile.TileID == 2)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Brown);
                    }
                    else if (tile.TileID == 13)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Yellow);
                    }
                    else if (tile.TileID == 3)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Gray);
                    }
                    else if (tile.TileID == 14)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.BlanchedAlmond);
                    }
                    else if (tile.TileID == 15)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.DarkSlateGray);
                    }
                    else if (tile.TileID == 16)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Lime);
                    }
                    else if (tile.TileID == 17)
                    {
                        _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Linen);
                    }


                    // GRASS is the only covering given a colour; any other covering leaves the
                    // pixel as drawn so far.
                    if (tile.CoveringType != Types.CoveringType.NULL)
                    {
                        if (tile.CoveringType == Types.CoveringType.GRASS)
                        {
                            _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Green);
                        }
                    }


                    // Ore colours are drawn last, so they replace the base and grass colours of
                    // that pixel.
                    if (tile.OverlayType != Types.OverlayType.NULL)
                    {
                        if (tile.OverlayType == Types.OverlayType.COPPER_ORE)
                        {
                            _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Red);
                        }
                        else if (tile.OverlayType == Types.OverlayType.IRON_ORE)
                        {
                            _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Blue);
                        }
                        else if (tile.OverlayType == Types.OverlayType.TIN_ORE)
                        {
                            _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Gray);
                        }
                        else if (tile.OverlayType == Types.OverlayType.SILVER_ORE)
                        {
                            _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.Silver);
                        }
                        else if (tile.OverlayType == Types.OverlayType.ANTHRACITE_ORE)
                        {
                            _spriteBatch.Draw(_whiteSquare, tempVector, WhiteRectangle, Color.YellowGreen);
                        }
                    }
                }
                // The batch is ended and begun again after every column, sending that column's
                // sprites to the target before the next column starts.
                _spriteBatch.End();
                _spriteBatch.Begin();
            }
            _spriteBatch.End();
            _graphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Creates the SpriteBatch that every draw in this state uses. It then loads the HUD
        /// content, the blur shader and the particle cache; SpaceGame._hud must exist when this
        /// runs.
        /// </summary>
        public override void LoadContent(GraphicsDevice graphicsDevice)
        {
            this._graphicsDevice = graphicsDevice;
            base.LoadContent(this._graphicsDevice);
            this._spriteBatch = new SpriteBatch(this._graphicsDevice);
            UI.NewHUD.LoadContent();
            LoadFX();
            LoadParticles();
            SpaceGame._hud.LoadContent();
        }

        private void LoadFX()
        {
            // Loaded by name through ContentHandler. SetBlurEffectParameters expects it to expose
            // SampleWeights and SampleOffsets parameters.
            _gaussianBlur = ContentHandler.GetEffect("GaussianBlur");
        }

        /// <summary>
        /// Registers each effect path with ParticleHandler, passing a number alongside each path.
        /// The method suffix (Under, UnderScreen, Screen or none) selects the registration call.
        /// Draw calls ParticleHandler.DrawUnder, DrawUnderScreen, Draw and DrawScreen at separate
        /// points in its layer order.
        /// </summary>
        private void LoadParticles()
        {
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/status_spit", 12);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/grass_kickup", 6);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/plant_seed_dirt", 6);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/flare", 12);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/explosion_potion", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/eat_it_flare", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/eat_it_explosion", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/spike_potion_up", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/torch_fire", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/crawler_blood_spray", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/spitter_puff", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/spitter_patch", 20);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/chicken_death", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/ant_death", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/buff_mechington_headlaser_explosion", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/buff_mechington_headlaser_tell", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/laser_outline_emitter", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/meg_digger_emission", 6);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/meg_grabber_emission", 6);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/build_line_32", 6);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/energy_residue", 10);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/charge_cannon_full", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/charge_cannon_impact_full", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/charge_cannon_impact_low", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/charge_cannon_impact_medium", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/charge_cannon_low", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/charge_cannon_medium", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/thermite_glob", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/thermite_glob_impact", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/thermite_patch", 12);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/electricity_point", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/bullet_collision_metal", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/dirt_spray", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/stone_spray", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/grass_spray", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/place_stone", 10);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/place_dirt", 10);
            Particles.ParticleHandler.CacheParticleEffectUnderScreen("ParticleEffects/thrusterTest", 3);
            Particles.ParticleHandler.CacheParticleEffectUnderScreen("ParticleEffects/thruster", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/shuttle_landing", 1);
            Particles.ParticleHandler.CacheParticleEffectUnderScreen("ParticleEffects/pod_entry", 1);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/podthruster_groundscatter", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/glass_viewport_break", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/bush_leaves", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/wood_chips", 6);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/tree_leaves", 6);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/tree_woodland_foliage_destroy", 6);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/bush_bana_destroy", 3);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/bush_bloo_destroy", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/barrel_bomb_small", 3);
            // lit_fuse is registered twice, once through the Screen call and once through the
            // plain one.
            Particles.ParticleHandler.CacheParticleEffectScreen("ParticleEffects/lit_fuse", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/lit_fuse", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/energycharge", 10);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/energycharge_explosion", 10);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/jetpack_test", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/wristLightPlaceholder", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/respawner_scan", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/respawner_respawn", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/campfire", 6);
            Particles.ParticleHandler.CacheParticleEffectUnder("ParticleEffects/oven_top_smoke", 3);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/status_regeneration", 12);
            Particles.ParticleHandler.CacheParticleEffect("ParticleEffects/status_respawn", 12);
        }

        /// <summary>
        /// Drops the session's shared state held in static fields so the next session starts empty.
        /// The held item's map is cleared before SpaceGame._playerEntity is set to null, since both
        /// go through that reference, so a player must exist when this runs. The inventory
        /// dictionaries and the container and static prefab lookups are emptied, and a garbage
        /// collection is forced once the references are released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SpaceGame._map = null;
            SpaceGame._playerEntity._map = null;
            if (SpaceGame._playerEntity.HeldItem != null)
            {
                SpaceGame._playerEntity.HeldItem._map = null;
            }
            SpaceGame._playerEntity.NearbyChunks.Clear();
            IO.NewSaveHandler.ClearQueuedChangedChunks();
            SpaceGame._client.ClearInventoryItemDictionary();
            SpaceGame._server.ClearInventoryItemDictionary();
            SpaceGame._server.CleanUp();
            Containers.Container._containerByIdDict.Clear();
            Prefabs.StaticPrefab._staticPrefabByIDDict.Clear();
            SpaceGame._playerEntity = null;
            SpaceGame._hud = null;
            GameInput.CleanUp();
            // An intro left part way gives back the lighting and the camera that it took.
            Graphics.DrawLighting = true;
            CameraHandler._cameraOffset = Vector2.Zero;
            GC.Collect();
        }

        /// <summary>
        /// Brings a loaded map into play. SpaceGame._map must already be set, and
        /// SpaceGame._playerEntity must already hold a player whose LocalPlayerId picks the saved
        /// character. That ID is read before the player is replaced.
        /// </summary>
        public override void Start()
        {
            base.Start();
            // The server listens on the game's port, and the client below connects to it on the
            // loopback address. A player who joins another game hosts none: the client goes to
            // the host's address on the same port.
            int port = _port;
            if (_joinAddress == null)
            {
                SpaceGame._server.Start(port);
            }
            UI.NewHUD.BeginGame();

            // A missing map is only logged; the calls that follow still use SpaceGame._map.
            if (SpaceGame._map == null)
                System.Console.WriteLine("ERROR NO MAP");

            // The map's ID counters are restored from the saves before any saved items or entities
            // are read.
            HandleMapItemIDs();

            // Creates the players database when none exists, so RetrievePlayerEntity has a store
            // to read.
            if (!IO.NewSaveHandler.DoesPlayersDataExist())
            {
                IO.NewSaveHandler.CreatePlayersDatabase();
            }
            // The character, with a new HUD, and the world's items are read from the saves here,
            // where the particle effects are cached: a bomb takes its fuse's when it is made.
            SpaceGame._hud = new Entities.Hud();
            SpaceGame._playerEntity = IO.NewSaveHandler.RetrievePlayerEntity(SpaceGame._playerEntity.LocalPlayerId);
            SpaceGame._hud.LoadContent();
            IO.NewSaveHandler.RetrieveWorldItems(SpaceGame._map);

            // The local bank and a new creative container are set up only when a player came back
            // from the saves.
            if (SpaceGame._playerEntity != null)
            {
                IO.NewSaveHandler.RetrieveLocalBank();
                SpaceGame._creativeContainer = new UI.Containers.CreativeContainer();
            }
            // Records this player's ID as the last one used.
            IO.IOHandler.SetLastPlayerID(SpaceGame._playerEntity.LocalPlayerId);
            HandlePlayerItemIDs();

            // The creative container joins the HUD hidden, and both the HUD and NewHUD are then
            // pointed at the retrieved player.
            SpaceGame._hud.AddUIElement(SpaceGame._creativeContainer);
            SpaceGame._creativeContainer.Hidden = true;
            SpaceGame._hud.SetPlayer(SpaceGame._playerEntity);
            UI.NewHUD.SetActivePlayer(SpaceGame._playerEntity);
            // The four wrist tools are added after the player is loaded. CalculateSlots runs after
            // them so the HUD's slots include them.
            SpaceGame._playerEntity.AddDerivedHeldItem(new Entities.HeldItems.Guns.WristLaser());
            SpaceGame._playerEntity.AddDerivedHeldItem(new Entities.HeldItems.Guns.GrabLaser());
            SpaceGame._playerEntity.AddDerivedHeldItem(new Entities.HeldItems.Guns.AIActivator());
            SpaceGame._playerEntity.AddDerivedHeldItem(new Entities.HeldItems.Guns.WristLight());
            UI.NewHUD.CalculateSlots();
            // The player is added to the map before static lighting is computed around it.
            SpaceGame._map.AddPlayer(SpaceGame._playerEntity);

            SpaceGame._map.RefreshStaticLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            // The first start of a New Earth world made with New World plays the intro.
            if (_newWorld && SpaceGame._map.MapGenType == MapGenType.NEW_EARTH)
            {
                this._curCutscene = new Cutscenes.CS_Intro(SpaceGame._playerEntity, SpaceGame._map);
            }
            // The flag is reset on every Start, so loading the same world again later plays no
            // intro.
            _newWorld = false;
            if (this._curCutscene != null)
            {
                this._curCutscene.Start();
            }

            SpaceGame._client.Start();
            if (_joinAddress == null)
            {
                SpaceGame._client.ConnectToOwnServer("127.0.0.1", port);
            }
            else
            {
                SpaceGame._client.ConnectToServer(_joinAddress, port);
                // Cleared after use, so the next Start hosts unless the menu sets an address
                // again.
                _joinAddress = null;
            }

            // Two update frames run before the first Draw. They compute the camera, lighting and
            // screen field position that Draw reads.
            Update(SpaceGame._curGameTime);
            Update(SpaceGame._curGameTime);

            this._stopUpdate = true;

            if (_centerPlayer) // Return the player to the center of the world
            {
                // Integer division picks the middle column: 1001 columns give column 500. X places
                // the player's centre 16 pixels into that column. Y places its bottom edge at the
                // top of the row GetHighestBlock returns.
                int middleColumn = (int)(SpaceGame._map.GetNumCols() / 2);
                int thisHighestBlock = SpaceGame._map.GetHighestBlock(middleColumn);
                SpaceGame._playerEntity.X = middleColumn * Map.TILE_WIDTH + 16 - SpaceGame._playerEntity.Width / 2;
                SpaceGame._playerEntity.Y = thisHighestBlock * Map.TILE_HEIGHT - SpaceGame._playerEntity.Height;
            }
            // Moved runs whether or not the player was repositioned, with true as its second
            // argument.
            SpaceGame._playerEntity.Moved(SpaceGame._map, true);
        }

        /// <summary>
        /// Copies the highest saved ID of each kind into the map's counters: items, living and
        /// dynamic entities, static prefabs, bushes, bush trunks and bush leaf clusters.
        /// </summary>
        private void HandleMapItemIDs()
        {
            Map map = SpaceGame._map;

            map.HighestItemID = IO.NewSaveHandler.RetrieveHighestItemID(SpaceGame._map);
            map.HighestLivingEntityID = IO.NewSaveHandler.RetrieveHighestLivingEntityID(SpaceGame._map);
            map.HighestDynamicEntityID = IO.NewSaveHandler.RetrieveHighestDynamicEntityID(SpaceGame._map);
            map.HighestStaticPrefabID = IO.NewSaveHandler.RetrieveHighestStaticPrefabID(SpaceGame._map);
            map.HighestBushID = IO.NewSaveHandler.RetrieveHighestBushID(SpaceGame._map);
            map.HighestBushTrunkID = IO.NewSaveHandler.RetrieveHighestBushTrunkID(SpaceGame._map);
            map.HighestBushLeafClusterID = IO.NewSaveHandler.RetrieveHighestBushLeafClusterID(SpaceGame._map);
        }

        private void HandlePlayerItemIDs()
        {
            // Reads the highest local item ID through the save handler; Start calls this after the
            // player has been loaded.
            IO.NewSaveHandler.RetrieveHighestLocalItemID();
        }

        /// <summary>
        /// Dresses the player from the creative container, which must be set. It takes the first
        /// top-level container labelled Clothing. For each inner container labelled Shirts, Pants,
        /// Hats or Shoes, it picks one random item and keeps it only when it has the matching
        /// clothing type. Each kept piece is then used with the player, the HUD and the player's
        /// map. If two inner containers share a label, the later matching pick wins.
        /// </summary>
        private void EquipPlayerRandomClothes()
        {
            Entities.Items.Armor.Clothing.ShirtClothing shirt = null;
            Entities.Items.Armor.Clothing.HatClothing hat = null;
            Entities.Items.Armor.Clothing.PantsClothing pants = null;
            Entities.Items.Armor.Clothing.ShoesClothing shoes = null;
            Entities.Items.Containers.ContainerItem clothingContainer = null;

            foreach (Items.InventoryItem item in SpaceGame._creativeContainer.Contents)
            {
                if (item is Entities.Items.Containers.ContainerItem)
                {
                    Entities.Items.Containers.ContainerItem itemAsContainer = item as Entities.Items.Containers.ContainerItem;
                    if (itemAsContainer.ContainerLabel == "Clothing")
                    {
                        clothingContainer = itemAsContainer;
                        break;
                    }
                }
            }
            // Without a Clothing container nothing is picked and the player's clothes stay as they
            // are.
            if (clothingContainer != null)
            {
                foreach (Items.InventoryItem item in clothingContainer.GetContainerUI().Contents)
                {
                    if (item is Entities.Items.Containers.ContainerItem)
                    {
                        Entities.Items.Containers.ContainerItem itemAsContainer = item as Entities.Items.Containers.ContainerItem;
                        Entities.Items.Clothing.ClothingItem itemAsClothing = null;
                        switch (itemAsContainer.ContainerLabel)
                        {
                            case "Shirts":
                                itemAsClothing = GetRandomClothing(itemAsContainer);
                                if (itemAsClothing is Entities.Items.Armor.Clothing.ShirtClothing)
                                {
                                    shirt = itemAsClothing as Entities.Items.Armor.Clothing.ShirtClothing;
                                }
                                break;
                            case "Pants":
                                itemAsClothing = GetRandomClothing(itemAsContainer);
                                if (itemAsClothing is Entities.Items.Armor.Clothing.PantsClothing)
                                {
                                    pants = itemAsClothing as Entities.Items.Armor.Clothing.PantsClothing;
                                }
                                break;
                            case "Hats":
                                itemAsClothing = GetRandomClothing(itemAsContainer);
                                if (itemAsClothing is Entities.Items.Armor.Clothing.HatClothing)
                                {
                                    hat = itemAsClothing as Entities.Items.Armor.Clothing.HatClothing;
                                }
                                break;
                            case "Shoes":
                                itemAsClothing = GetRandomClothing(itemAsContainer);
                                if (itemAsClothing is Entities.Items.Armor.Clothing.ShoesClothing)
                                {
                                    shoes = itemAsClothing as Entities.Items.Armor.Clothing.ShoesClothing;
                                }
                                break;
                        }
                    }
                }
            }
            if (shirt != null)
            {
                shirt.Use(SpaceGame._playerEntity, SpaceGame._hud, SpaceGame._playerEntity._map);
            }
            if (pants != null)
            {
                pants.Use(SpaceGame._playerEntity, SpaceGame._hud, SpaceGame._playerEntity._map);
            }
            if (hat != null)
            {
                hat.Use(SpaceGame._playerEntity, SpaceGame._hud, SpaceGame._playerEntity._map);
            }
            if (shoes != null)
            {
                shoes.Use(SpaceGame._playerEntity, SpaceGame._hud, SpaceGame._playerEntity._map);
            }
        }

        /// <summary>
        /// Next(count) yields 0 to count-1, so with 5 items any index from 0 to 4 can be chosen.
        /// Returns null when the chosen item is not a ClothingItem. The container must hold at
        /// least one item, because indexing an empty Contents list throws.
        /// </summary>
        private Entities.Items.Clothing.ClothingItem GetRandomClothing(Entities.Items.Containers.ContainerItem containerItem)
        {
            int count = containerItem.GetContainerUI().Contents.Count;
            int curClothingIndex = Utils.MathUtils.random.Next(count);
            Items.InventoryItem curClothing = containerItem.GetContainerUI().Contents[curClothingIndex];
            if (curClothing is Entities.Items.Clothing.ClothingItem)
            {
                return curClothing as Entities.Items.Clothing.ClothingItem;
            }
            else { return null; }
        }

        public override void End()
        {
            base.End();
            // The map is saved synchronously before the server stops, so the save completes while
            // the session is still intact. Only the host saves the map: a player who joined holds a
            // copy of the host's map, which is not in its saves, and keeps its own player.
            if (SpaceGame._server._serverRunning)
            {
                IO.NewSaveHandler.SyncSave(SpaceGame._map);
            }
            else
            {
                IO.NewSaveHandler.SavePlayers(SpaceGame._map, new List<Entities.PlayerEntity> { SpaceGame._playerEntity });
            }
            // The item dictionaries are cleared only after the save above. Then the server stops
            // and GameRunning drops to false; Update sets it back on the next unpaused frame.
            SpaceGame._server.ClearInventoryItemDictionary();
            SpaceGame._client.ClearInventoryItemDictionary();
            SpaceGame._server.Stop();
            SpaceGame.GameRunning = false;
        }

        /// <summary>
        /// Runs one frame of play. When the in-game menu is open it is updated first, and if that
        /// moved SpaceGame to another state the rest of the frame is skipped. Camera, screen shake
        /// and both network sides update even while paused. Lighting, input, cutscene, simulation,
        /// HUD, particles and tile actions run only when unpaused, and both network sides are then
        /// told the frame is complete.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (SpaceGame._inGameMenuOpen == true)
            {
                this._inGameMenuState.Update(gameTime);
                if(SpaceGame.GetState() != this) return;
            }

            base.Update(gameTime);
            // Wall-clock start used for _lastFrameUpdateTime; paused frames return before that
            // value is stored.
            DateTime start = DateTime.Now;
            IO.IOHandler.Update(gameTime);

            // The laser's global rotation is recalculated and its target list emptied before input
            // and the map update run this frame.
            SpaceGame._playerEntity._curLaserRot = SpaceGame._playerEntity.CalculateLaserGlobalRot(gameTime);

            SpaceGame._playerEntity._laserGlobalTargets.Clear();

            CameraHandler.UpdateCamera(gameTime);
            CameraHandler.UpdateScreenShake(gameTime);

            SpaceGame._server.Update(gameTime);
            SpaceGame._client.Update(gameTime);

            if (SpaceGame._paused)
            {
                base.Update(gameTime);
                return;
            }
            // Lighting is reset and the sun pass recomputed before anything moves. The sun
            // strength is 255 scaled by LightPercent, so 0.5 gives 127 after the int cast.
            SpaceGame._playerEntity._map.ResetLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            SpaceGame._map.CalcSunLightingOptimized(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, (int)(255 * SpaceGame._map.LightPercent));

            // Input is handled after lighting and before the cutscene and map updates, so this
            // frame's actions reach the map in the same frame.
            this._input.update(gameTime, SpaceGame._playerEntity, SpaceGame._hud);
            this._input.HandleMouse(SpaceGame._playerEntity, gameTime, SpaceGame._hud);
            if(_curCutscene != null)
            {
                _curCutscene.Update(gameTime);
            }
            Entities.EntityHandler.updateProjectiles(SpaceGame._map, gameTime);
            SpaceGame._map.Update(gameTime, SpaceGame._playerEntity);
            // Parallax reads the screen field position left from the previous frame, because that
            // position is recalculated further down.
            SpaceGame._map.UpdateParallax(gameTime, SpaceGame._playerEntity, SpaceGame._map._screenGameFieldPosition);
            SpaceGame._hud.Update(gameTime, SpaceGame._playerEntity);
            // The fluid simulation runs after the map and HUD updates, with 0 as its first
            // argument.
            SpaceGame._map.FluidSimulation.Update(0, gameTime);
            Particles.ParticleHandler.Update(gameTime);
            // The screen field position is derived after the player and map have moved, so Draw
            // uses where the player ended up.
            SpaceGame._map.CalculateScreenGameFieldPosition(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            // The request is consumed once: the flag is cleared and static lighting rebuilt,
            // coloured or plain depending on Map._coloredLighting.
            if (SpaceGame._playerEntity._refreshStaticLightingNextUpdate)
            {
                SpaceGame._playerEntity._refreshStaticLightingNextUpdate = false;
                if (Map._coloredLighting)
                {
                    SpaceGame._map.RefreshStaticColoredLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                }
                else
                {
                    SpaceGame._map.RefreshStaticLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                }
            }
            SpaceGame._map.UpdateManualParticles(gameTime);
            // Both network sides are told the frame is finished only after every map, entity and
            // particle update above.
            SpaceGame._server.UpdateComplete();
            SpaceGame._client.UpdateComplete();
            Audio.AudioHandler.Update(gameTime, SpaceGame._map);
            Dialogue.DialogueHandler.Update(gameTime);
            UI.NewHUD.Update(gameTime);

            // Tile actions run for active chunks only.
            foreach (Chunk chunk in SpaceGame._map.ActiveChunks)
            {
                chunk.UpdateTileActions(gameTime);
            }

            base.Update(gameTime);
            _lastFrameUpdateTime = (DateTime.Now - start).Milliseconds;
            // Marks the game as running on every unpaused frame; End clears it.
            SpaceGame.GameRunning = true;
        }

        /// <summary>
        /// Clears the bound target to the parallax background colour, then draws the parallax
        /// layers tinted between (0.05, 0, 0.1) and white by LightPercent. LightPercent is raised
        /// to at least 0.05, so at 0 the tint is about (0.098, 0.05, 0.145), and at 1 it is plain
        /// white.
        /// </summary>
        private void DrawBackground(RenderTarget2D curRenderTarget)
        {
            Color parallaxBackgroundColor = SpaceGame._playerEntity._map.ParallaxMap.GetBackgroundColor();
            this._graphicsDevice.Clear(parallaxBackgroundColor);
            Color parallaxBackgroundEffectColor = new Color(0.05f, 0f, 0.1f);
            float lightPercent = SpaceGame._playerEntity._map.LightPercent;
            if (lightPercent<0.05f) { lightPercent = 0.05f; }
            Color parallaxDrawingColor = Color.Lerp(parallaxBackgroundEffectColor, Color.White, lightPercent);
            SpaceGame._playerEntity._map.drawParallaxMap(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition, parallaxDrawingColor, SpaceGame._playerEntity._map.WorldRotationDeg, curRenderTarget);
        }

        private void DrawForeground()
        {
        }

        /// <summary>
        /// Composes a frame in fixed layers; each target must be finished before a later step
        /// samples it. Shadows go to _shadowRenderTarget1 and water to _waterRenderTarget2. The
        /// background target gets the parallax, and _tempScreenRenderTarget gets the darkened
        /// background tiles. The foreground target collects foliage, that temporary image,
        /// entities, players, water, prefab overlays and foreground tiles, and the stencil target
        /// gets the foreground and shadows. The back buffer then receives the composed images,
        /// overlays, HUD, debug text, minimap, particles and the in-game menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            DateTime start = DateTime.Now;

            // With shadows or lighting off, the shadow target is only cleared, so the stencil pass
            // draws an empty shadow image.
            if (GameInput.doShadows && Graphics.DrawLighting)
            {
                ProcessShadows();
            }
            else
            {
                _graphicsDevice.SetRenderTarget(_shadowRenderTarget1);
                _graphicsDevice.Clear(Color.Transparent);
                _graphicsDevice.SetRenderTarget(null);
            }

            // -------------------------- do water stuff
            _graphicsDevice.SetRenderTarget(this._waterRenderTarget2);
            _graphicsDevice.Clear(Color.Transparent);
            // Render fluids
            if (GameInput._fancyWater)
            {
                _spriteBatch.Begin();
                SpaceGame._playerEntity._map.FluidSimulation.drawNew(this._spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, SpaceGame._playerEntity._map);
            }
            else
            {
                _spriteBatch.Begin();
                SpaceGame._playerEntity._map.FluidSimulation.drawBlocky(this._spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, SpaceGame._playerEntity._map);
            }
            _spriteBatch.End(); 

            // -------------------------- do background tiles
            _graphicsDevice.SetRenderTarget(this._backgroundRenderTarget);
            _graphicsDevice.Clear(Color.Transparent);
            DrawBackground(this._backgroundRenderTarget);
            _spriteBatch.Begin();
            // Graphics.StencilRenderTarget is a separate target from this class's
            // _stencilRenderTarget; here it is laid over the parallax at the origin.
            _spriteBatch.Draw(Graphics.StencilRenderTarget, Vector2.Zero, Graphics.StencilRenderTarget.Bounds, Color.White);
            _spriteBatch.End();

            _graphicsDevice.SetRenderTarget(this._tempScreenRenderTarget);
            _graphicsDevice.Clear(Color.Transparent);
            if(this._curCutscene != null)
            {
                this._curCutscene.DrawBelowBackground(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            }

            // The shared stopwatch here times only the background tile batch. It is restarted for
            // the foreground tiles and again in ProcessShadows.
            SpaceGame._stopWatch.Restart();
            // The brightness of -0.2 and contrast of 0.5 set on the shared effect apply to both
            // background tile layers in this batch.
            Graphics.BrightnessAndContrastFX.Parameters["Brightness"].SetValue(-0.2f);
            Graphics.BrightnessAndContrastFX.Parameters["Contrast"].SetValue(.5f);
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, Graphics.BrightnessAndContrastFX);
            SpaceGame._playerEntity._map.DrawPermanentBackgroundTiles(_spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            SpaceGame._playerEntity._map.DrawModifiableBackgroundTiles(_spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);

            _spriteBatch.End();
            SpaceGame._stopWatch.Stop();
            _backgroundTileDrawingTime = SpaceGame._stopWatch.Elapsed.TotalMilliseconds;

            // -------------------------- do foreground tiles
            _graphicsDevice.SetRenderTarget(this._foregroundRenderTarget);
            _graphicsDevice.Clear(Color.Transparent);

            _spriteBatch.Begin();
            SpaceGame._playerEntity._map.DrawBackgroundFoliage(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            
            this._spriteBatch.Draw(this._tempScreenRenderTarget, new Vector2(0,0), this._tempScreenRenderTarget.Bounds, Color.White);
            _spriteBatch.End();

            SpaceGame._playerEntity._map.DrawPlayerWeaponEffectsUnderEntities(_spriteBatch);
            // The chunk around the player's centre and its neighbours are fetched here and used
            // later for the prefab overlays.
            List<Chunk> chunks = SpaceGame._playerEntity._map.GetChunkAndSurroundingChunks(SpaceGame._playerEntity.CurGlobalCenter);
            Entities.EntityHandler.DrawBottomProjectiles(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            _spriteBatch.Begin();
            SpaceGame._playerEntity._map.DrawDynamicFoliage(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            SpaceGame._playerEntity._map.DrawBehindPlayerForegroundItems(_spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            _spriteBatch.End();
            SpaceGame._playerEntity._map.DrawEntities(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            
            SpaceGame._playerEntity._map.DrawEffects(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            if (_curCutscene != null)
            {
                this._curCutscene.DrawEntities(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            }

            Color waterColor = Color.White;
            // Only the alpha of the white tint is lowered, to 128 of 255, for the water draw.
            waterColor.A = 128;

            SpaceGame._playerEntity._map.DrawPlayerWeaponEffectsUnderPlayer(_spriteBatch);
            SpaceGame._playerEntity._map.DrawPlayers(_spriteBatch, gameTime);
            _spriteBatch.Begin();
            // The water image is drawn into _waterRenderTarget1's bounds. Both targets have the
            // back buffer's size, so it covers the whole foreground target.
            this._spriteBatch.Draw(this._waterRenderTarget2, this._waterRenderTarget1.Bounds, waterColor);
            _spriteBatch.End();

            // Static prefabs in those chunks draw their over-layer with an identity matrix, after
            // the players and water and before the foreground tiles.
            foreach (Chunk chunk in chunks)
            {
                foreach (Prefabs.StaticPrefab prefab in chunk.StaticPrefabs)
                {
                    prefab.DrawOver(_spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition, Matrix.Identity);
                }
            }
            SpaceGame._stopWatch.Restart();
            _spriteBatch.Begin();
            SpaceGame._playerEntity._map.DrawForegroundTiles(_spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            _spriteBatch.End();
            SpaceGame._stopWatch.Stop();
            _foregroundTileDrawingTime = SpaceGame._stopWatch.Elapsed.TotalMilliseconds;
            // -------------------------- do stencil
            Particles.ParticleHandler.DrawUnder(SpaceGame._playerEntity._map._screenGameFieldPosition);

            _graphicsDevice.SetRenderTarget(_stencilRenderTarget);
            // Clears the target to black and the stencil buffer to 0.
            _graphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil, Color.Black, 0, 0);
            // The first pass draws the foreground opaque with Graphics.StencilAlways and the
            // alpha-test effect, so the stencil buffer is shaped by the foreground pixels that
            // effect keeps. The second pass draws the shadow image under
            // Graphics.StencilKeepIfZero, so which shadow pixels land depends on that stencil.
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, Graphics.StencilAlways, null, Graphics.AlphaTestEffectKeepOpaque);
            _spriteBatch.Draw(this._foregroundRenderTarget, new Vector2(0, 0), this._foregroundRenderTarget.Bounds, Color.White);
            _spriteBatch.End();
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, Graphics.StencilKeepIfZero, null);
            // Scale 2 doubles the shadow image, so a 1920 by 1080 shadow target covers 3840 by
            // 2160, clipped to the stencil target's size.
            _spriteBatch.Draw(this._shadowRenderTarget1, Vector2.Zero, this._shadowRenderTarget1.Bounds, Color.White, 0, Vector2.Zero, 2, SpriteEffects.None, 0);
            _spriteBatch.End();
            // Manual particles are drawn while the stencil target is still bound.
            SpaceGame._playerEntity._map.DrawManualParticles(this._spriteBatch);

            // Combine fg and shadow
            _graphicsDevice.SetRenderTarget(this._foregroundShadowCombinedRenderTarget);
            _graphicsDevice.Clear(Color.Transparent);

            _spriteBatch.Begin();
            _spriteBatch.Draw(_foregroundRenderTarget, new Rectangle(0, 0, _foregroundRenderTarget.Width, _foregroundRenderTarget.Height), Color.White);
            _spriteBatch.End();

            // Draw to backbuffer
            _graphicsDevice.SetRenderTarget(null);
            _graphicsDevice.Clear(Color.Transparent);
            _spriteBatch.Begin();
            _spriteBatch.Draw(_backgroundRenderTarget, new Rectangle(0, 0, _backgroundRenderTarget.Width, _backgroundRenderTarget.Height), Color.White);
            _spriteBatch.End();

            _spriteBatch.Begin();
            _spriteBatch.Draw(_foregroundShadowCombinedRenderTarget, new Rectangle(0, 0, _foregroundShadowCombinedRenderTarget.Width, _foregroundShadowCombinedRenderTarget.Height), Color.White);
            _spriteBatch.End();

            Particles.ParticleHandler.DrawUnderScreen(SpaceGame._playerEntity._map._screenGameFieldPosition);
            _spriteBatch.Begin();
            _spriteBatch.Draw(_stencilRenderTarget, new Rectangle(0, 0, _stencilRenderTarget.Width, _stencilRenderTarget.Height), Color.White);
            _spriteBatch.End();
            Entities.EntityHandler.DrawTopProjectiles(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            SpaceGame._playerEntity._map.DrawOver(_spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            if (SpaceGame._playerEntity.IsMenuOpen)
            {
                // The scale is GrabRange divided by 128, then doubled in the draw. A range of 64
                // gives scale 1, so the 128-pixel sprite region is drawn 128 pixels across, twice
                // the range.
                float grabAreaScale = (float)SpaceGame._playerEntity.GrabRange / (float)128;
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                // The player's centre minus the screen field position gives its screen point. The
                // origin (64, 64) is the centre of the 128 by 128 region, so the sprite is centred
                // on the player; additive blending brightens what lies beneath.
                _spriteBatch.Draw(Graphics._entitySpriteSheet, new Vector2(SpaceGame._playerEntity.X + SpaceGame._playerEntity.Width / 2 - SpaceGame._playerEntity._map._screenGameFieldPosition.X, SpaceGame._playerEntity.Y + SpaceGame._playerEntity.Height / 2 - SpaceGame._playerEntity._map._screenGameFieldPosition.Y), new Rectangle?(new Rectangle(1, 176, 128, 128)), Color.White, 0, new Vector2(128 / 2, 128 / 2), grabAreaScale * 2, SpriteEffects.None, 0);
                _spriteBatch.End();
            }
            SpaceGame._playerEntity._map.drawBurningTiles(_spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);

            SpaceGame._playerEntity._map.DrawPlayerWeaponEffects(_spriteBatch);
            Audio.AudioHandler.Draw(_spriteBatch);
            UI.NewHUD.Draw(_spriteBatch);
            SpaceGame._hud.Draw(_spriteBatch);
            _spriteBatch.Begin();
            Dialogue.DialogueHandler.Draw(_spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            _spriteBatch.End();

            DrawDebugInfo();
            if(this._curCutscene != null)
            {
                this._curCutscene.DrawScreenOver(this._spriteBatch);
            }

            Graphics.Draw(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            GameInput.DrawPlaceable(this._spriteBatch, SpaceGame._playerEntity._map, SpaceGame._playerEntity._map._screenGameFieldPosition);
            SpaceGame._playerEntity.DrawAndUpdateLasers(this._spriteBatch, SpaceGame._playerEntity._map._screenGameFieldPosition);
            // The minimap is drawn at a quarter size against the right edge, 100 pixels down. A
            // 4000-column map is 1000 pixels wide, so on a 1920-wide screen it starts at x 920.
            // The marker divides the player's position by the tile size, scales it by 0.25 and
            // adds the same offset, so tile column 2000 lands at x 1420.
            if (GameInput._miniMap)
            {
                if (_pixelMapRT != null)
                {
                    Vector2 drawingOffset = new Vector2(SpaceGame.SCREEN_WIDTH - _pixelMapRT.Width * 0.25f, 100);
                    _spriteBatch.Begin();
                    _spriteBatch.Draw(_pixelMapRT, new Vector2(0, 0) + drawingOffset, _pixelMapRT.Bounds, Color.White, 0f, Vector2.Zero, 0.25f, SpriteEffects.None, 0);
                    _spriteBatch.Draw(Graphics._newTargetSprite, new Vector2(SpaceGame._playerEntity.X / Map.TILE_WIDTH, SpaceGame._playerEntity.Y / Map.TILE_HEIGHT) * 0.25f + drawingOffset, Graphics._newTargetSprite.Bounds, Color.Blue, 0f, new Vector2(Graphics._newTargetSprite.Width / 2, Graphics._newTargetSprite.Height / 2), 1f, SpriteEffects.None, 0);  
                    _spriteBatch.End();
                }
            }

            Particles.ParticleHandler.Draw(SpaceGame._playerEntity._map._screenGameFieldPosition);
            Particles.ParticleHandler.DrawScreen(this._spriteBatch);
            // The menu draws last, over the whole game frame.
            if (SpaceGame._inGameMenuOpen == true)
            {
                this._inGameMenuState.Draw(gameTime);
            }

            base.Draw(gameTime);
            _lastFrameDrawTime = (DateTime.Now - start).Milliseconds;
        }
        
        /// <summary>
        /// Rebuilds every render target from the back buffer's PresentationParameters rather than
        /// from width and height, so the device must already have its new back buffer size. The
        /// stencil target again takes SCREEN_WIDTH and SCREEN_HEIGHT. Static lighting, NewHUD and
        /// the parallax map are then refreshed. _pixelMapRT is left alone, since its size follows
        /// the map.
        /// </summary>
        public override void ChangeResolution(int width, int height)
        {
            PresentationParameters pp = this._graphicsDevice.PresentationParameters;
            this._backgroundRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._foregroundRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._foregroundShadowCombinedRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._tempScreenRenderTarget = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._waterRenderTarget1 = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._waterRenderTarget2 = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._shadowRenderTarget1 = new RenderTarget2D(this._graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            this._shadowRenderTarget2 = new RenderTarget2D(this._graphicsDevice, _shadowRenderTarget1.Width, _shadowRenderTarget1.Height);
            this._stencilRenderTarget = new RenderTarget2D(this._graphicsDevice, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            SpaceGame._map.RefreshStaticLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);

            UI.NewHUD.ChangeResolution(width, height);
            SpaceGame._playerEntity._map.ParallaxMap.ChangeResolution(width, height);
        }

        /// <summary>
        /// Writes key help and counters at fixed rows 10 pixels apart, starting at y 100, and only
        /// when GameInput.displayKeys is set. Inventory items and mobs are summed over the active
        /// chunks on every call, so the cost grows with the number of loaded chunks.
        /// </summary>
        private void DrawDebugInfo()
        {
            if (GameInput.displayKeys) {
                _spriteBatch.Begin();
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "f1-this, f2-lighting quality, f3 - lighting blur", new Vector2(10, 100), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "(F)-blockywater, (M)-Shadows, (L)-Minimap", new Vector2(10, 110), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "(H)holster, (T)alk, (Esc)-close chat, (Tab)-Menu", new Vector2(10, 120), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "(C)rafting, (B)uild, (I)-Equipment, (K)-Wrist tool, (O)-Creative", new Vector2(10, 150), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "RMB + (G)rass, (W)ater, (E)-Dirt", new Vector2(10, 130), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "RMB + (G)rass, (W)ater, (E)-Dirt", new Vector2(10, 130), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "(P)-LoadedParticle, (N)-Nothing", new Vector2(10, 140), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Loaded Particles: " + Particles.ParticleHandler.EffectManager.Count, new Vector2(10, 160), Color.White);
                int invItems = 0;
                foreach (Chunk chunk in SpaceGame._playerEntity._map._activeChunks)
                {
                    invItems += chunk.InventoryItems.Count;
                }
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Active Chunks: " + SpaceGame._playerEntity._map.ActiveChunks.Count, new Vector2(10, 170), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Active Inventory Items: " + invItems, new Vector2(10, 180), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Items In Client Dictionary: " + Network.Client._inventoryItemByIdDictionary.Count, new Vector2(10, 190), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Items In Server Dictionary: " + SpaceGame._server._inventoryItemByIdDictionary.Count, new Vector2(10, 200), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Static Lights: " + SpaceGame._playerEntity._map.StaticLightSources.Count, new Vector2(10, 210), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Total Mobs: " + SpaceGame._playerEntity._map._livingEntityDictionary.Values.Count, new Vector2(10, 220), Color.White);

                List<Entities.LivingEntity> mobs = new List<Entities.LivingEntity>();
                foreach (Chunk chunk in SpaceGame._playerEntity._map.ActiveChunks)
                {
                    mobs.AddRange(chunk.Mobs);
                }
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Active Mobs: " + mobs.Count, new Vector2(10, 230), Color.White);

                // The maxima are raised only here, so they track only frames drawn while this
                // overlay is shown.
                if (_lastFrameUpdateTime > _maxFrameUpdateTime)
                {
                    _maxFrameUpdateTime = _lastFrameUpdateTime;
                }
                if (_lastFrameDrawTime > _maxFrameDrawTime)
                {
                    _maxFrameDrawTime = _lastFrameDrawTime;
                }

                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Update Time: " + _lastFrameUpdateTime + " Max: " + _maxFrameUpdateTime, new Vector2(10, 240), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Draw Time: " + _lastFrameDrawTime + " Max: " + _maxFrameDrawTime, new Vector2(10, 250), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Lighting Processing Time: " + _lightingProcessingTime, new Vector2(10, 260), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Background Tile Drawing Time: " + _backgroundTileDrawingTime, new Vector2(10, 270), Color.White);
                _spriteBatch.DrawString(Entities.Hud._spriteFont2, "Foreground Tile Drawing Time: " + _foregroundTileDrawingTime, new Vector2(10, 280), Color.White);
                _spriteBatch.End();
            }
        }

        /// <summary>
        /// Draws the map lighting into _shadowRenderTarget1 at that target's size, with strength
        /// 255 times LightPercent. When lightingBlur is on, it runs a horizontal then a vertical
        /// Gaussian pass through _shadowRenderTarget2 back into _shadowRenderTarget1. It leaves the
        /// back buffer bound and stores the elapsed time in _lightingProcessingTime.
        /// </summary>
        private void ProcessShadows()
        {
            SpaceGame._stopWatch.Restart();

            // Map lighting
            _graphicsDevice.SetRenderTarget(_shadowRenderTarget1);
            _graphicsDevice.Clear(Color.Transparent);
            SpaceGame._playerEntity._map.DrawLighting(_spriteBatch, SpaceGame._playerEntity.X, SpaceGame._playerEntity.Y, SpaceGame._playerEntity.Width, SpaceGame._playerEntity.Height, _shadowRenderTarget1.Width, _shadowRenderTarget1.Height, (int)(255 * SpaceGame._playerEntity._map.LightPercent));
            
            if (GameInput.lightingBlur)
            {
                _graphicsDevice.SetRenderTarget(_shadowRenderTarget2);
                _graphicsDevice.Clear(Color.Transparent);
                // The step along X is 1.5 divided by the width. A 1920-pixel target gives about
                // 0.00078 in texture units, so each unit of sample distance spans 1.5 pixels.
                SetBlurEffectParameters(1.0f / ((float)_shadowRenderTarget1.Width / 1.5f), 0);
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, _gaussianBlur);
                _spriteBatch.Draw(_shadowRenderTarget1, new Rectangle(0, 0, _shadowRenderTarget1.Width, _shadowRenderTarget1.Height), Color.White);
                _spriteBatch.End();
                _graphicsDevice.SetRenderTarget(_shadowRenderTarget1);
                _graphicsDevice.Clear(Color.Transparent);
                // The vertical pass uses the height the same way and reads the horizontally
                // blurred image, so the two passes together blur in both directions.
                SetBlurEffectParameters(0, 1.0f / ((float)_shadowRenderTarget1.Height / 1.5f));
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, _gaussianBlur);
                _spriteBatch.Draw(_shadowRenderTarget2, new Rectangle(0, 0, _shadowRenderTarget2.Width, _shadowRenderTarget2.Height), Color.White);
                _spriteBatch.End();
            }
            _graphicsDevice.SetRenderTarget(null);
            SpaceGame._stopWatch.Stop();
            _lightingProcessingTime = SpaceGame._stopWatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Fills the shader's sample arrays for one blur direction: a centre tap, then pairs at
        /// plus and minus d times (dx, dy). Both taps of a pair share one Gaussian weight, and all
        /// weights are divided by their sum. The sample count comes from the shader and must be
        /// odd: 15 gives the centre and 7 pairs, filling indexes 1 to 14.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy)
        {
            // Get the parameter arrays from the shader
            EffectParameter weightsParameter = _gaussianBlur.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = _gaussianBlur.Parameters["SampleOffsets"];

            // How many samples by the shader?
            int sampleCount = weightsParameter.Elements.Count;

            // Initialize the algorithm
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample is always the center
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0, 0);

            // So as it totals everything
            float totalWeights = sampleWeights[0];

            // Every other sample is really two taps from either direction of the middle
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Pair i takes the Gaussian at i+1, so the first pair uses ComputeGaussian(1) and
                // the second ComputeGaussian(2).
                float weight = ComputeGaussian(i + 1);

                // The distance runs 1.5, 3.5, 5.5 and so on, two steps apart per pair.
                float d = (i * 2) + 1.5f;

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                // Added twice because the weight is used on both sides of the centre.
                totalWeights += weight * 2;
                
                // Out direction is spaced apart by the desired delta amount dx, dy
                Vector2 delta = new Vector2(dx, dy) * d;

                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // The algorithm weights should all add up to 1
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // After this division the weights total 1, which also cancels the constant factor
                // in ComputeGaussian, so only its exponent shapes the blur.
                sampleWeights[i] /= totalWeights;
            }

            // Let the hardware do the hard work submitting it to the GPU
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Returns exp(-n²/(2b²)) times 1/sqrt(2πb), with b the preset's BlurAmount. For b = 4 and
        /// n = 2 the exponent is -4/32 = -0.125. A larger b moves more weight to farther samples.
        /// </summary>
        float ComputeGaussian(float n)
        {
            float blurAmount = _bloomSettings.BlurAmount;

            return (float)(1.0 / Math.Sqrt(2 * Math.PI * blurAmount) * Math.Exp(-(n * n) / (2 * blurAmount * blurAmount)));
        }
    }
}
