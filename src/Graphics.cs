/*
 * Central static graphics store for the game. Initialize loads the effect, tile and entity
 * textures and the named sprite-sheet regions, then builds the render targets, alpha-test effects
 * and stencil states used for lighting, so it must run before any other member here is used. The
 * Add* methods queue debug markers and labels. Draw renders them in one batch and then empties
 * every temporary queue, so each queued item shows for a single call. DrawLaser, DrawLightning and
 * DrawGlowingLine rotate and stretch small regions of the effects atlas between two world points.
 * ChangeResolution rebuilds only the stencil and temp targets and the effects.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Utils;

namespace SpaceGame
{
    class Graphics
    {
		/// <summary>
		/// The texture and its map are used as a pair: the texture is drawn, and the map path is
		/// what GetCompiledRectangle uses to look up named regions such as "laser" and
		/// "lightningMid".
		/// </summary>
		static string _effectTexturePath = "SpriteSheets/EffectsSpriteSheet";
		static string _effectTextureMapPath = "SpriteSheets/EffectsSpriteSheetMap";
		public static string _hudSpriteSheetPath = "SpriteSheets/hudSpriteSheet";
		public static string _hudSpriteSheetMapPath = "SpriteSheets/hudSpriteSheetMap";

		/// <summary>
		/// Trimmed laser region; its height is the divisor DrawLaser uses to stretch the strip to
		/// the beam's length.
		/// </summary>
		static Rectangle _laserBounds;
		/// <summary>
		/// The foreground, light overlay and temp targets match the back buffer. The stencil target
		/// uses the SCREEN constants and carries a depth-stencil buffer. The two shadow targets are
		/// 1.5 times the back buffer in each direction.
		/// </summary>
		static RenderTarget2D _foregroundRenderTarget;
		static RenderTarget2D _stencilRenderTarget;
		static RenderTarget2D _shadowRenderTarget1;
		static RenderTarget2D _shadowRenderTarget2;
		static RenderTarget2D _lightOverlayTarget;
		static RenderTarget2D _tempRenderTarget;
		/// <summary>
		/// Built in InitializeEffects and rebuilt on every ChangeResolution call.
		/// </summary>
		static AlphaTestEffect _alphaTestEffectKeepOpaque;
		static AlphaTestEffect _alphaTestEffectKeepTransparent;
		static DepthStencilState _stencilAlways;
		static DepthStencilState _stencilKeepIfZero;
		static DepthStencilState _stencilKeepIfOne;
		/// <summary>
		/// Created in Initialize; public so other drawing code can pass it to SpriteBatch.Begin
		/// directly.
		/// </summary>
		public static BlendState _shadowMaskBlendState;
		static Effect _brightnessAndContrastFX;
		static Texture2D _targettingSprite;
		static Texture2D _greenPixel;

		/// <summary>
		/// All lists below except _permanentDrawPoints are emptied at the end of every Draw call.
		/// Each label list is paired with a point list, so entries at the same index belong
		/// together.
		/// </summary>
		static List<Vector2> _temporaryScreenDrawPoints = new List<Vector2>();
		static List<Vector2> _temporaryDrawPoints = new List<Vector2>();
		static List<Vector2> _permanentDrawPoints = new List<Vector2>();
		static List<ColoredTemporaryDrawPoint> _coloredTemporaryDrawPoints = new List<ColoredTemporaryDrawPoint>();
		static List<Rectangle> _temporaryDrawRects = new List<Rectangle>();
		static List<Vector2> _temporaryDrawLabelPoints = new List<Vector2>();
		static List<string> _temporaryDrawLabels = new List<string>();
		static List<Vector2> _temporaryScreenDrawLabelPoints = new List<Vector2>();
		static List<string> _temporaryScreenDrawLabels = new List<string>();

		public static Texture2D _newTargetSprite;
		public static Texture2D _tileSpriteSheet;
		public static Texture2D _effectsTexture;
		public static Texture2D _entitySpriteSheet;

		//Grass textures.
		public static Rectangle _grassSingleFringe;
		public static Rectangle _grassEdgeFringe;
		public static Rectangle _grassCenterFringe;
		public static Rectangle _grassSingleOverlay;
		public static Rectangle _grassEdgeOverlay;
		public static Rectangle _grassCenterOverlay;
		public static Rectangle _grassSideFringe;
		public static Rectangle _grassSideFringeTopSingle;
		public static Rectangle _grassSideFringeTop;
		
		//Dirt textures.
		public static Rectangle _dirtPlantedSprite;

		/// <summary>
		/// Only stored and exposed through DrawLighting; nothing in this class reads it.
		/// </summary>
		static bool _drawLighting = true;
		public static RasterizerState _scissorRasterizerState = new RasterizerState() { ScissorTestEnable = true };

		/// <summary>
		/// Regions on the effects atlas for the lightning and glowing-line drawing. The origins are
		/// derived from the bounds in Initialize.
		/// </summary>
		static Rectangle _lightningEndCapBounds;
		static Rectangle _lightningMidBounds;
		static Vector2 _lightningEndCapOrigin;
		static Vector2 _lightningMidOrigin;
		static Rectangle _lightningBounds;

		public static Rectangle _copperOreOverlayBounds;
		public static Rectangle _ironOreOverlayBounds;
		public static Rectangle _leadOreOverlayBounds;
		public static Rectangle _tinOreOverlayBounds;
		public static Rectangle _silverOreOverlayBounds;
		public static Rectangle _anthraciteOreOverlayBounds;
		public static Rectangle _goldOreOverlayBounds;

		//Background grass textures.
		public static Rectangle _lushGrass32;
		public static Rectangle _lushGrass64;
		public static Rectangle _lushGrass128;
		public static Rectangle _woodlandGrass32;
		public static Rectangle _woodlandGrass64;
		public static Rectangle _woodlandGrass128;

		public static void Initialize(GraphicsDevice graphicsDevice)
		{
			_effectsTexture = ContentHandler.GetTexture(_effectTexturePath);

			//Laser is now defined on EffectsSpriteSheet.
			_laserBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "laser");
			// Drops one row from the top and one from the bottom of the named region. For example,
			// Y=10, Height=20 becomes Y=11, Height=18.
			_laserBounds.Y += 1;
			_laserBounds.Height -= 2;

			var pParams = graphicsDevice.PresentationParameters;

			// Back-buffer sized with no depth buffer, since only colour is drawn into it.
			_foregroundRenderTarget = new RenderTarget2D(graphicsDevice, pParams.BackBufferWidth, pParams.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
			// Depth24Stencil8 is needed here because the StencilAlways and StencilKeepIf* states
			// read and write a stencil buffer, and the other targets have none.
			_stencilRenderTarget = new RenderTarget2D(graphicsDevice, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
			// Width plus half the width, truncated to int. For example, a 1280x720 back buffer
			// gives 1920x1080.
			_shadowRenderTarget1 = new RenderTarget2D(graphicsDevice, (int)(pParams.BackBufferWidth + ((float)pParams.BackBufferWidth * 0.5f)), (int)(pParams.BackBufferHeight + ((float)pParams.BackBufferHeight * 0.5f)), false, SurfaceFormat.Color, DepthFormat.None);
			_shadowRenderTarget2 = new RenderTarget2D(graphicsDevice, (int)(pParams.BackBufferWidth + ((float)pParams.BackBufferWidth * 0.5f)), (int)(pParams.BackBufferHeight + ((float)pParams.BackBufferHeight * 0.5f)), false, SurfaceFormat.Color, DepthFormat.None);
			_lightOverlayTarget = new RenderTarget2D(graphicsDevice, pParams.BackBufferWidth, pParams.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
			_tempRenderTarget = new RenderTarget2D(graphicsDevice, pParams.BackBufferWidth, pParams.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
			// Builds the alpha-test effects and stencil states. They depend only on the device and
			// the SCREEN constants, not on anything loaded above.
			InitializeEffects(graphicsDevice);

			_brightnessAndContrastFX = ContentHandler.GetEffect("FX/BrightnessAndContrast");
			_targettingSprite = ContentHandler.GetTexture("Sprites/visibileCollisionThing");
			_greenPixel = ContentHandler.GetTexture("greenpixel");
			_newTargetSprite = ContentHandler.GetTexture("Sprites/newTargetSprite");
			_tileSpriteSheet = ContentHandler.GetTexture("SpriteSheets/tileSpriteSheet");
			_entitySpriteSheet = ContentHandler.GetTexture("entitySpriteSheet");

			_grassSingleFringe = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_fringe_single");
			_grassEdgeFringe = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_fringe_edge");
			_grassCenterFringe = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_fringe_center");
			_grassSingleOverlay = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_overlay_single");
			_grassEdgeOverlay = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_overlay_edge");
			_grassCenterOverlay = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_overlay_center");
			_grassSideFringe = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_fringe_side");
			_grassSideFringeTopSingle = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_fringe_side_top_single");
			_grassSideFringeTop = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "grass_fringe_side_top");
			_dirtPlantedSprite = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "dirtPlanted");

			_copperOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "ore_copper_overlay_var0");
			_ironOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "ore_iron_overlay_var0");
			_leadOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "ore_lead_overlay");
			_tinOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "ore_tin_overlay_var0");
			_silverOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "ore_silver_overlay");
			_anthraciteOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "anthracite_overlay");
			_goldOreOverlayBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/tileSpriteSheetMap", "ore_gold_overlay");

			_lushGrass32 = ContentHandler.GetCompiledRectangle("SpriteSheets/Biomes/bgDefaultTextureMap", "lush_grass_parallax32");
			_lushGrass64 = ContentHandler.GetCompiledRectangle("SpriteSheets/Biomes/bgDefaultTextureMap", "lush_grass_parallax64");
			_lushGrass128 = ContentHandler.GetCompiledRectangle("SpriteSheets/Biomes/bgDefaultTextureMap", "lush_grass_parallax128");
			_woodlandGrass32 = ContentHandler.GetCompiledRectangle("SpriteSheets/Biomes/bgDefaultTextureMap", "woodland_grass_parallax32");
			_woodlandGrass64 = ContentHandler.GetCompiledRectangle("SpriteSheets/Biomes/bgDefaultTextureMap", "woodland_grass_parallax64");
			_woodlandGrass128 = ContentHandler.GetCompiledRectangle("SpriteSheets/Biomes/bgDefaultTextureMap", "woodland_grass_parallax128");

			// Source colour and alpha are added at full weight, and destination alpha is scaled by
			// one minus the source colour. The colour destination factor keeps the constructor's
			// default.
			_shadowMaskBlendState = new BlendState();
			_shadowMaskBlendState.AlphaSourceBlend = Blend.One;
			_shadowMaskBlendState.ColorSourceBlend = Blend.One;
			_shadowMaskBlendState.AlphaDestinationBlend = Blend.InverseSourceColor;

			_lightningEndCapBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "lightningCap");
			_lightningMidBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "lightningMid");
			// Narrows the middle piece to a single column, one pixel in from its left edge. For
			// example, X=40, Width=8 becomes X=41, Width=1. DrawGlowingLine then stretches that
			// column to the line's length.
			_lightningMidBounds.X += 1;
			_lightningMidBounds.Width = 1;

			// The origin is the cap's right edge at half height, using integer division, so a
			// height of 7 gives 3. The cap therefore ends exactly on the point it is drawn at.
			_lightningEndCapOrigin = new Vector2(_lightningEndCapBounds.Width, _lightningEndCapBounds.Height / 2);
			_lightningMidOrigin = new Vector2(0, _lightningMidBounds.Height / 2);
			// Same one-column narrowing as the middle piece; DrawLightning stretches this column
			// horizontally by the bolt's length.
			_lightningBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "lightningMidTest");
			_lightningBounds.X += 1;
			_lightningBounds.Width = 1;
		}

		public static void InitializeEffects(GraphicsDevice graphicsDevice)
		{
			// Maps pixel coordinates to clip space with (0,0) at the top-left and y growing
			// downward, using the SCREEN constants rather than the back-buffer size.
			Matrix projection = Matrix.CreateOrthographicOffCenter(0, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT, 0, 0, 1);
			// Applied before the projection in the product below, so a vertex at (10,10) is
			// treated as pixel (9.5,9.5).
			Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0); //Fix for DepthState.None.

			// Greater-than against a reference of 0 passes every texel with any alpha and discards
			// fully transparent ones.
			_alphaTestEffectKeepOpaque = new AlphaTestEffect(graphicsDevice)
			{
				VertexColorEnabled = true,
				DiffuseColor = Color.White.ToVector3(),
				AlphaFunction = CompareFunction.Greater,
				ReferenceAlpha = 0,
				World = Matrix.Identity,
				View = Matrix.Identity,
				Projection = halfPixelOffset * projection
			};

			_alphaTestEffectKeepTransparent = new AlphaTestEffect(graphicsDevice)
			{
				VertexColorEnabled = true,
				DiffuseColor = Color.White.ToVector3(),
				AlphaFunction = CompareFunction.Less,
				ReferenceAlpha = 0,
				World = Matrix.Identity,
				View = Matrix.Identity,
				Projection = halfPixelOffset * projection
			};

			// Writes 1 into the stencil buffer wherever a pixel is drawn, whatever was there. The
			// depth test is off so draw order alone decides coverage.
			_stencilAlways = new DepthStencilState()
			{
				StencilEnable = true,
				StencilFunction = CompareFunction.Always,
				StencilPass = StencilOperation.Replace,
				ReferenceStencil = 1,
				DepthBufferEnable = false
			};

			// Passes only where the stencil still holds 0 and leaves the buffer unchanged. After
			// marking with StencilAlways, this selects the unmarked area.
			_stencilKeepIfZero = new DepthStencilState()
			{
				StencilEnable = true,
				StencilFunction = CompareFunction.Equal,
				StencilPass = StencilOperation.Keep,
				ReferenceStencil = 0,
				DepthBufferEnable = false
			};

			// Counterpart of StencilKeepIfZero: passes only where StencilAlways has written 1,
			// without changing the buffer.
			_stencilKeepIfOne = new DepthStencilState()
			{
				StencilEnable = true,
				StencilFunction = CompareFunction.Equal,
				StencilPass = StencilOperation.Keep,
				ReferenceStencil = 1,
				DepthBufferEnable = false
			};
		}

		/// <summary>
		/// Only the stencil and temp targets take the new size. The foreground, shadow and light
		/// overlay targets keep the sizes set in Initialize. The rebuilt effects take their
		/// projection from the SCREEN constants, not from width and height.
		/// </summary>
		public static void ChangeResolution(int width, int height)
		{
			_stencilRenderTarget = new RenderTarget2D(SpaceGame.GetGraphicsDevice(), width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
			_tempRenderTarget = new RenderTarget2D(SpaceGame.GetGraphicsDevice(), width, height, false, SurfaceFormat.Color, DepthFormat.None);

			InitializeEffects(SpaceGame.GetGraphicsDevice());
		}

		//In order to make the whole screen, regardless of resolution, completely
		//fit in the tiny window of the game, we need to draw to a special render target.

		//This makes it so the player can see a lot more things at once by
		//changing the resolution.
		public static RenderTarget2D ForegroundRenderTarget
		{
			get { return _foregroundRenderTarget; }
			set { _foregroundRenderTarget = value; }
		}

		//Used to keep track of what's visible at the current time, used for lights.
		public static RenderTarget2D StencilRenderTarget
		{
			get { return _stencilRenderTarget; }
			set { _stencilRenderTarget = value; }
		}

		//Temporary render target used for postprocessing.
		public static RenderTarget2D TempRenderTarget
		{
			get { return _tempRenderTarget; }
			set { _tempRenderTarget = value; }
		}

		//Used to draw one layer of shadows.
		public static RenderTarget2D ShadowRenderTarget1
		{
			get { return _shadowRenderTarget1; }
			set { _shadowRenderTarget1 = value; }
		}

		//Used to draw a second layer of shadows.
		public static RenderTarget2D ShadowRenderTarget2
		{
			get { return _shadowRenderTarget2; }
			set { _shadowRenderTarget2 = value; }
		}

		/// <summary>
		/// Back-buffer sized, created in Initialize and not resized by ChangeResolution.
		/// </summary>
		public static RenderTarget2D LightOverlayTarget
		{
			get { return _lightOverlayTarget; }
			set { _lightOverlayTarget = value; }
		}


		//Used to guarantee we're only drawing opaque pixels by using an alpha test function.
		public static AlphaTestEffect AlphaTestEffectKeepOpaque
		{
			get { return _alphaTestEffectKeepOpaque; }
			set { _alphaTestEffectKeepOpaque = value; }
		}

		//Used to guarantee we're only drawing transparent pixels by using an alpha test function.
		public static AlphaTestEffect AlphaTestEffectKeepTransparent
		{
			get { return _alphaTestEffectKeepTransparent; }
			set { _alphaTestEffectKeepTransparent = value; }
		}

		//Always replace the stencil value.
		public static DepthStencilState StencilAlways
		{
			get { return _stencilAlways; }
			set { _stencilAlways = value; }
		}

		//Keep the stencil value if it's zero.
		public static DepthStencilState StencilKeepIfZero
		{
			get { return _stencilKeepIfZero; }
			set { _stencilKeepIfZero = value; }
		}

		//Keep the stencil value if it's one.
		public static DepthStencilState StencilKeepIfOne
		{
			get { return _stencilKeepIfOne; }
			set { _stencilKeepIfOne = value; }
		}

		/// <summary>
		/// Read-only; loaded once in Initialize from "FX/BrightnessAndContrast".
		/// </summary>
		public static Effect BrightnessAndContrastFX
		{
			get { return _brightnessAndContrastFX; }
		}

		/// <summary>
		/// Opens its own Begin/End pair, so the caller must not have the batch open. World-space
		/// items are shifted by screenGameFieldPosition: a point at (500,300) with the field at
		/// (400,200) lands at (100,100). Screen-space items are drawn as given. All temporary
		/// queues are cleared afterwards.
		/// </summary>
		public static void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
		{
			spriteBatch.Begin();

			//Draw local points.

			foreach (var drawPoint in _temporaryDrawPoints) {
				// Half-transparent white, centred on the point.
				spriteBatch.Draw(_targettingSprite, new Vector2(drawPoint.X - screenGameFieldPosition.X, drawPoint.Y - screenGameFieldPosition.Y), _targettingSprite.Bounds, Color.White * 0.5f,
					0.0f, new Vector2(_targettingSprite.Width / 2.0f, _targettingSprite.Height / 2.0f), 1.0f, SpriteEffects.None, 0);
			}

			//Draw screen points.

			foreach (var drawPoint in _temporaryScreenDrawPoints) {
				spriteBatch.Draw(_targettingSprite, new Vector2(drawPoint.X, drawPoint.Y), _targettingSprite.Bounds, Color.White,
					0.0f, new Vector2(_targettingSprite.Width / 2.0f, _targettingSprite.Height / 2.0f), 1.0f, SpriteEffects.None, 0);
			}

			//Draw permanent points. These can't be removed, for debugging.

			foreach (var drawPoint in _permanentDrawPoints) {
				// Top-left origin at scale 1, so each permanent point draws the green texture
				// unscaled at that spot. These are never cleared.
				spriteBatch.Draw(_greenPixel, new Vector2(drawPoint.X - screenGameFieldPosition.X, drawPoint.Y - screenGameFieldPosition.Y), _greenPixel.Bounds, Color.White,
					0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
			}

			//Draw points that are different colors.

			foreach (var drawPoint in _coloredTemporaryDrawPoints) {
				// The marker's tint comes from the queued colour; the sprite is centred on the
				// world position.
				Vector2 position = drawPoint._globalPosition;
				Color color = drawPoint._color;
				spriteBatch.Draw(_newTargetSprite, new Vector2(position.X - screenGameFieldPosition.X, position.Y - screenGameFieldPosition.Y), _newTargetSprite.Bounds, color,
					0.0f, new Vector2(_newTargetSprite.Width / 2.0f, _newTargetSprite.Height / 2.0f), 1.0f, SpriteEffects.None, 0);
			}

			// The scale is the rectangle's width and height, so the pixel texture is stretched out
			// from the rectangle's top-left corner at half opacity.
			foreach (var drawRect in _temporaryDrawRects) {
				spriteBatch.Draw(_greenPixel, new Vector2(drawRect.X - screenGameFieldPosition.X, drawRect.Y - screenGameFieldPosition.Y),
					_greenPixel.Bounds, Color.White * 0.5f,
					0.0f, new Vector2(0, 0), new Vector2(drawRect.Width, drawRect.Height), SpriteEffects.None, 0);
			}

			// Reads both parallel lists with the same index. AddTemporaryDrawLabel appends to
			// each, so their counts stay equal.
			for (int i = 0, j = _temporaryDrawLabels.Count; i < j; ++i) {
				String drawLabel = _temporaryDrawLabels[i];
				Vector2 drawLabelPoint = _temporaryDrawLabelPoints[i];
				spriteBatch.DrawString(ContentHandler._spriteFont, drawLabel, drawLabelPoint - screenGameFieldPosition, Color.White);
			}

			// Screen labels use their stored positions with no field offset.
			for (int i = 0, j = _temporaryScreenDrawLabels.Count; i < j; ++i) {
				String drawLabel = _temporaryScreenDrawLabels[i];
				Vector2 drawLabelPoint = _temporaryScreenDrawLabelPoints[i];
				spriteBatch.DrawString(ContentHandler._spriteFont, drawLabel, drawLabelPoint, Color.White);
			}

			spriteBatch.End();

			// Clearing happens after End, so items queued during this frame's updates are shown
			// once and then dropped.
			_temporaryDrawPoints.Clear();
			_temporaryScreenDrawPoints.Clear();
			_coloredTemporaryDrawPoints.Clear();
			_temporaryDrawRects.Clear();
			_temporaryDrawLabelPoints.Clear();
			_temporaryDrawLabels.Clear();
			_temporaryScreenDrawLabelPoints.Clear();
			_temporaryScreenDrawLabels.Clear();
		}

		/// <summary>
		/// Centres the text by subtracting half its measured size and truncating to whole pixels.
		/// For example, position (100,50) with a measure of (37,12) gives (81,44).
		/// </summary>
		public static void DrawCenteredStrokedString(SpriteBatch spriteBatch, String message, Vector2 position, Color color)
		{
			Vector2 measure = ContentHandler._spriteFont.MeasureString(message);
			DrawStrokedString(spriteBatch, ContentHandler._spriteFont, message, new Vector2((int)(position.X - (float)(measure.X / 2)), (int)(position.Y - (float)(measure.Y / 2))), color, Color.Black);
		}

		/// <summary>
		/// Shorthand that uses the shared font with a black outline.
		/// </summary>
		public static void DrawStrokedString(SpriteBatch spriteBatch, String message, Vector2 position, Color color)
		{
			DrawStrokedString(spriteBatch, ContentHandler._spriteFont, message, position, color, Color.Black);
		}

		/// <summary>
		/// Scratch vector reused by DrawStrokedString instead of building a new Vector2 for each
		/// offset.
		/// </summary>
		static Vector2 tempVector = new Vector2();

		/// <summary>
		/// Draws the message four times in outlineColor, offset one pixel left, right, up and down,
		/// then once in textColor at the exact position. Drawing the text last lets it cover the
		/// centre of the outline. The batch must already be begun.
		/// </summary>
		public static void DrawStrokedString(SpriteBatch spriteBatch, SpriteFont font, String message, Vector2 position, Color textColor, Color outlineColor)
		{
			tempVector.X = position.X - 1;
			tempVector.Y = position.Y;
			spriteBatch.DrawString(font, message, tempVector, outlineColor);
			tempVector.X = position.X + 1;
			tempVector.Y = position.Y;
			spriteBatch.DrawString(font, message, tempVector, outlineColor);
			tempVector.X = position.X;
			tempVector.Y = position.Y - 1;
			spriteBatch.DrawString(font, message, tempVector, outlineColor);
			tempVector.X = position.X;
			tempVector.Y = position.Y + 1;
			spriteBatch.DrawString(font, message, new Vector2(position.X, position.Y + 1), outlineColor);
			spriteBatch.DrawString(font, message, position, textColor);
		}

		/// <summary>
		/// World-space marker, drawn once by the next Draw and then removed.
		/// </summary>
		public static void AddTemporaryDrawPoint(Vector2 globalPosition)
		{
			_temporaryDrawPoints.Add(globalPosition);
		}

		public static void AddTemporaryDrawLabel(Vector2 globalPosition, String label)
		{
			_temporaryDrawLabelPoints.Add(globalPosition);
			_temporaryDrawLabels.Add(label);
		}

		public static void AddTemporaryScreenDrawPoint(Vector2 screenPosition)
		{
			_temporaryScreenDrawPoints.Add(screenPosition);
		}

		/// <summary>
		/// The stored position is used unchanged as screen coordinates in Draw, whatever the
		/// parameter name suggests.
		/// </summary>
		public static void AddTemporaryScreenDrawLabel(Vector2 globalPosition, String label)
		{
			_temporaryScreenDrawLabelPoints.Add(globalPosition);
			_temporaryScreenDrawLabels.Add(label);
		}

		public static void AddTemporaryDrawRect(Rectangle globalRect)
		{
			_temporaryDrawRects.Add(globalRect);
		}

		/// <summary>
		/// Stays in the list for good, because Draw never clears _permanentDrawPoints.
		/// </summary>
		public static void AddPermanentDrawPoint(Vector2 globalPosition)
		{
			_permanentDrawPoints.Add(globalPosition);
		}

		public static void AddColoredTemporaryDrawPoint(Vector2 globalPosition, Color color)
		{
			_coloredTemporaryDrawPoints.Add(new ColoredTemporaryDrawPoint(globalPosition, color));
		}

		/// <summary>
		/// Full-width laser, with widthScale set to 1.
		/// </summary>
		public static void DrawLaser(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint, Color color)
		{
			DrawLaser(spriteBatch, screenGameFieldPosition, startPoint, endPoint, color, 1.0f);
		}

		/// <summary>
		/// The laser region is drawn upright and stretched vertically by length over its trimmed
		/// height. For example, a length of 90 with height 18 gives a y-scale of 5. The origin is
		/// the top centre, so the beam starts on startPoint. The colour is scaled to 75% on all
		/// four channels.
		/// </summary>
		public static void DrawLaser(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint, Color color, float widthScale)
		{
			float length = GeomUtils.distance(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
			float rotationAngle = GeomUtils.getAimAngleRad(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);

			spriteBatch.Draw(_effectsTexture, new Vector2(startPoint.X - screenGameFieldPosition.X, startPoint.Y - screenGameFieldPosition.Y), _laserBounds, color * 0.75f,
				rotationAngle + (float)Math.PI, new Vector2(_laserBounds.Width / 2, 0), new Vector2(widthScale, length / _laserBounds.Height), SpriteEffects.None, 0);
		}

		/// <summary>
		/// The one-column region is stretched horizontally to length pixels, and widthScale sets
		/// its thickness. The origin is the left edge at half height, so the bolt starts at
		/// startPoint. For example, (0,0) to (30,40) gives a 50-pixel strip.
		/// </summary>
		public static void DrawLightning(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint, Color color, float widthScale)
		{
			float length = GeomUtils.distance(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
			float rotationAngle = GeomUtils.getAimAngleRad(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);

			spriteBatch.Draw(_effectsTexture, new Vector2(startPoint.X - screenGameFieldPosition.X, startPoint.Y - screenGameFieldPosition.Y), _lightningBounds, color,
				rotationAngle - (float)Math.PI / 2, new Vector2(0, _lightningBounds.Height / 2), new Vector2(length, widthScale), SpriteEffects.None, 0);

		}

		/// <summary>
		/// Built from three sprites sharing one rotation: a cap at the start, a middle column
		/// stretched to the length, and a cap at the end. The caps are scaled uniformly by scale,
		/// but the middle is scaled by scale only across its thickness.
		/// </summary>
		public static void DrawGlowingLine(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint, Color color, float scale)
		{
			float length = GeomUtils.distance(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
			float rotationAngle = GeomUtils.getAimAngleRad(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);

			float rotation = rotationAngle - (float)Math.PI / 2;

			// Because the cap's origin is its right edge, this cap lies behind startPoint, outside
			// the segment.
			spriteBatch.Draw(_effectsTexture, startPoint - screenGameFieldPosition, _lightningEndCapBounds, color,
				rotation, _lightningEndCapOrigin, scale, SpriteEffects.None, 0.0f);

			spriteBatch.Draw(_effectsTexture, startPoint - screenGameFieldPosition, _lightningMidBounds, color, rotation,
				_lightningMidOrigin, new Vector2(length, scale), SpriteEffects.None, 0.0f);

			// Rotated by a further half turn so this cap faces the other way and extends past
			// endPoint.
			spriteBatch.Draw(_effectsTexture, endPoint - screenGameFieldPosition, _lightningEndCapBounds, color,
				rotation + (float)Math.PI, _lightningEndCapOrigin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Toggle that other code can read; this class only stores it, and it starts as true.
		/// </summary>
		public static bool DrawLighting
		{
			get { return _drawLighting; }
			set { _drawLighting = value; }
		}

		/// <summary>
		/// The same shared font that Draw and the stroked-string helpers use.
		/// </summary>
		public static SpriteFont Font
		{
			get { return ContentHandler._spriteFont; }
		}
	}
}
