using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using SpaceGame.Audio;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.IO;
using SpaceGame.Maps;
using SpaceGame.Particles;
using SpaceGame.States.StartMenuStuff;
using SpaceGame.UI.Menus;

namespace SpaceGame.States
{
    /// <summary>
    /// The first screen. A column of buttons on the left opens a page on the right, revealed by a
    /// laser sweep as in the pause menu: a new world, the saved worlds, a new character, or the
    /// settings; Quit ends the game. The current character (SpaceGame._playerEntity, at first the
    /// last one played) is shown at the bottom left, and clicking it opens the list of saved
    /// characters. The world buttons wait for a character. Loading or making a world hands over to
    /// MapLoadingState, which goes on to GameState. Questions (load this world?) are asked by a
    /// prompt that takes the mouse until it is answered.
    /// </summary>
    class StartMenuState : State
    {
        private static string _hudSpriteSheetPath = "SpriteSheets/hudSpriteSheet";
        private static string _hudSpriteSheetMapPath = "SpriteSheets/hudSpriteSheetMap";

        private static string _newWorldLabel = "New World";
        private static string _loadWorldLabel = "Load World";
        private static string _joinGameLabel = "Join Game";
        private static string _newCharacterLabel = "New Character";
        private static string _settingsLabel = "Settings";
        private static string _quitLabel = "Quit";

        private Input _input;

        private GraphicsDevice _graphicsDevice;
        private SpriteBatch _spriteBatch;

        private Rectangle _transitionBounds = new Rectangle(0, 0, 0, 0);

        private List<StartMenuButton> _startMenuButtons;
        private StartMenuButton _selectedStartMenuButton;

        private CurCharDisplay _curCharDisplay;
        private PromptMenu _promptMenu;

        private Texture2D _hudTexture;
        private Texture2D _whiteTriangle;
        private Texture2D _backgroundTexture;

        private float _buttonShrinkRatePerSecond = 30f;
        private float _buttonGlowRatePerSecond = 8f;

        private Rectangle _leftTopBounds;
        private Rectangle _leftMiddleBounds;
        private Rectangle _leftBottomBounds;

        private Rectangle _buttonHolderBounds;
        private Rectangle _buttonBounds;
        private Rectangle _buttonGlowBounds;

        private Rectangle _buttonHolder_greyscaleBounds;
        private Rectangle _button_greyscaleBounds;

        private Vector2 _leftSideStartPosition = new Vector2(0, 111);

        private int _leftSideBufferBetweenButtons = 8;
        private int _leftSideTopBuffer = 18;
        private int _leftSideBottomBuffer = 18;

        private Vector2 _buttonLocalOffset = new Vector2(11, 5);
        private Vector2 _buttonGlowLocalOffset = new Vector2(5, -1);

        private Menu _curMenu;
        private Menu _lastMenu;

        private bool _transitioningInMenu;
        private bool _transitioningOutMenu;
        private int _curMenuScissorY;
        private float _curMenuScissorHeight;
        private float _transitionLaserWidthPercent;
        private float _transitionLaserWidthPercent2 = 0.5f;
        private float _transitionLaserPercentPerSecond = 2f;
        private bool _transitionLaserBounced;
        private bool _transitionLaser2Bounced;

        private int _leftSideHeight;

        public StartMenuState() { }

        public override void Initialize(GraphicsDevice graphicsDevice, GameWindow gameWindow)
        {
            base.Initialize(graphicsDevice, gameWindow);

            _graphicsDevice = graphicsDevice;
            _input = new Input();
            // A button still held from the click that left the last screen is no new press.
            _input.CurrentMouseState = Mouse.GetState();

            _spriteBatch = new SpriteBatch(graphicsDevice);

            _startMenuButtons = new List<StartMenuButton>();

            // A saved player is read into the HUD's windows (crafting, wrist tool, equipment), so
            // the HUD is made before the last player is read.
            SpaceGame._hud = new Hud();
            SpaceGame._playerEntity = IOHandler.RetrieveLastPlayer();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice)
        {
            base.LoadContent(graphicsDevice);

            _hudTexture = ContentHandler.GetTexture(_hudSpriteSheetPath);
            _whiteTriangle = ContentHandler.GetTexture("Sprites/whiteTriangle");
            _backgroundTexture = ContentHandler.GetTexture("Sprites/Background/stars_new");

            _leftTopBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "leftSideTop");
            _leftMiddleBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "leftSideMiddle");
            // The same one-pixel trims as in the pause menu.
            _leftMiddleBounds.Y += 1;
            _leftMiddleBounds.Height -= 2;

