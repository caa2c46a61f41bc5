/*
 * Runs the in-game pause menu. It dims the game, draws a left panel of four buttons with hover
 * animations, and can open a Settings sub-menu. The sub-menu is revealed by a laser line sweeping
 * down its area, with the visible part clipped by a scissor rectangle. The calls must come in
 * order: Initialize creates the button list, LoadContent reads sprite rectangles, and Start lays
 * out buttons using those rectangles and the title font. Each frame, Update handles input, then
 * button animations, particles, the menu and the sweep; SetMenu starts a sweep, and Draw renders
 * the current state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Audio;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.IO;
using SpaceGame.Network;
using SpaceGame.Particles;
using SpaceGame.Items;

using Lidgren.Network;
using ProjectMercury;
using SpaceGame.Types;
using SpaceGame.UI;
using SpaceGame.UI.Menus;
using SpaceGame.Crafting;
using SpaceGame.Maps;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Entities.Items.Weapons.Guns;
using SpaceGame.Prefabs;
using SpaceGame.States.StartMenuStuff;
using Microsoft.Xna.Framework.Media;

namespace SpaceGame.States
{
    class InGameMenuState : State
    {
        /// <summary>
        /// This is the HUD sprite sheet and its map of named rectangles; LoadContent reads every
        /// panel and button source rectangle from the map.
        /// </summary>
        private static string _hudSpriteSheetPath = "SpriteSheets/hudSpriteSheet";
        private static string _hudSpriteSheetMapPath = "SpriteSheets/hudSpriteSheetMap";
        private static string _defaultPlayerNameText = "None";

        private Input _input;

        private GraphicsDevice _graphicsDevice;
        private SpriteBatch _spriteBatch;

        /// <summary>
        /// This is the screen area the sweep covers. SetMenu sizes it to the larger of the old and
        /// new menu, and Update keeps its X and Y following the menus.
        /// </summary>
        private Rectangle _transitionBounds = new Rectangle(0, 0, 0, 0);

        private List<StartMenuButton> _startMenuButtons;
        private StartMenuButton _selectedStartMenuButton;

        private Texture2D _hudTexture;
        private Texture2D _whiteTriangle;
        private Texture2D _blackSquare;

        /// <summary>
        /// Shrink runs between 0 and 6 pixels, so a full shrink at 30 px/s takes 0.2 s. Glow runs
        /// from 0 to 1 at 8 per second, taking 0.125 s.
        /// </summary>
        private float _buttonShrinkRatePerSecond = 30f;
        private float _buttonGlowRatePerSecond = 8f;
        /// <summary>
        /// This is the one-pixel source rectangle that Draw stretches to full screen size to dim
        /// the game.
        /// </summary>
        private Rectangle _blackSquareBounds;

        private Rectangle _leftTopBounds;
        private Rectangle _leftMiddleBounds;
        private Rectangle _leftBottomBounds;

        private Rectangle _buttonHolderBounds;
        private Rectangle _buttonBounds;
        private Rectangle _buttonGlowBounds;

        private Rectangle _buttonHolder_greyscaleBounds;
        private Rectangle _button_greyscaleBounds;

        /// <summary>
        /// The left panel's top-left corner on screen. Button i's top is at this Y + 18 + i *
        /// (holder height + 8).
        /// </summary>
        private Vector2 _leftSideStartPosition = new Vector2(0, 111);

        private int _leftSideBufferBetweenButtons = 8;
        private int _leftSideTopBuffer = 18;
        private int _leftSideBottomBuffer = 18;

        /// <summary>
        /// These are offsets of the button face and its glow from the holder's position.
        /// DrawLeftSide shifts both left by the button's shrink amount.
        /// </summary>
        private Vector2 _buttonLocalOffset = new Vector2(11, 5);
        private Vector2 _buttonGlowLocalOffset = new Vector2(5, -1);

        public static PlayerEntity _lastPlayerEntity;

        /// <summary>
        /// _curMenu is the sub-menu being shown, and _lastMenu is the one being wiped away. Update
        /// sets _lastMenu to null once the sweep finishes.
        /// </summary>
        private Menu _curMenu;
        private Menu _lastMenu;

        private bool _transitioningInMenu;
        private bool _transitioningOutMenu;
        private int _curMenuScissorY;
        /// <summary>
        /// The sweep line sits at _curMenuScissorY + _curMenuScissorHeight. The height grows from 0
        /// to the transition height at 250 px/s.
        /// </summary>
        private float _curMenuScissorHeight;
        /// <summary>
        /// Two values bounce between 0 and 1 at 2 per second to place the four beam endpoints. The
        /// second starts at 0.5, so the two pairs stay out of phase.
        /// </summary>
        private float _transitionLaserWidthPercent;
        private float _transitionLaserWidthPercent2 = 0.5f;
        private float _transitionLaserPercentPerSecond = 2f;
        private bool _transitionLaserBounced;
        private bool _transitionLaser2Bounced;

        private GameWindow _gameWindow;

        private List<MapData> _existingMapsData;
        private int _leftSideHeight;

        public InGameMenuState() { }

        /// <summary>
        /// The button list must exist here because Start adds to it.
        /// </summary>
        public override void Initialize(GraphicsDevice graphicsDevice, GameWindow gameWindow) {
            base.Initialize(graphicsDevice, gameWindow);

            _graphicsDevice = graphicsDevice;
            _gameWindow = gameWindow;
            _input = new Input();

            _spriteBatch = new SpriteBatch(graphicsDevice);

            _startMenuButtons = new List<StartMenuButton>();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice) {
            base.LoadContent(graphicsDevice);
            
            _hudTexture = ContentHandler.GetTexture(_hudSpriteSheetPath);
            _whiteTriangle = ContentHandler.GetTexture("Sprites/whiteTriangle");
            _blackSquare = ContentHandler.GetTexture("Sprites/blackSquare");

            // Keeps one pixel, one row and column in from the black square's corner.
            _blackSquareBounds = _blackSquare.Bounds;
            _blackSquareBounds.X += 1; _blackSquareBounds.Width = 1;
            _blackSquareBounds.Y += 1; _blackSquareBounds.Height = 1;

            _leftTopBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "leftSideTop");
            _leftMiddleBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "leftSideMiddle");
            // Trims the top and bottom row off the middle slice that DrawLeftSide stretches
            // vertically. A 10-px slice becomes rows 1 to 8.
            _leftMiddleBounds.Y += 1;
            _leftMiddleBounds.Height -= 2;

            _leftBottomBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "leftSideBottom");

            _buttonHolderBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonHolder");
            // Drops the holder's leftmost column, and the greyscale holder below is trimmed the
            // same way.
            _buttonHolderBounds.X += 1; _buttonHolderBounds.Width -= 1;

            _buttonHolder_greyscaleBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonHolder_greyscale");
            _buttonHolder_greyscaleBounds.X += 1; _buttonHolder_greyscaleBounds.Width -= 1;

            _buttonBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "deselectedButton");
            _button_greyscaleBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "deselectedButton_greyscale");
            
            _buttonGlowBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "selectionGlow");
            
            // Update pulls instances of this cached effect along the sweep line, so it must be
            // cached before any transition runs.
            ParticleHandler.CacheParticleEffectScreen("ParticleEffects/build_line_32", 666);
        }

        public override void Dispose() {
            base.Dispose();
            
        }

        /// <summary>
        /// Each button's index is taken from its add order, and that index fixes its vertical slot.
        /// This needs LoadContent's rectangles and the loaded title font.
        /// </summary>
        public override void Start() {
            base.Start();

            AddStartMenuButton("Back To Game", true);
            AddStartMenuButton("Settings", true);
            AddStartMenuButton("Quit to Main Menu", true);
            AddStartMenuButton("Quit to Desktop", true);
            
            int numButtons = _startMenuButtons.Count;
            // The panel height counts the buffers, the holders and the gaps between them. With
            // four buttons and a 30-px holder, that is 18 + 120 + 24 + 18 = 180.
            _leftSideHeight = _leftSideTopBuffer + (_buttonHolderBounds.Height * numButtons) + ((numButtons - 1) * _leftSideBufferBetweenButtons) + _leftSideBottomBuffer;
            
            GameTime gameTime = new GameTime(new TimeSpan(0), new TimeSpan(1600000));
        }

        public override void End() {
            base.End();

            
        }

        /// <summary>
        /// Input runs first, so the hovered button is current before HandleStartMenuButtons
        /// animates it.
        /// </summary>
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            HandleInput(gameTime);
            HandleStartMenuButtons(gameTime);

            ParticleHandler.Update(gameTime);

            if (_curMenu != null)
            {
                _curMenu.Update(gameTime);
            }

            // The sweep follows the menus' current positions. When both menus exist, X takes the
            // leftmost: a current X of 400 and a last X of 250 gives 250.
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

            //update menu transition stuff
            if (_transitioningInMenu ||
                _transitioningOutMenu)
            {
                // Laser 1 ping-pongs between 0 and 1. A 16 ms frame moves it by 0.032, so each
                // direction takes 0.5 s.
                if (_transitionLaserBounced == false)
                {
                    _transitionLaserWidthPercent += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _transitionLaserPercentPerSecond;
                    if (_transitionLaserWidthPercent >= 1f)
                    {
                        _transitionLaserWidthPercent = 1f;
                        _transitionLaserBounced = true;
                    }
                }
                else
                {
                    _transitionLaserWidthPercent -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _transitionLaserPercentPerSecond;
                    if (_transitionLaserWidthPercent <= 0)
                    {
                        _transitionLaserWidthPercent = 0f;
                        _transitionLaserBounced = false;
                    }
                }

                // Laser 2 bounces the same way, starting from 0.5.
                if (_transitionLaser2Bounced == false)
                {
                    _transitionLaserWidthPercent2 += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _transitionLaserPercentPerSecond;
                    if (_transitionLaserWidthPercent2 >= 1f)
                    {
                        _transitionLaserWidthPercent2 = 1f;
                        _transitionLaser2Bounced = true;
                    }
                }
                else
                {
                    _transitionLaserWidthPercent2 -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _transitionLaserPercentPerSecond;
                    if (_transitionLaserWidthPercent2 <= 0)
                    {
                        _transitionLaserWidthPercent2 = 0f;
                        _transitionLaser2Bounced = false;
                    }
                }

                // The clip's top stays at the bounds' top while its height grows. A 300-px-tall
                // area is fully revealed in 1.2 s.
                _curMenuScissorY = _transitionBounds.Y;
                _curMenuScissorHeight += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * 250f;
                
                // Reaching full height ends both transitions at once and drops the old menu. Draw
                // then shows the current menu unclipped.
                if (_curMenuScissorHeight >= _transitionBounds.Height)
                {
                    _curMenuScissorHeight = _transitionBounds.Height;
                    _transitioningInMenu = false;
                    _lastMenu = null;
                    _transitioningOutMenu = false;
                }

                // Fires one particle burst per 30 px of width, plus one, each centered 15 px into
                // its slot on the sweep line. A width of 300 gives 11 bursts, at X+15, X+45 and so
                // on up to X+315.
                int numParticles = _transitionBounds.Width / 30 + 1;
                for (int i = 0; i < numParticles; i++)
                {
                    ParticleEffect pfx = ParticleHandler.GetNextCachedParticleEffectScreenInstance("ParticleEffects/build_line_32");
                    pfx.Trigger(new Vector2(_transitionBounds.X + (i * 30) + 15, _curMenuScissorY + _curMenuScissorHeight));
                }
            }
            
        }

        /// <summary>
        /// Input is updated even without focus so that old and new states stay one frame apart.
        /// Without focus, clicks and hover are skipped, and the hovered button keeps its last
        /// value.
        /// </summary>
        private void HandleInput(GameTime gameTime) {
            _input.Update(gameTime);

            if (SpaceGame.HasFocus() == false) {
                return;
            }

            Vector2 mousePosition;
            MouseState curMouseState;

            mousePosition = new Vector2(_input.CurrentMouseState.X, _input.CurrentMouseState.Y);
            curMouseState = _input.CurrentMouseState;
            // A click counts only on the frame the button goes from released to pressed, so
            // holding it fires once.
            if (curMouseState.LeftButton == ButtonState.Pressed) {
                if (_input.OldMouseState.LeftButton == ButtonState.Released) {
                    PressedLeftMouseButton(mousePosition);
                }
            }

            // Hover is cleared every frame. If button areas overlap, the last matching button in
            // the list wins.
            _selectedStartMenuButton = null;
            foreach (StartMenuButton smb in _startMenuButtons)
            {
                if (smb._available &&
                    smb.IsAtPoint(mousePosition))
                {
                    _selectedStartMenuButton = smb;
                }
            }
        }

        /// <summary>
        /// Clicks are ignored while a sweep runs, so SetMenu is never started on top of one from
        /// here. Labels are matched by exact text, so any label changed in Start must be changed
        /// here too.
        /// </summary>
        private void PressedLeftMouseButton(Vector2 mousePosition) {
            if (_transitioningInMenu ||
                _transitioningOutMenu)
            {
                return;
            }

            foreach (StartMenuButton smb in _startMenuButtons) {
                if (smb._available &&
                    smb.IsAtPoint(mousePosition)) {
                    if (smb._label == "Quit to Main Menu") {
                        SpaceGame.SetState(new StartMenuState());
                    } else if (smb._label == "Quit to Desktop") {
                        SpaceGame.QuitGame();
                    } else if (smb._label == "Settings") {
                        // Settings only opens a new SettingsMenu when one is not already showing,
                        // so repeated clicks do not restart the sweep.
                        if (_curMenu is SettingsMenu == false)
                        {
                            SetMenu(new SettingsMenu());
                        }
                    }
                    else if (smb._label == "Back To Game")
                    {
                        SpaceGame._inGameMenuOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// The hovered button, and the Settings button while its menu is open, move toward shrink 0
        /// and glow 1. Every other button moves toward shrink 6 and glow 0. Each value is clamped
        /// to its end, so frame-time overshoot never leaves the range.
        /// </summary>
        private void HandleStartMenuButtons(GameTime gameTime)
        {
            

            bool stayActive = false;
            foreach (StartMenuButton smb in _startMenuButtons) {
                // This is reset for each button, so only Settings can be held active.
                stayActive = false;
                
                if (smb._label == "Settings" &&
                    _curMenu is SettingsMenu)
                {
                    stayActive = true;
                }

                if (smb == _selectedStartMenuButton ||
                    stayActive)
                {
                    if (smb._shrinkAmount > 0)
                    {
                        // At about 16.7 ms per frame, the shrink drops by 0.5 per frame.
                        smb._shrinkAmount -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _buttonShrinkRatePerSecond;
                        if (smb._shrinkAmount < 0)
                        {
                            smb._shrinkAmount = 0;
                        }
                    }
                    if (smb._glowAlpha < 1)
                    {
                        smb._glowAlpha += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _buttonGlowRatePerSecond;
                        if (smb._glowAlpha > 1)
                        {
                            smb._glowAlpha = 1;
                        }
                    }

                }
                else
                {
                    if (smb._shrinkAmount < 6)
                    {
                        smb._shrinkAmount += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _buttonShrinkRatePerSecond;
                        if (smb._shrinkAmount > 6)
                        {
                            smb._shrinkAmount = 6;
                        }
                    }
                    if (smb._glowAlpha > 0)
                    {
                        smb._glowAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _buttonGlowRatePerSecond;
                        if (smb._glowAlpha < 0)
                        {
                            smb._glowAlpha = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw order runs from back to front: the dim overlay, then the current menu, then the old
        /// menu, then the beams, then the panel. Particles come last, after the batch ends.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);
            
            Vector2 midScreen = new Vector2(SpaceGame.SCREEN_WIDTH / 2, SpaceGame.SCREEN_HEIGHT / 2);

            _spriteBatch.Begin();
            // Stretches the one-pixel source to the full screen at 25% opacity to dim the game.
            _spriteBatch.Draw(_blackSquare, Vector2.Zero, _blackSquareBounds, Color.White * 0.25f, 0, Vector2.Zero, new Vector2(SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT), SpriteEffects.None, 0);
            
            if (_curMenu != null)
            {
                Rectangle scissorCopy = _spriteBatch.GraphicsDevice.ScissorRectangle;

                // While sweeping in, only the strip from the top of the area down to the sweep
                // line is shown. Immediate mode flushes each sprite while the scissor is set. The
                // old scissor is restored and the batch is restarted with defaults before
                // continuing.
                if (_transitioningInMenu)
                {
                    _spriteBatch.End();
                    _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, Graphics._scissorRasterizerState, null, Matrix.Identity);
                    _spriteBatch.GraphicsDevice.ScissorRectangle = new Rectangle(0, _curMenuScissorY, SpaceGame.SCREEN_WIDTH, (int)_curMenuScissorHeight);
                }

                _curMenu.Draw(_spriteBatch);

                if (_transitioningInMenu)
                {
                    _spriteBatch.GraphicsDevice.ScissorRectangle = scissorCopy;
                    _spriteBatch.End();
                    _spriteBatch.Begin();
                }
            }
            if (_lastMenu != null)
            {
                Rectangle scissorCopy = _spriteBatch.GraphicsDevice.ScissorRectangle;

                if (_transitioningOutMenu)
                {
                    _spriteBatch.End();
                    _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, Graphics._scissorRasterizerState, null, Matrix.Identity);
                    // The old menu is clipped to the part below the line and down to the bottom of
                    // the area, so the new menu replaces it from the top down.
                    _spriteBatch.GraphicsDevice.ScissorRectangle = new Rectangle(0, _curMenuScissorY + (int)_curMenuScissorHeight, 
                        SpaceGame.SCREEN_WIDTH, _transitionBounds.Height - (int)_curMenuScissorHeight);
                    
                }

                _lastMenu.Draw(_spriteBatch);

                if (_transitioningOutMenu)
                {
                    _spriteBatch.GraphicsDevice.ScissorRectangle = scissorCopy;
                    _spriteBatch.End();
                    _spriteBatch.Begin();
                }
            }


            if(_transitioningInMenu ||
                _transitioningOutMenu)
            {
                // A and B mirror each other about the area's center, and so do C and D. All four
                // sit on the sweep line, and beams run to them from a point on the screen's bottom
                // edge. That point is centered in the part of the screen right of x = 200; a
                // 1280-px-wide screen gives x = 740.
                Vector2 laserA = new Vector2(_transitionBounds.X + (_transitionBounds.Width * _transitionLaserWidthPercent), (float)(_curMenuScissorY + (int)_curMenuScissorHeight));
                Vector2 laserB = new Vector2((_transitionBounds.X + _transitionBounds.Width) - (_transitionBounds.Width * _transitionLaserWidthPercent), (float)(_curMenuScissorY + (int)_curMenuScissorHeight));
                Vector2 laserC = new Vector2(_transitionBounds.X + (_transitionBounds.Width * _transitionLaserWidthPercent2), (float)(_curMenuScissorY + (int)_curMenuScissorHeight));
                Vector2 laserD = new Vector2((_transitionBounds.X + _transitionBounds.Width) - (_transitionBounds.Width * _transitionLaserWidthPercent2), (float)(_curMenuScissorY + (int)_curMenuScissorHeight));
                Vector2 laserTarget = new Vector2((200 + ((SpaceGame.SCREEN_WIDTH - 200) / 2)), SpaceGame.SCREEN_HEIGHT);
                Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserA, Color.Cyan);
                Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserB, Color.Cyan);
                Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserC, Color.Cyan);
                Graphics.DrawLaser(_spriteBatch, Vector2.Zero, laserTarget, laserD, Color.Cyan);

                // Each fan is as wide as its pair's span, Width * |1 - 2p|, and reaches from the
                // screen bottom up to the line. The divisions by 256 and the 128 origin size a
                // 256-px source to that width and height. Opacity flickers between 0.25 and 0.35
                // on each frame.
                float aOff = System.Math.Abs(laserA.X - laserB.X);
                float bOff = System.Math.Abs(laserC.X - laserD.X);
                float cWidthPx = SpaceGame.SCREEN_HEIGHT - (_curMenuScissorY + (int)_curMenuScissorHeight);
                _spriteBatch.Draw(_whiteTriangle, laserTarget, _whiteTriangle.Bounds, Color.Cyan * (0.25f + (float)(Utils.MathUtils.random.NextDouble() * 0.1)), (float)(System.Math.PI), new Vector2(128, 0), new Vector2(aOff / 256f, cWidthPx / 256f), SpriteEffects.None, 0);
                _spriteBatch.Draw(_whiteTriangle, laserTarget, _whiteTriangle.Bounds, Color.Cyan * (0.25f + (float)(Utils.MathUtils.random.NextDouble() * 0.1)), (float)(System.Math.PI), new Vector2(128, 0), new Vector2(bOff / 256f, cWidthPx / 256f), SpriteEffects.None, 0);
            }

            // The panel is drawn last inside the batch, so it covers menus and beams.
            DrawLeftSide();

            _spriteBatch.End();

            ParticleHandler.DrawScreen(_spriteBatch);
        }

        /// <summary>
        /// Draws the panel as three slices: top, middle and bottom. The middle's Y scale is the
        /// pixel gap between the top and bottom pieces, and its drawn height is that scale times
        /// the trimmed slice height.
        /// </summary>
        private void DrawLeftSide()
        {
            // Draw Left Side
            _spriteBatch.Draw(_hudTexture, _leftSideStartPosition, _leftTopBounds, Color.White);
            _spriteBatch.Draw(_hudTexture, new Vector2(_leftSideStartPosition.X, _leftSideStartPosition.Y + _leftTopBounds.Height), _leftMiddleBounds, Color.White, 0, Vector2.Zero, new Vector2(1f, _leftSideHeight - _leftTopBounds.Height - _leftBottomBounds.Height), SpriteEffects.None, 0);
            _spriteBatch.Draw(_hudTexture, new Vector2(_leftSideStartPosition.X, _leftSideStartPosition.Y + _leftSideHeight - _leftBottomBounds.Height), _leftBottomBounds, Color.White);

            int numButtons = _startMenuButtons.Count;
            
            for (int i = 0; i < numButtons; i++)
            {
                StartMenuButton smb = _startMenuButtons[i];
                Rectangle buttonBounds;
                Rectangle holderBounds;
                // Available buttons use the coloured sprites, and unavailable ones use the
                // greyscale versions.
                if (smb._available)
                {
                    buttonBounds = _buttonBounds;
                    holderBounds = _buttonHolderBounds;
                }
                else
                {
                    buttonBounds = _button_greyscaleBounds;
                    holderBounds = _buttonHolder_greyscaleBounds;
                }

                // Cropping shrinkAmount columns off the holder's left while drawing at the same
                // spot pulls its right edge in. At shrink 6, the holder is 6 px narrower.
                _spriteBatch.Draw(_hudTexture, smb._position, new Rectangle(holderBounds.X + (int)smb._shrinkAmount, holderBounds.Y,
                                                                                                    holderBounds.Width - (int)smb._shrinkAmount, holderBounds.Height), Color.White);

                

                // The face and glow shift left by the same amount, so they stay attached to the
                // shrinking holder.
                _spriteBatch.Draw(_hudTexture, new Vector2(smb._position.X + _buttonLocalOffset.X + (-1 * (int)smb._shrinkAmount), smb._position.Y + _buttonLocalOffset.Y), 
                                                                                        buttonBounds, Color.White);
                if (smb._glowAlpha > 0) {
                    _spriteBatch.Draw(_hudTexture, new Vector2(smb._position.X + _buttonGlowLocalOffset.X + (-1 * (int)smb._shrinkAmount), smb._position.Y + _buttonGlowLocalOffset.Y), _buttonGlowBounds,
                                                                                            Color.White * smb._glowAlpha);
                }
            }

            // Labels are drawn in a second loop so all text sits above every button. Each label is
            // centered in the holder from its measured size using integer division. Its X also
            // moves left with the shrink and is 6 px right of the holder's start.
            for (int i = 0; i < numButtons; i++)
            {

                StartMenuButton smb = _startMenuButtons[i];

                Vector2 labelLocalOffset = new Vector2(_buttonHolderBounds.Width / 2 - smb._labelBounds.X / 2, _buttonHolderBounds.Height / 2 - smb._labelBounds.Y / 2);
                Vector2 labelPosition = new Vector2((int)(_leftSideStartPosition.X + _leftMiddleBounds.Width + -1 * (int)smb._shrinkAmount + 6), 
                                                                (int)(_leftSideStartPosition.Y + _leftSideTopBuffer + (i * (_buttonHolderBounds.Height + _leftSideBufferBetweenButtons))));
                Color labelColor = Color.Cyan;
                if (smb._available == false)
                {
                    labelColor = Color.Gray;
                }
                Graphics.DrawStrokedString(_spriteBatch, ContentHandler._titleFont, smb._label, labelPosition + labelLocalOffset, labelColor, Color.Black);
            }
        }

        /// <summary>
        /// The button's index is the list's current count, so the order of calls sets the vertical
        /// order. The title font must already be loaded to measure the label.
        /// </summary>
        private void AddStartMenuButton(string label, bool available = true) {

            int index = _startMenuButtons.Count;

            Vector2 buttonPosition = new Vector2(_leftSideStartPosition.X + _leftMiddleBounds.Width, 
                                                                _leftSideStartPosition.Y + _leftSideTopBuffer + (index * (_buttonHolderBounds.Height + _leftSideBufferBetweenButtons)));
            Vector2 labelBounds = ContentHandler._titleFont.MeasureString(label);
            StartMenuButton smb = new StartMenuButton(label, labelBounds, buttonPosition, _buttonHolderBounds);
            if (available == false) {
                smb._available = false;
            }
            _startMenuButtons.Add(smb);
        }

        /// <summary>
        /// The old menu becomes _lastMenu, is cleaned up and set to sweep out. A new menu sizes the
        /// area to its own rectangle and sweeps in. Passing null while a menu is shown uses the old
        /// menu's rectangle and only sweeps out.
        /// </summary>
        public void SetMenu(Menu menu)
        {
            _lastMenu = _curMenu;
            if (_lastMenu != null)
            {
                //do cleanup, stuff
                _transitioningOutMenu = true;
                _lastMenu.CleanUp();
            }
            _curMenu = menu;
            if (_curMenu != null)
            {
                //start transition
                AudioHandler.PlaySoundFX("LaserScanner");
                _transitionBounds.X = (int)_curMenu.X;
                _transitionBounds.Y = (int)_curMenu.Y;
                _transitionBounds.Width = _curMenu.Width;
                _transitionBounds.Height = _curMenu.Height;
                _transitioningInMenu = true;
            }
            else if (_lastMenu != null)
            {
                //finish off the transition
                AudioHandler.PlaySoundFX("LaserScanner");
                _transitionBounds.X = (int)_lastMenu.X;
                _transitionBounds.Y = (int)_lastMenu.Y;
                _transitionBounds.Width = _lastMenu.Width;
                _transitionBounds.Height = _lastMenu.Height;
            }
            // The area widens to the larger of the two menus. A new 400x300 menu over an old
            // 500x200 one gives 500x300.
            if (_lastMenu != null)
            {
                if (_lastMenu.Width > _transitionBounds.Width)
                {
                    _transitionBounds.Width = _lastMenu.Width;
                }
                if (_lastMenu.Height > _transitionBounds.Height)
                {
                    _transitionBounds.Height = _lastMenu.Height;
                }

            }
            // Resets the clip so the sweep starts again from zero height. Update then moves its
            // top to the area's Y.
            _curMenuScissorY = 0;
            _curMenuScissorHeight = 0;
        }
    }
}
