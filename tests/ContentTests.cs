/*
 * Checks the built Content/ folder against the source tree. It scans every .cs file under src/ for
 * string literals that look like asset paths or sprite-map lookups. Each path is loaded through
 * the ContentHandler method that matches the type reader recorded in its .xnb header. Other tests
 * build every inventory item type, give each Item tile in Data/Tiles.xml its block picture, and
 * fit each container's item area inside its window. Failures are gathered into one list, so a
 * single run reports every bad asset or item type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Demina;
using Microsoft.Xna.Framework;
using ProjectMercury;
using ProjectMercury.Emitters;
using SpaceGame.Containers;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using Xunit;

namespace SpaceGame.Tests
{
    /// <summary>
    /// Content/ as the build makes it, loaded through ContentHandler in the started game.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class ContentTests
    {
        private readonly StartedGame _game;

        public ContentTests(StartedGame game)
        {
            _game = game;
        }

        private static string Src([CallerFilePath] string thisFile = "")
        {
            // CallerFilePath is filled in with this source file's path at compile time. src/ is
            // therefore found beside the tests folder whatever the working directory is, as long
            // as the sources are still where they were compiled.
            return Path.Combine(Path.GetDirectoryName(thisFile), "..", "src");
        }

        /// <summary>
        /// Each string literal of src/ that matches the pattern, with its groups.
        /// </summary>
        private static IEnumerable<GroupCollection> Literals(string pattern)
        {
            // The pattern runs over whole file text, so literals inside comments match too. Each
            // match yields its groups, and group 1 onward holds the captures.
            Regex regex = new Regex(pattern);
            return Directory.GetFiles(Src(), "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => regex.Matches(File.ReadAllText(file)).Select(m => m.Groups));
        }

        [Fact]
        public void InitializeLoadsTheFontsAndMaps()
        {
            ContentHandler.Initialize(_game.Game.Services, "Content", _game.Game.Content);

            Assert.True(ContentHandler._spriteFont.MeasureString("Ag").Y > 0);
            Assert.NotNull(ContentHandler._spriteFontMedium);
            Assert.NotNull(ContentHandler._titleFont);
            Assert.False(ContentHandler.GetItemTextureBounds("boombox").IsEmpty);
        }

        [Fact]
        public void EveryLiteralAssetPathInSrcLoads()
        {
            // Any literal that names a path under Content/ (prefixes ending in '/' aside), loaded by
            // the ContentHandler method for the type that its .xnb holds.
            string[] paths = Literals(@"@?""([A-Za-z][\w -]*(?:/[\w -]+)+)""").Select(g => g[1].Value).Distinct().ToArray();
            // This guards the scan itself: if the pattern or the src/ path stopped matching, paths
            // would be empty and the loop would pass with nothing checked.
            Assert.Contains("Animations/Man/_manCompiled", paths);
            List<string> failed = new List<string>();
            foreach (string path in paths)
            {
                // Each failure is caught and recorded, so the message lists every broken path
                // rather than only the first.
                try
                {
                    Assert.NotNull(Load(path));
                }
                catch (Exception e)
                {
                    failed.Add(path + ": " + e.GetType().Name + " " + e.Message);
                }
            }
            Assert.True(failed.Count == 0, string.Join("\n", failed));
        }

        private static object Load(string path)
        {
            // The .xnb is opened straight from the output's Content folder only to learn its
            // reader; the actual load goes through ContentHandler.
            string reader = ReaderOf(Path.Combine(AppContext.BaseDirectory, "Content", path + ".xnb"));
            // Reader names are assembly-qualified, and generic ones carry a backtick and arity, as
            // in DictionaryReader`2[...]. Splitting on ',' and '`' and taking the first piece
            // leaves the bare type name.
            switch (reader.Split(',', '`')[0])
            {
                case "Microsoft.Xna.Framework.Content.Texture2DReader": return ContentHandler.GetTexture(path);
                case "Microsoft.Xna.Framework.Content.SpriteFontReader": return ContentHandler.GetFont(path);
                // A dictionary asset is taken to be a compiled sprite-sheet map.
                case "Microsoft.Xna.Framework.Content.DictionaryReader": return ContentHandler.getCompiledSpriteSheetMap(path);
                case "Microsoft.Xna.Framework.Content.EffectReader": return ContentHandler.GetEffect(path);
                case "Microsoft.Xna.Framework.Content.SoundEffectReader": return ContentHandler.GetSoundEffect(path);
                case "Microsoft.Xna.Framework.Content.SongReader": return ContentHandler.GetSong(path);
                case "Demina.AnimationReader":
                    // With the sheets that its bones draw, of dictionaries that src/ may not name.
                    return ContentHandler.GetAnimation(path).Textures.Select(texture => texture.Texture).ToArray();
                case "Demina.TextureDictionaryReader":
                    // The sheet that it names holds every region.
                    TextureDictionary dictionary = ContentHandler.getTextureDictionary(path);
                    foreach (TextureBounds region in dictionary.TextureCollection.Values)
                    {
                        // Intersecting with the sheet's bounds leaves a region unchanged only if
                        // it lies wholly on the sheet. Any overhang makes the two differ.
                        Assert.Equal(region.Location, Rectangle.Intersect(dictionary.Texture.Bounds, region.Location));
                    }
                    return dictionary;
                case "ProjectMercury.ParticleEffectReader":
                    // As ParticleHandler.AddEffect gives each emitter its texture.
                    ParticleEffect effect = ContentHandler.getParticleEffect(path);
                    foreach (Emitter emitter in effect)
                    {
                        // The textures themselves are discarded; each load only has to succeed.
                        ContentHandler.GetTexture("ParticleEffects/particles/" + emitter.ParticleTextureAssetName);
                    }
                    return effect;
            }
            // An asset type with no case fails its path, and the message names the reader.
            throw new InvalidDataException("no ContentHandler method for " + reader);
        }

        /// <summary>
        /// The first type reader named in an .xnb header: "XNBd", version, flags, size, reader count.
        /// </summary>
        private static string ReaderOf(string xnb)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(xnb), Encoding.UTF8))
            {
                // Skips the ten fixed header bytes: three of magic, then platform, version and
                // flags, then the four-byte file size.
                reader.ReadBytes(10);
                // The reader count is a 7-bit encoded int. After it, the first reader's name
                // follows as a length-prefixed string, which ReadString reads.
                reader.Read7BitEncodedInt();
                return reader.ReadString();
            }
        }

        [Fact]
        public void EveryLiteralNameIsInItsMap()
        {
            // Only calls written with plain string literals are found, so names built at run time
            // go unchecked. The message names the missing region.
            foreach (GroupCollection g in Literals(@"GetCompiledRectangle\(\s*""([^""]+)""\s*,\s*""([^""]+)""\s*\)"))
            {
                Assert.False(ContentHandler.GetCompiledRectangle(g[1].Value, g[2].Value).IsEmpty, g[2].Value);
            }
            foreach (GroupCollection g in Literals(@"GetItemTextureBounds\(\s*""([^""]+)""\s*\)"))
            {
                Assert.False(ContentHandler.GetItemTextureBounds(g[1].Value).IsEmpty, g[1].Value);
            }
        }

        [Fact]
        public void EveryItemTypeMakesItsItemWithItsPicture()
        {
            List<string> failed = new List<string>();
            foreach (InventoryItemType type in Enum.GetValues(typeof(InventoryItemType)))
            {
                try
                {
                    // Only an exception counts as a failure; the item that is made is not
                    // inspected.
                    InventoryItemHandler.GetNewItemByItemType(type);
                }
                catch (Exception e)
                {
                    failed.Add(type + ": " + e.GetType().Name + " " + e.Message);
                }
            }
            Assert.True(failed.Count == 0, string.Join("\n", failed));
        }

        [Fact]
        public void EveryTileOfTheDataHasItsBlockPicture()
        {
            XDocument tiles = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Data", "Tiles.xml"));
            // Rows without an Item attribute are skipped, and the attribute's value becomes the
            // message so a failing tile is named.
            foreach (XElement tile in tiles.Root.Elements("Tile").Where(t => t.Attribute("Item") != null))
            {
                BlockItem block = new BlockItem();
                // Casting the ID attribute to int throws if it is missing or not a number.
                block.SetTileDataByID((int)tile.Attribute("ID"));
                Assert.False(block.SpriteBounds.IsEmpty, (string)tile.Attribute("Item"));
            }
        }

        [Fact]
        public void EveryContainerOfTheDataHasAWindowThatHoldsItsItems()
        {
            XDocument containers = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Data", "Containers.xml"));
            foreach (XElement element in containers.Root.Elements("Container"))
            {
                Container container = new Container(0, 0, (string)element.Attribute("Name"));
                // The container is built at the origin, so this rectangle is its window. The
                // configured item bounds must lie wholly inside it.
                Rectangle window = new Rectangle(0, 0, container.Width, container.Height);
                Assert.True(window.Contains(Config.GetContainerConfigData((string)element.Attribute("Name")).ItemBounds));
            }
        }
    }
}