            _leftBottomBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "leftSideBottom");

            _buttonHolderBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonHolder");
            _buttonHolderBounds.X += 1; _buttonHolderBounds.Width -= 1;

            _buttonHolder_greyscaleBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonHolder_greyscale");
            _buttonHolder_greyscaleBounds.X += 1; _buttonHolder_greyscaleBounds.Width -= 1;

            _buttonBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "deselectedButton");
            _button_greyscaleBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "deselectedButton_greyscale");

            _buttonGlowBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "selectionGlow");

            _curCharDisplay = new CurCharDisplay(_hudTexture);

            ParticleHandler.CacheParticleEffectScreen("ParticleEffects/build_line_32", 666);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Start()
        {
            base.Start();

            AddStartMenuButton(_newWorldLabel, true);
            AddStartMenuButton(_loadWorldLabel, true);
            AddStartMenuButton(_joinGameLabel, true);
            AddStartMenuButton(_newCharacterLabel, true);
            AddStartMenuButton(_settingsLabel, true);
            AddStartMenuButton(_quitLabel, true);

            int numButtons = _startMenuButtons.Count;
            _leftSideHeight = _leftSideTopBuffer + (_buttonHolderBounds.Height * numButtons) + ((numButtons - 1) * _leftSideBufferBetweenButtons) + _leftSideBottomBuffer;
        }

        /// <summary>
        /// The open page stops listening to the keyboard when the menu is left.
        /// </summary>
        public override void End()
        {
            base.End();

            if (_curMenu != null)
            {
                _curMenu.CleanUp();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Retries a settings write that was put off and deletes what is due.
            IOHandler.Update(gameTime);

            HandleInput(gameTime);
            // An answer to a prompt may have started a world, which ends this state.
            if (SpaceGame.GetState() != this)
            {
                return;
            }
            HandleStartMenuButtons(gameTime);

            ParticleHandler.Update(gameTime);

            _curCharDisplay.Update(gameTime, _curMenu);

            // While a prompt is up, the page under it does not take the mouse.
            if (_promptMenu != null)
            {
                _promptMenu.Update(gameTime);
                if (_promptMenu._isDead)
                {
                    _promptMenu = null;
                }
            }
            else if (_curMenu != null)
            {
                _curMenu.Update(gameTime);
            }

            if (_curMenu != null)
            {
                _transitionBounds.Y = (int)_curMenu.Y;
                _transitionBounds.X = (int)_curMenu.X;
                if (_lastMenu != null &&
                    _transitionBounds.X > (int)_lastMenu.X)
                {
                    _transitionBounds.X = (int)_lastMenu.X;
                }
            }
            else if (_lastMenu != null)
            {
                _transitionBounds.Y = (int)_lastMenu.Y;
                _transitionBounds.X = (int)_lastMenu.X;
            }

            // The menu transition, as in the pause menu: two pairs of laser ends ping-pong out of
            // phase while the reveal line moves down at 250 px/s.
            if (_transitioningInMenu ||
                _transitioningOutMenu)
            {
                float step = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _transitionLaserPercentPerSecond;
                _transitionLaserWidthPercent = PingPong(_transitionLaserWidthPercent, step, ref _transitionLaserBounced);
                _transitionLaserWidthPercent2 = PingPong(_transitionLaserWidthPercent2, step, ref _transitionLaser2Bounced);

                _curMenuScissorY = _transitionBounds.Y;
                _curMenuScissorHeight += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * 250f;

                if (_curMenuScissorHeight >= _transitionBounds.Height)
                {
                    _curMenuScissorHeight = _transitionBounds.Height;
                    _transitioningInMenu = false;
                    _lastMenu = null;
                    _transitioningOutMenu = false;
                }

                int numParticles = _transitionBounds.Width / 30 + 1;
                for (int i = 0; i < numParticles; i++)
                {
                    ParticleEffect pfx = ParticleHandler.GetNextCachedParticleEffectScreenInstance("ParticleEffects/build_line_32");
                    pfx.Trigger(new Vector2(_transitionBounds.X + (i * 30) + 15, _curMenuScissorY + _curMenuScissorHeight));
                }
            }
        }

        /// <summary>
        /// Moves the value by step towards 1, or back towards 0 once bounced, turning at each end.
        /// </summary>
        private static float PingPong(float value, float step, ref bool bounced)
        {
            if (bounced == false)
            {
                value += step;
                if (value >= 1f)
                {
                    value = 1f;
                    bounced = true;
                }
            }
            else
            {
                value -= step;
                if (value <= 0)
                {
                    value = 0f;
                    bounced = false;
                }
            }
            return value;
        }

        private void HandleInput(GameTime gameTime)
        {
            _input.Update(gameTime);

            if (SpaceGame.HasFocus() == false)
            {
                return;
            }

            Vector2 mousePosition = new Vector2(_input.CurrentMouseState.X, _input.CurrentMouseState.Y);
            if (_input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                _input.OldMouseState.LeftButton == ButtonState.Released)
            {
                PressedLeftMouseButton(mousePosition);
            }

            // The world buttons wait for a character.
            foreach (StartMenuButton smb in _startMenuButtons)
            {
                if (smb._label == _newWorldLabel || smb._label == _loadWorldLabel || smb._label == _joinGameLabel)
                {
                    smb._available = SpaceGame._playerEntity != null;
                }
            }

            _selectedStartMenuButton = null;
            if (_promptMenu == null)
            {
                foreach (StartMenuButton smb in _startMenuButtons)
                {
                    if (smb._available &&
                        smb.IsAtPoint(mousePosition))
                    {
                        _selectedStartMenuButton = smb;
                    }
                }
            }
        }

        private void PressedLeftMouseButton(Vector2 mousePosition)
        {
            if (_promptMenu != null)
            {
                _promptMenu.Pressed(mousePosition.X, mousePosition.Y);
                return;
            }

            // Clicks wait for the sweep to finish.
            if (_transitioningInMenu ||
                _transitioningOutMenu)
            {
                return;
            }

            foreach (StartMenuButton smb in _startMenuButtons)
            {
                if (smb._available &&
                    smb.IsAtPoint(mousePosition))
                {
                    ButtonPressed(smb._label);
                    return;
                }
            }

            if (_curCharDisplay.IsAtPoint(mousePosition) && _curMenu is SelectCharacterMenu == false)
            {
                SetMenu(new SelectCharacterMenu(this));
            }
        }

        /// <summary>
        /// Does what the button of that label names. A page that is already open is not opened
        /// again, which would replay the sweep.
        /// </summary>
        public void ButtonPressed(string label)
        {
            if (label == _quitLabel)
            {
                SpaceGame.QuitGame();
            }
            else if (IsMenuOfButton(_curMenu, label) == false)
            {
                if (label == _newWorldLabel)
                {
                    SetMenu(new CreateWorldMenu(this));
                }
                else if (label == _loadWorldLabel)
                {
                    SetMenu(new LoadWorldMenu(this));
                }
                else if (label == _joinGameLabel)
                {
                    SetMenu(new JoinGameMenu(this));
                }
                else if (label == _newCharacterLabel)
                {
                    SetMenu(new CreateCharacterMenu(this));
                }
                else if (label == _settingsLabel)
                {
                    SetMenu(new SettingsMenu());
                }
            }
        }

        private bool IsMenuOfButton(Menu menu, string label)
        {
            return (label == _newWorldLabel && menu is CreateWorldMenu) ||
                (label == _loadWorldLabel && menu is LoadWorldMenu) ||
                (label == _joinGameLabel && menu is JoinGameMenu) ||
                (label == _newCharacterLabel && menu is CreateCharacterMenu) ||
                (label == _settingsLabel && menu is SettingsMenu);
        }

        private void HandleStartMenuButtons(GameTime gameTime)
        {
            float seconds = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
            foreach (StartMenuButton smb in _startMenuButtons)
            {
                // A button stays lit while its page is open.
                if (smb == _selectedStartMenuButton ||
                    IsMenuOfButton(_curMenu, smb._label))
                {
                    smb._shrinkAmount = Math.Max(0, smb._shrinkAmount - seconds * _buttonShrinkRatePerSecond);
                    smb._glowAlpha = Math.Min(1, smb._glowAlpha + seconds * _buttonGlowRatePerSecond);
                }
                else
                {
                    smb._shrinkAmount = Math.Min(6, smb._shrinkAmount + seconds * _buttonShrinkRatePerSecond);
                    smb._glowAlpha = Math.Max(0, smb._glowAlpha - seconds * _buttonGlowRatePerSecond);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            _graphicsDevice.Clear(Color.Black);

            _spriteBatch.Begin();
            _spriteBatch.Draw(_backgroundTexture, new Vector2(SpaceGame.SCREEN_WIDTH / 2, SpaceGame.SCREEN_HEIGHT / 2),
                _backgroundTexture.Bounds, Color.White, 0.0f,
                new Vector2(_backgroundTexture.Bounds.Width / 2, _backgroundTexture.Bounds.Height / 2), 1.0f,
                SpriteEffects.None, 0.0f);

            // The new page shows above the sweep line and the old one below it.
            if (_curMenu != null)
            {
                DrawMenu(_curMenu, _transitioningInMenu, new Rectangle(0, _curMenuScissorY, SpaceGame.SCREEN_WIDTH, (int)_curMenuScissorHeight));
            }
            if (_lastMenu != null)
            {
                DrawMenu(_lastMenu, _transitioningOutMenu, new Rectangle(0, _curMenuScissorY + (int)_curMenuScissorHeight,
                    SpaceGame.SCREEN_WIDTH, _transitionBounds.Height - (int)_curMenuScissorHeight));
            }

            if (_transitioningInMenu ||
                _transitioningOutMenu)
            {
                DrawTransitionLasers();
            }

            DrawLeftSide();

            _spriteBatch.End();

            _curCharDisplay.Draw(_spriteBatch, SpaceGame._playerEntity);

            if (_promptMenu != null)
            {
                _spriteBatch.Begin();
                _promptMenu.Draw(_spriteBatch);
                _spriteBatch.End();
            }

            ParticleHandler.DrawScreen(_spriteBatch);
        }

        /// <summary>
        /// While clipped, the batch restarts with the scissor test for the page, then returns to
        /// the default batch.
        /// </summary>
        private void DrawMenu(Menu menu, bool clipped, Rectangle scissorRectangle)
        {
            Rectangle scissorCopy = _spriteBatch.GraphicsDevice.ScissorRectangle;

            if (clipped)
            {
                _spriteBatch.End();
                _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, Graphics._scissorRasterizerState, null, Matrix.Identity);
                _spriteBatch.GraphicsDevice.ScissorRectangle = scissorRectangle;
            }

            menu.Draw(_spriteBatch);

            if (clipped)
            {
                _spriteBatch.GraphicsDevice.ScissorRectangle = scissorCopy;
                _spriteBatch.End();
                _spriteBatch.Begin();
            }
        }

        /// <summary>
        /// The same beams as the pause menu's: four lasers from the bottom of the screen to the
        /// sweep line and two flickering triangles between them.
        /// </summary>
        private void DrawTransitionLasers()
        {
            float lineY = (float)(_curMenuScissorY + (int)_curMenuScissorHeight);
            Vector2 laserA = new Vector2(_transitionBounds.X + (_transitionBounds.Width * _transitionLaserWidthPercent), lineY);
            Vector2 laserB = new Vector2((_transitionBounds.X + _transitionBounds.Width) - (_transitionBounds.Width * _transitionLaserWidthPercent), lineY);
            Vector2 laserC = new Vector2(_transitionBounds.X + (_transitionBounds.Width * _transitionLaserWidthPercent2), lineY);
            Vector2 laserD = new Vector2((_transitionBounds.X + _transitionBounds.Width) - (_transitionBounds.Width * _transitionLaserWidthPercent2), lineY);
            Vector2 laserTarget = new Vector2((200 + ((SpaceGame.SCREEN_WIDTH - 200) / 2)), SpaceGame.SCREEN_HEIGHT);
            Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserA, Color.Cyan);
            Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserB, Color.Cyan);
            Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserC, Color.Cyan);
            Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserD, Color.Cyan);

            float aOff = Math.Abs(laserA.X - laserB.X);
            float bOff = Math.Abs(laserC.X - laserD.X);
            float cWidthPx = SpaceGame.SCREEN_HEIGHT - lineY;
            _spriteBatch.Draw(_whiteTriangle, laserTarget, _whiteTriangle.Bounds, Color.Cyan * (0.25f + (float)(Utils.MathUtils.random.NextDouble() * 0.1)), (float)(Math.PI), new Vector2(128, 0), new Vector2(aOff / 256f, cWidthPx / 256f), SpriteEffects.None, 0);
            _spriteBatch.Draw(_whiteTriangle, laserTarget, _whiteTriangle.Bounds, Color.Cyan * (0.25f + (float)(Utils.MathUtils.random.NextDouble() * 0.1)), (float)(Math.PI), new Vector2(128, 0), new Vector2(bOff / 256f, cWidthPx / 256f), SpriteEffects.None, 0);
        }

        private void DrawLeftSide()
        {
            _spriteBatch.Draw(_hudTexture, _leftSideStartPosition, _leftTopBounds, Color.White);
            _spriteBatch.Draw(_hudTexture, new Vector2(_leftSideStartPosition.X, _leftSideStartPosition.Y + _leftTopBounds.Height), _leftMiddleBounds, Color.White, 0, Vector2.Zero, new Vector2(1f, _leftSideHeight - _leftTopBounds.Height - _leftBottomBounds.Height), SpriteEffects.None, 0);
            _spriteBatch.Draw(_hudTexture, new Vector2(_leftSideStartPosition.X, _leftSideStartPosition.Y + _leftSideHeight - _leftBottomBounds.Height), _leftBottomBounds, Color.White);

            for (int i = 0; i < _startMenuButtons.Count; i++)
            {
                StartMenuButton smb = _startMenuButtons[i];
                Rectangle buttonBounds = smb._available ? _buttonBounds : _button_greyscaleBounds;
                Rectangle holderBounds = smb._available ? _buttonHolderBounds : _buttonHolder_greyscaleBounds;

                // The shrink crops the holder's left side, and the button and glow move left with
                // it.
                _spriteBatch.Draw(_hudTexture, smb._position, new Rectangle(holderBounds.X + (int)smb._shrinkAmount, holderBounds.Y,
                    holderBounds.Width - (int)smb._shrinkAmount, holderBounds.Height), Color.White);
                _spriteBatch.Draw(_hudTexture, new Vector2(smb._position.X + _buttonLocalOffset.X - (int)smb._shrinkAmount, smb._position.Y + _buttonLocalOffset.Y),
                    buttonBounds, Color.White);
                if (smb._glowAlpha > 0)
                {
                    _spriteBatch.Draw(_hudTexture, new Vector2(smb._position.X + _buttonGlowLocalOffset.X - (int)smb._shrinkAmount, smb._position.Y + _buttonGlowLocalOffset.Y),
                        _buttonGlowBounds, Color.White * smb._glowAlpha);
                }
            }

            for (int i = 0; i < _startMenuButtons.Count; i++)
            {
                StartMenuButton smb = _startMenuButtons[i];

                // The label is centred in the holder, following the shrink.
                Vector2 labelLocalOffset = new Vector2(_buttonHolderBounds.Width / 2 - smb._labelBounds.X / 2, _buttonHolderBounds.Height / 2 - smb._labelBounds.Y / 2);
                Vector2 labelPosition = new Vector2((int)(smb._position.X - (int)smb._shrinkAmount + 6), (int)smb._position.Y);
                Color labelColor = smb._available ? Color.Cyan : Color.Gray;
                Graphics.DrawStrokedString(_spriteBatch, ContentHandler._titleFont, smb._label, labelPosition + labelLocalOffset, labelColor, Color.Black);
            }
        }

        private void AddStartMenuButton(string label, bool available = true)
        {
            int index = _startMenuButtons.Count;

            // Buttons stack downward, as in the pause menu.
            Vector2 buttonPosition = new Vector2(_leftSideStartPosition.X + _leftMiddleBounds.Width,
                _leftSideStartPosition.Y + _leftSideTopBuffer + (index * (_buttonHolderBounds.Height + _leftSideBufferBetweenButtons)));
            Vector2 labelBounds = ContentHandler._titleFont.MeasureString(label);
            StartMenuButton smb = new StartMenuButton(label, labelBounds, buttonPosition, _buttonHolderBounds);
            smb._available = available;
            _startMenuButtons.Add(smb);
        }

        /// <summary>
        /// Swaps the page on the right with a sweep; null only sweeps the old page away. The old
        /// page is cleaned up at once but is drawn until the sweep has passed it.
        /// </summary>
        public void SetMenu(Menu menu)
        {
            _lastMenu = _curMenu;
            if (_lastMenu != null)
            {
                _transitioningOutMenu = true;
                _lastMenu.CleanUp();
            }
            _curMenu = menu;
            if (_curMenu != null)
            {
                AudioHandler.PlaySoundFX("LaserScanner");
                _transitionBounds.X = (int)_curMenu.X;
                _transitionBounds.Y = (int)_curMenu.Y;
                _transitionBounds.Width = _curMenu.Width;
                _transitionBounds.Height = _curMenu.Height;
                _transitioningInMenu = true;
            }
            else if (_lastMenu != null)
            {
                AudioHandler.PlaySoundFX("LaserScanner");
                _transitionBounds.X = (int)_lastMenu.X;
                _transitionBounds.Y = (int)_lastMenu.Y;
                _transitionBounds.Width = _lastMenu.Width;
                _transitionBounds.Height = _lastMenu.Height;
            }
            if (_lastMenu != null)
            {
                _transitionBounds.Width = Math.Max(_transitionBounds.Width, _lastMenu.Width);
                _transitionBounds.Height = Math.Max(_transitionBounds.Height, _lastMenu.Height);
            }
            _curMenuScissorY = 0;
            _curMenuScissorHeight = 0;
        }

        public Menu CurrentMenu
        {
            get { return _curMenu; }
        }

        #region Pages' requests

        public bool IsPromptOpen
        {
            get { return _promptMenu != null; }
        }

        /// <summary>
        /// Asks a yes or no question over everything; the answer runs the matching handler, if
        /// any.
        /// </summary>
        public void ShowPrompt(string message, PromptMenu.ConfirmPressedHandler confirmed, PromptMenu.CancelPressedHandler cancelled)
        {
            _promptMenu = new PromptMenu(message);
            _promptMenu.AttachConfirmPressedHandler(confirmed);
            _promptMenu.AttachCancelPressedHandler(cancelled);
        }

        /// <summary>
        /// Makes a saved character the current one, and the one the game starts with next time. A
        /// fresh HUD takes its saved windows.
        /// </summary>
        public void SelectPlayer(PlayerData playerData)
        {
            SpaceGame._hud = new Hud();
            SpaceGame._playerEntity = NewSaveHandler.RetrievePlayerEntity(playerData._playerId);
            IOHandler.SetLastPlayerID(playerData._playerId);
        }

        /// <summary>
        /// Dresses a new character, saves it and makes it the current one.
        /// </summary>
        public void CreateCharacter(PlayerEntity playerEntity, List<ArmorItem> clothes)
        {
            SpaceGame._hud = new Hud();
            foreach (ArmorItem armorItem in clothes)
            {
                armorItem.Use(playerEntity, SpaceGame._hud, null);
            }

            IOHandler.InsertNewPlayer(playerEntity);
            SpaceGame._playerEntity = playerEntity;
            IOHandler.SetLastPlayerID(playerEntity.LocalPlayerId);

            SetMenu(null);
        }

        /// <summary>
        /// Generates and saves a new world on the loading screen, then plays it with the player in
        /// its middle, after the intro where it has one.
        /// </summary>
        public void CreateWorld(string worldName, MapSize mapSize, MapGenType mapGenType)
        {
            SpaceGame._map = null;
            GameState._newWorld = true;
            MapLoadingState mapLoadingState = new MapLoadingState(true);
            // The loading screen is set first, as it makes the list its progress lines go to.
            SpaceGame.SetState(mapLoadingState);
            mapLoadingState.CreateNewMap(worldName, mapSize, mapGenType);
        }

        /// <summary>
        /// Loads a saved world on the loading screen, then plays it. The player goes to the middle
        /// of the world unless it was last in this world, where it is put back.
        /// </summary>
        public void LoadWorld(MapData mapData)
        {
            SpaceGame._map = null;
            bool centerPlayer = SpaceGame._playerEntity.LastMapName != mapData._mapName;
            MapLoadingState mapLoadingState = new MapLoadingState(centerPlayer);
            SpaceGame.SetState(mapLoadingState);
            mapLoadingState.LoadMap(mapData);
        }

        /// <summary>
        /// Joins the game that another player hosts at the address: the character's last world,
        /// or else the first saved one, is played first, and the game then goes over to the
        /// host's.
        /// </summary>
        public void JoinGame(string address)
        {
            List<MapData> mapsData = IOHandler.GetExistingMapsData();
            MapData mapData = mapsData.Find(m => m._mapName == SpaceGame._playerEntity.LastMapName);
            if (mapData == null && mapsData.Count > 0)
            {
                mapData = mapsData[0];
            }
            if (mapData == null)
            {
                ShowPrompt("A game is joined from a world of your own: make one first.", null, null);
                return;
            }
            GameState._joinAddress = address;
            LoadWorld(mapData);
        }

        #endregion
    }
}
