/*
 * Loads game content through XNA content managers and caches textures, animations, texture
 * dictionaries and compiled sprite-sheet maps by asset path in static dictionaries. Initialize
 * must run before any other member, because it creates the managers and caches and loads fonts and
 * two rectangle maps; calls made earlier hit null fields. The cached getters check the path first
 * and only load and store on a miss, so repeated calls return the same object. Songs go through a
 * separate thread-safe manager, new animation instances through a separate custom manager, and
 * particle effects are deep-copied on each call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Demina;
using ProjectMercury;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace SpaceGame
{
	internal static class ContentHandler {
		/// <summary>
		/// Maps item names to source rectangles, filled once in Initialize from
		/// _inventoryItemtextureMapPath.
		/// </summary>
		private static Dictionary<string, Rectangle> _inventoryItemTextureMap;
		private static ContentManager _contentManager;
		private static MyContentManager _myContentManager;
		private static ThreadSafeContentManager _threadSafeContentManager;
		private static Dictionary<string, Texture2D> _textureDict;
		private static Dictionary<string, Animation> _animationDict;
		private static Dictionary<string, TextureDictionary> _textureDictionaryDict;
		public static SpriteFont _spriteFont;
		public static SpriteFont _spriteFontMedium;
		public static SpriteFont _titleFont;
		/// <summary>
		/// Per-path cache filled by getCompiledSpriteSheetMap, unlike _compiledTextureDictionary,
		/// which holds one map fixed at Initialize.
		/// </summary>
		private static Dictionary<string, Dictionary<string, Rectangle>> _compiledSpriteSheetMapDict;
		private static Dictionary<string, Rectangle> _compiledTextureDictionary;
		private const string _inventoryItemtextureMapPath = "SpriteSheets/InventorySpriteSheetMap";
		public static void Initialize(GameServiceContainer gameServiceContainer, string rootDirectory, ContentManager contentManager) {
			_myContentManager = new MyContentManager(gameServiceContainer, rootDirectory);
			_contentManager = contentManager;
			_threadSafeContentManager = new ThreadSafeContentManager(contentManager.ServiceProvider);
			// Songs resolve against this root, not against the rootDirectory argument given to the
			// custom manager.
			_threadSafeContentManager.RootDirectory = "Content";
			_textureDict = new Dictionary<string, Texture2D>();
			_animationDict = new Dictionary<string, Animation>();
			_textureDictionaryDict = new Dictionary<string, TextureDictionary>();
			// Fonts load only after _contentManager is assigned, because GetFont reads it.
			_spriteFont = GetFont("Fonts/PFTempestaFive");
			_spriteFontMedium = GetFont("Fonts/PFTempestaFiveMedium");
			_titleFont = GetFont("Fonts/basica-regular");
			Logger.Info("Initialized ContentHandler");


			//content map test
			_compiledSpriteSheetMapDict = new Dictionary<string, Dictionary<string, Rectangle>>();
			_compiledTextureDictionary = _contentManager.Load<Dictionary<string, Rectangle>>("SpriteSheets/1024testMap");

			_inventoryItemTextureMap = _contentManager.Load<Dictionary<string, Rectangle>>(_inventoryItemtextureMapPath);
			
			// Warms the texture cache; the result is discarded, and later GetTexture calls with
			// this path are served from _textureDict.
			GetTexture("SpriteSheets/particles");
		}
		public static Effect GetEffect(string path) {
			return _contentManager.Load<Effect>(path);
		}
		public static SoundEffect GetSoundEffect(string path) {
			return _contentManager.Load<SoundEffect>(path);
		}
		
		public static Rectangle GetItemTextureBounds(string itemName)
		{
			// The indexer throws KeyNotFoundException for a name missing from the inventory map.
			return _inventoryItemTextureMap[itemName];
		}

		/// <summary>
		/// Returns only the Location of the named entry, while getTextureBounds returns the whole
		/// bounds; both load and cache the dictionary on first use through getTextureDictionary.
		/// </summary>
		public static Rectangle getTextureRectangle(string imageName, string dictionaryPath) {
			TextureDictionary textureDictionary = getTextureDictionary(dictionaryPath);
			TextureBounds textureBounds = textureDictionary.TextureCollection[imageName];
			return textureBounds.Location;
		}

		public static TextureBounds getTextureBounds(string imageName, string dictionaryPath) {
			TextureDictionary textureDictionary = getTextureDictionary(dictionaryPath);
			TextureBounds textureBounds = textureDictionary.TextureCollection[imageName];
			return textureBounds;
		}
		
		/// <summary>
		/// Uses _myContentManager and bypasses _animationDict, unlike GetAnimation, which gives
		/// every caller the same cached Animation.
		/// </summary>
		public static Animation LoadNewAnimationInstance(string path) {
			return _myContentManager.Load<Animation>(path);
		}
		/// <summary>
		/// The ContainsKey check must come before Add, because Add throws on a duplicate key.
		/// </summary>
		public static Texture2D GetTexture(string path) {
			if (_textureDict.ContainsKey(path)) {
				return _textureDict[path];
			}
			Texture2D texture = _contentManager.Load<Texture2D>(path);
			_textureDict.Add(path, texture);
			Logger.Info("Loaded Texture: " + path);
			return texture;
		}
		public static Song GetSong(string path) {
			return _threadSafeContentManager.Load<Song>(path);
		}
		public static Animation GetAnimation(string path) {
			if (_animationDict.ContainsKey(path)) {
				return _animationDict[path];
			}
			Animation animation = _contentManager.Load<Animation>(path);
			_animationDict.Add(path, animation);
			Logger.Info("Loaded Animation: " + path);
			return animation;
		}
		public static TextureDictionary getTextureDictionary(string path) {
			if(_textureDictionaryDict.ContainsKey(path)) {
				return _textureDictionaryDict[path];
			}
			TextureDictionary textureDictionary = _contentManager.Load<TextureDictionary>(path);
			_textureDictionaryDict.Add(path, textureDictionary);
			return textureDictionary;
		}
		/// <summary>
		/// Returns a DeepCopy of the loaded effect rather than the loaded instance, so each call
		/// yields a separate object.
		/// </summary>
		public static ParticleEffect getParticleEffect(string path) {
			return _contentManager.Load<ParticleEffect>(path).DeepCopy();
		}

		/// <summary>
		/// Searches only the map loaded in Initialize; an unknown name throws KeyNotFoundException.
		/// </summary>
		public static Rectangle getCompiledRectangle(string fileName) {
			return _compiledTextureDictionary[fileName];
		}

		public static Dictionary<string, Rectangle> getCompiledSpriteSheetMap(string path) {
			if (_compiledSpriteSheetMapDict.ContainsKey(path))
			{
				return _compiledSpriteSheetMapDict[path];
			}
			Dictionary<string, Rectangle> textureDictionaryFrame = _contentManager.Load<Dictionary<string, Rectangle>>(path);
			_compiledSpriteSheetMapDict.Add(path, textureDictionaryFrame);
			return textureDictionaryFrame;
		}

		/// <summary>
		/// For example, GetCompiledRectangle("X", "a") loads and caches map X on the first call,
		/// then indexes "a"; a second call with "X" skips the load.
		/// </summary>
		public static Rectangle GetCompiledRectangle(string dictionaryPath, string fileName)
		{
			Dictionary<string, Rectangle> mapFile = getCompiledSpriteSheetMap(dictionaryPath);
			return mapFile[fileName];
		}

		public static SpriteFont GetFont(string path) {
			return _contentManager.Load<SpriteFont>(path);
		}
		/// <summary>
		/// The effect loads its own assets through the shared _contentManager.
		/// </summary>
		public static void LoadParticle(ParticleEffect particleEffect) {
			particleEffect.LoadContent(_contentManager);
		}
	}
}
