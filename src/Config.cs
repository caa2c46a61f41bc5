/*
 * Reads the game's data from XML files into static dictionaries and lists, then attaches textures
 * from the content to the biome and flora entries. LoadData calls ReadDataFiles first, because
 * both texture passes walk collections that only the readers create. Each reader builds a fresh
 * collection, so reading again replaces the data. Entries are keyed by ID or name, and a duplicate
 * key throws. Flora goes into BiomeHandler rather than into fields here. The lookups go through
 * Find, which gives null for an unknown key but throws if the data has not been read yet, because
 * the dictionary is then still null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SignsOfLife.XML;
using SpaceGame.Background;
using SpaceGame.Crafting;
using SpaceGame.Dialogue;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.Utils;
using SpaceGame.XML;

namespace SpaceGame
{
    /// <summary>
    /// Game data read once at start-up from the XML files in the Data folder beside the program:
    /// tiles, melee weapons, armour, containers, crafting, biomes, bushes and trees, dialogue and
    /// songs. Lookups by an unknown id or name return null; bushes and trees are looked up in
    /// BiomeHandler.
    /// </summary>
    class Config
    {
        /// <summary>
        /// A relative folder. LoadXml joins it to each file name and opens the result through
        /// TitleContainer, so it is resolved against the program's title location and not against
        /// the working directory.
        /// </summary>
        private static string _dataDirectory = "Data";

        /// <summary>
        /// Every collection here is null until ReadDataFiles runs. Each reader assigns a new
        /// instance, so a second read drops the old entries instead of merging with them.
        /// </summary>
        private static Dictionary<int, TileData> _tileDataByID;
        private static Dictionary<string, MeleeWeaponData> _meleeWeaponDataByName;
        private static Dictionary<string, ArmorPieceData> _armorPieceDataByName;
        private static Dictionary<string, ArmorSetData> _armorSetDataByName;
        private static Dictionary<string, ContainerConfigData> _containerConfigDataByName;
        /// <summary>
        /// Recipes and blueprints keep their order in the file. GetRecipes and GetBlueprints hand
        /// out these lists themselves, so a caller that changes one changes the shared data.
        /// </summary>
        private static List<Recipe> _recipes;
        private static List<Blueprint> _blueprints;
        private static Dictionary<string, BiomeData> _biomeDataByName;
        private static Dictionary<string, BackgroundObjectType> _backgroundObjectTypeByName;
        private static Dictionary<int, DialogueData> _dialogueDataByID;
        private static List<SongData> _songDatas;

        // The sheet of the bush trunks and leaf clusters, and the image name of each leaf cluster
        // by its ID (its data keeps only the bounds).
        private static string _floraTexturePath;
        private static string _floraTextureMapPath;
        /// <summary>
        /// Filled in the same loop as BushLeafClusterDataList, so every cluster in that list has an
        /// entry here when LoadFloraTextures looks up its image name.
        /// </summary>
        private static Dictionary<int, string> _leafClusterImageNameByID;

        /// <summary>
        /// Built by ReadCrafting from the Smelt elements, in file order.
        /// </summary>
        public static List<SmeltingRecipe> _smeltingRecipes;

        /// <summary>
        /// Background object image name to the sprite sheet it is drawn from; filled from the
        /// content once the data files are read.
        /// </summary>
        public static Dictionary<string, Texture2D> _backgroundObjectName2Texture;

        /// <summary>
        /// The order matters: the two texture passes need the biome data, the flora paths and
        /// BiomeHandler's trunk and cluster lists that ReadDataFiles creates. Both passes also need
        /// ContentHandler to be able to load textures.
        /// </summary>
        public static void LoadData()
        {
            ReadDataFiles();
            LoadBackgroundObjectTextures();
            LoadFloraTextures();
        }

        /// <summary>
        /// Reads every data file; needs no content or graphics device.
        /// </summary>
        public static void ReadDataFiles()
        {
            // The files are opened and read one at a time in this order. A missing file, a
            // required attribute that is absent or a malformed value throws and stops the files
            // after it. ReadFlora needs nothing from the earlier files.
            ReadTiles(LoadXml("Tiles.xml"));
            ReadMeleeWeapons(LoadXml("MeleeWeapons.xml"));
            ReadArmor(LoadXml("Armor.xml"));
            ReadContainers(LoadXml("Containers.xml"));
            ReadCrafting(LoadXml("Crafting.xml"));
            ReadBiomes(LoadXml("Biomes.xml"));
            ReadFlora(LoadXml("Flora.xml"));
            ReadDialogues(LoadXml("Dialogue.xml"));
            ReadSongs(LoadXml("Songs.xml"));
        }

        /// <summary>
        /// Each biome's sprite sheet becomes the texture of its background objects and ground
        /// scatter, and each one's sprite bounds come from the sheet's map under its image name.
        /// </summary>
        private static void LoadBackgroundObjectTextures()
        {
            // Image names are unique across all biomes, because ReadBackgroundObjectType adds each
            // one to _backgroundObjectTypeByName with Add, which throws on a repeat. So each name
            // is set here only once, to one sheet.
            _backgroundObjectName2Texture = new Dictionary<string, Texture2D>();
            foreach (BiomeData biomeData in _biomeDataByName.Values)
            {
                Texture2D texture = ContentHandler.GetTexture(biomeData.BackgroundObjectsTexturePath);
                biomeData.BackgroundObjectsTexture = texture;

                // A copy, so adding the ground scatter to it leaves the biome's own
                // BackgroundObjectTypes list unchanged.
                List<BackgroundObjectType> backgroundObjectTypes = new List<BackgroundObjectType>(biomeData.BackgroundObjectTypes);
                foreach (List<BackgroundObjectType> groundScatter in biomeData.GroundScatterTypeDict.Values)
                {
                    backgroundObjectTypes.AddRange(groundScatter);
                }
                foreach (BackgroundObjectType backgroundObjectType in backgroundObjectTypes)
                {
                    // These are the same instances that ReadBackgroundObjectType put into
                    // _backgroundObjectTypeByName, so GetBackgroundObjectType returns objects that
                    // already carry their texture and bounds once this has run.
                    backgroundObjectType.Texture = texture;
                    backgroundObjectType.SpriteBounds = ContentHandler.GetCompiledRectangle(biomeData.BackgroundObjectsTextureMapPath, backgroundObjectType.ImageName);
                    _backgroundObjectName2Texture[backgroundObjectType.ImageName] = texture;
                }
            }
        }

        /// <summary>
        /// Bush trunks and leaf clusters are drawn from the flora sheet, each with the bounds of its
        /// image name in the sheet's map.
        /// </summary>
        private static void LoadFloraTextures()
        {
            // All trunks and leaf clusters share this one sheet. Only their bounds differ.
            Texture2D texture = ContentHandler.GetTexture(_floraTexturePath);
            foreach (BushTrunkData trunkData in BiomeHandler.BushTrunkDataList)
            {
                trunkData.SpriteSheet = texture;
                trunkData.SpriteBounds = ContentHandler.GetCompiledRectangle(_floraTextureMapPath, trunkData.ImageName);
            }
            foreach (BushLeafClusterData leafClusterData in BiomeHandler.BushLeafClusterDataList)
            {
                leafClusterData.SpriteSheet = texture;
                // BushLeafClusterData holds no image name, so the name read in ReadFlora is taken
                // from the side dictionary by the cluster's ID.
                leafClusterData.SpriteBounds = ContentHandler.GetCompiledRectangle(_floraTextureMapPath, _leafClusterImageNameByID[leafClusterData.ID]);
            }
        }

        #region Lookups
        public static TileData GetTileConfigData(int id)
        {
            // Null if no tile was read with this ID.
            return Find(_tileDataByID, id);
        }

        public static MeleeWeaponData GetMeleeWeaponConfigData(string name)
        {
            return Find(_meleeWeaponDataByName, name);
        }

        public static ArmorPieceData GetArmorPieceConfigData(string name)
        {
            return Find(_armorPieceDataByName, name);
        }

        public static ArmorSetData GetArmorSetConfigData(string name)
        {
            return Find(_armorSetDataByName, name);
        }

        public static ContainerConfigData GetContainerConfigData(string name)
        {
            return Find(_containerConfigDataByName, name);
        }

        public static List<Recipe> GetRecipes()
        {
            // The shared list itself, not a copy.
            return _recipes;
        }

        public static List<Blueprint> GetBlueprints()
        {
            return _blueprints;
        }

        public static BiomeData GetBiomeConfigData(string name)
        {
            return Find(_biomeDataByName, name);
        }

        public static BackgroundObjectType GetBackgroundObjectType(string imageName)
        {
            return Find(_backgroundObjectTypeByName, imageName);
        }

        public static DialogueData GetDialogueData(int id)
        {
            return Find(_dialogueDataByID, id);
        }

        public static List<SongData> GetSongDatas()
        {
            return _songDatas;
        }

        /// <summary>
        /// TryGetValue sets value to default(V) when the key is absent. The class constraint makes
        /// that default null, which is how every lookup above returns null for an unknown key.
        /// </summary>
        private static V Find<K, V>(Dictionary<K, V> dictionary, K key) where V : class
        {
            V value;
            dictionary.TryGetValue(key, out value);
            return value;
        }
        #endregion

        #region Readers
        private static void ReadTiles(XElement root)
        {
            _tileDataByID = new Dictionary<int, TileData>();
            foreach (XElement e in root.Elements("Tile"))
            {
                List<Rectangle> spriteBounds = new List<Rectangle>();
                // Rectangles are separated by single spaces, and each one is "x,y,width,height".
                // For example "0,0,16,16 16,0,16,16" gives two sprite bounds, in that order.
                foreach (string bounds in ((string)e.Attribute("SpriteBounds")).Split(' '))
                {
                    spriteBounds.Add(ParseRectangle(bounds));
                }
                // Whether FringePriority is present decides if the tile has fringes: it goes to
                // the constructor as a bool, and only then are the three fringe rectangles read.
                // Without it, any fringe attributes are ignored.
                int? fringePriority = (int?)e.Attribute("FringePriority");

                // ID and Density are required. Casting an absent attribute to int throws
                // ArgumentNullException, while the bool? and int? casts below give null and fall
                // back to their defaults.
                TileData data = new TileData((int)e.Attribute("ID"), (int)e.Attribute("Density"), spriteBounds.ToArray(),
                    fringePriority != null, ((bool?)e.Attribute("UpThrough")) ?? false);
                data.Name = (string)e.Attribute("Name");
                // Texture and TextureMap come from the root element, so every tile in the file is
                // drawn from the same sheet.
                data.TexturePath = (string)root.Attribute("Texture");
                data.TextureMapPath = (string)root.Attribute("TextureMap");
                data.ItemTextureName = (string)e.Attribute("Item");
                if (fringePriority != null)
                {
                    data.FringePriority = fringePriority.Value;
                    data.CenterFringeBounds = ParseRectangle((string)e.Attribute("CenterFringe"));
                    data.EdgeFringeBounds = ParseRectangle((string)e.Attribute("EdgeFringe"));
                    data.SingleFringeBounds = ParseRectangle((string)e.Attribute("SingleFringe"));
                }
                data.IsSlope = ((bool?)e.Attribute("IsSlope")) ?? false;
                data.Stretches = ((bool?)e.Attribute("Stretches")) ?? false;
                data.DrawBehindEntities = ((bool?)e.Attribute("DrawBehindEntities")) ?? false;
                data.IsBackground = ((bool?)e.Attribute("IsBackground")) ?? false;
                data.CanPickUp = ((bool?)e.Attribute("CanPickUp")) ?? false;
                data.CanRotate = ((bool?)e.Attribute("CanRotate")) ?? false;
                data.CanFlip = ((bool?)e.Attribute("CanFlip")) ?? false;
                // Without DropId a tile drops itself. For example, a tile with ID 5 and no DropId
                // gets DropId 5.
                data.DropId = ((int?)e.Attribute("DropId")) ?? data.ID;
                foreach (XElement drop in e.Elements("Drop"))
                {
                    // Each Drop needs a Chance. An absent Item gives InventoryItemType.NULL
                    // through ParseItemType.
                    data.Drops.Add(new TileDrop(ParseItemType(drop, "Item"), (float)drop.Attribute("Chance")));
                }
                // A repeated tile ID throws here and stops the reading of the file.
                _tileDataByID.Add(data.ID, data);
            }
        }

        private static void ReadMeleeWeapons(XElement root)
        {
            _meleeWeaponDataByName = new Dictionary<string, MeleeWeaponData>();
            foreach (XElement e in root.Elements("MeleeWeapon"))
            {
                MeleeWeaponData data = new MeleeWeaponData();
                data.Name = (string)e.Attribute("Name");
                data.Description = (string)e.Attribute("Description");
                // The float casts on XAttribute parse with XmlConvert, which is
                // culture-independent. That is why these need no culture, while ParsePoints has to
                // pass InvariantCulture itself.
                data.Weight = (float)e.Attribute("Weight");
                data.AttackSpeed = (float)e.Attribute("AttackSpeed");
                data.MinDamage = (float)e.Attribute("MinDamage");
                data.MaxDamage = (float)e.Attribute("MaxDamage");
                // CollisionPoints is required, because ParsePoints splits the string and cannot
                // take null.
                data.CollisionPoints = ParsePoints((string)e.Attribute("CollisionPoints"));
                _meleeWeaponDataByName.Add(data.Name, data);
            }
        }

        private static void ReadArmor(XElement root)
        {
            _armorPieceDataByName = new Dictionary<string, ArmorPieceData>();
            foreach (XElement e in root.Elements("Piece"))
            {
                ArmorPieceData data = new ArmorPieceData();
                // Clothing has no Set attribute, so its SetString stays null and it is in no set.
                data.SetString = (string)e.Attribute("Set");
                data.Defense = (float)e.Attribute("Defense");
                data.Description = (string)e.Attribute("Description");
                // The piece is keyed by its Name, which is not stored on the data object itself.
                _armorPieceDataByName.Add((string)e.Attribute("Name"), data);
            }

            _armorSetDataByName = new Dictionary<string, ArmorSetData>();
            foreach (XElement e in root.Elements("Set"))
            {
                // A slot the set has no piece for stays null.
                ArmorSetData data = new ArmorSetData();
                data.HelmetString = (string)e.Attribute("Helmet");
                data.TorsoString = (string)e.Attribute("Torso");
                data.LegsString = (string)e.Attribute("Legs");
                data.BootsString = (string)e.Attribute("Boots");
                data.GlovesString = (string)e.Attribute("Gloves");
                data.ArmsString = (string)e.Attribute("Arms");
                data.BackString = (string)e.Attribute("Back");
                _armorSetDataByName.Add((string)e.Attribute("Name"), data);
            }
        }

        private static void ReadContainers(XElement root)
        {
            _containerConfigDataByName = new Dictionary<string, ContainerConfigData>();
            foreach (XElement e in root.Elements("Container"))
            {
                // Only the first point of CloseButtonCenter is used. Any further points in the
                // attribute are ignored, and an empty attribute has no first point.
                ContainerConfigData data = new ContainerConfigData((string)e.Attribute("Texture"),
                    ParseRectangle((string)e.Attribute("ItemBounds")),
                    ParsePoints((string)e.Attribute("CloseButtonCenter"))[0],
                    (float)e.Attribute("CloseButtonRadius"));
                _containerConfigDataByName.Add((string)e.Attribute("Name"), data);
            }
        }

        private static void ReadCrafting(XElement root)
        {
            _recipes = new List<Recipe>();
            foreach (XElement e in root.Elements("Recipe"))
            {
                Recipe recipe = new Recipe();
                recipe.Name = (string)e.Attribute("Name");
                recipe.Category = (string)e.Attribute("Category");
                recipe.RequiredMaterials = ReadMaterials(e);
                // Amount is required. A Result that is absent gives InventoryItemType.NULL instead
                // of failing.
                recipe.ResultItem = new ResultRecipeItem(ParseItemType(e, "Result"), (int)e.Attribute("Amount"));
                _recipes.Add(recipe);
            }

            _blueprints = new List<Blueprint>();
            foreach (XElement e in root.Elements("Blueprint"))
            {
                Blueprint blueprint = new Blueprint();
                blueprint.Name = (string)e.Attribute("Name");
                blueprint.RequiredMaterials = ReadMaterials(e);
                // Result must match a StaticPrefabType member name exactly, because Enum.Parse is
                // case-sensitive here and throws on an unknown name.
                blueprint.ResultStaticPrefab = new ResultBlueprintStaticPrefab((StaticPrefabType)Enum.Parse(typeof(StaticPrefabType), (string)e.Attribute("Result")));
                _blueprints.Add(blueprint);
            }

            // An absent Additive is NULL, which the furnace reads as a recipe that needs no
            // additive.
            _smeltingRecipes = new List<SmeltingRecipe>();
            foreach (XElement e in root.Elements("Smelt"))
            {
                // MaterialAmount, Amount and Seconds are required, while AdditiveAmount falls back
                // to 0 when there is no additive.
                _smeltingRecipes.Add(new SmeltingRecipe(ParseItemType(e, "Material"), (int)e.Attribute("MaterialAmount"),
                    ParseItemType(e, "Additive"), ((int?)e.Attribute("AdditiveAmount")) ?? 0,
                    ParseItemType(e, "Result"), (int)e.Attribute("Amount"), (float)e.Attribute("Seconds")));
            }
        }

        private static List<RequiredRecipeMaterial> ReadMaterials(XElement parent)
        {
            List<RequiredRecipeMaterial> materials = new List<RequiredRecipeMaterial>();
            foreach (XElement e in parent.Elements("Material"))
            {
                RequiredRecipeMaterial material = new RequiredRecipeMaterial(ParseItemType(e, "Type"), (int)e.Attribute("Amount"));
                // Shown for the ingredient: the type's name in words, e.g. WOOD_BOARD as "Wood Board".
                material.Name = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(material.InventoryItemType.ToString().Replace('_', ' ').ToLowerInvariant());
                materials.Add(material);
            }
            return materials;
        }

        private static void ReadBiomes(XElement root)
        {
            _biomeDataByName = new Dictionary<string, BiomeData>();
            _backgroundObjectTypeByName = new Dictionary<string, BackgroundObjectType>();
            foreach (XElement e in root.Elements("Biome"))
            {
                BiomeData data = new BiomeData();
                data.Name = (string)e.Attribute("Name");
                // Must name a BiomeType member, or Enum.Parse throws.
                data.BiomeType = (BiomeType)Enum.Parse(typeof(BiomeType), (string)e.Attribute("BiomeType"));
                data.BackgroundObjectsTexturePath = (string)e.Attribute("Texture");
                data.BackgroundObjectsTextureMapPath = (string)e.Attribute("TextureMap");
                // Absent tall grass attributes leave these names null.
                data.TallGrass32Name = (string)e.Attribute("TallGrass32");
                data.TallGrass64Name = (string)e.Attribute("TallGrass64");
                data.TallGrass128Name = (string)e.Attribute("TallGrass128");

                data.BackgroundObjectTypes = new List<BackgroundObjectType>();
                foreach (XElement o in e.Elements("Object"))
                {
                    data.BackgroundObjectTypes.Add(ReadBackgroundObjectType(o));
                }

                data.BackgroundObjectClusters = new List<BackgroundObjectCluster>();
                foreach (XElement c in e.Elements("Cluster"))
                {
                    // All five cluster attributes are required. The clusters are kept in file
                    // order.
                    data.BackgroundObjectClusters.Add(new BackgroundObjectCluster((string)c.Attribute("Type"), (int)c.Attribute("Weight"),
                        (float)c.Attribute("Width"), (int)c.Attribute("MinCount"), (int)c.Attribute("MaxCount")));
                }

                data.GroundScatterTypeDict = new Dictionary<string, List<BackgroundObjectType>>();
                foreach (XElement s in e.Elements("Scatter"))
                {
                    BackgroundObjectType scatterType = ReadBackgroundObjectType(s);
                    // Scatter entries are grouped by their Type, and the first of each type
                    // creates its list. For example, three Scatter elements with Type "rock" and
                    // one with "grass" give two lists, of three entries and one.
                    if (data.GetGroundScatterTypeList(scatterType.Type) == null)
                    {
                        data.AddGroundScatterTypeList(scatterType.Type, new List<BackgroundObjectType>());
                    }
                    data.GetGroundScatterTypeList(scatterType.Type).Add(scatterType);
                }

                // The biome is kept both here, by name, and in BiomeHandler.
                _biomeDataByName.Add(data.Name, data);
                BiomeHandler.AddBiomeDataToDict(data);
            }
        }

        private static BackgroundObjectType ReadBackgroundObjectType(XElement e)
        {
            BackgroundObjectType type = new BackgroundObjectType();
            type.ImageName = (string)e.Attribute("Image");
            type.Type = (string)e.Attribute("Type");
            type.BaseStartX = (int)e.Attribute("BaseStartX");
            type.BaseEndX = (int)e.Attribute("BaseEndX");
            type.MinScale = (float)e.Attribute("MinScale");
            type.MaxScale = (float)e.Attribute("MaxScale");
            type.Weight = (int)e.Attribute("Weight");
            // Objects and scatter entries are registered by image name here and in BiomeHandler. A
            // name used twice, even in another biome or as both an object and scatter, throws at
            // this Add.
            _backgroundObjectTypeByName.Add(type.ImageName, type);
            BiomeHandler.AddBackgroundObjectToDict(type);
            return type;
        }

        /// <summary>
        /// Bushes and trees go to BiomeHandler, where the map's generation, seeds, seedlings and
        /// the save look them up: trunks and leaf clusters by ID, bushes and trees by ID and by the
        /// seed they grow from, bushes also by their fruit.
        /// </summary>
        private static void ReadFlora(XElement root)
        {
            _floraTexturePath = (string)root.Attribute("Texture");
            _floraTextureMapPath = (string)root.Attribute("TextureMap");

            // ReadFlora replaces BiomeHandler's flora collections outright, so flora from an
            // earlier read does not survive.
            BiomeHandler.BushTrunkDataList = new List<BushTrunkData>();
            BiomeHandler.BushTrunkDataDict = new Dictionary<int, BushTrunkData>();
            foreach (XElement e in root.Elements("Trunk"))
            {
                BushTrunkData data = new BushTrunkData();
                data.ID = (int)e.Attribute("ID");
                data.ImageName = (string)e.Attribute("Image");
                data.BaseStartX = (int)e.Attribute("BaseStartX");
                data.BaseEndX = (int)e.Attribute("BaseEndX");
                // The coordinates are truncated toward zero. For example "3.7,-2.5" becomes the
                // point (3, -2).
                data.RequiredLimbTips = ParseIntPoints((string)e.Attribute("RequiredLimbTips"));
                data.OptionalLimbTips = ParseIntPoints((string)e.Attribute("OptionalLimbTips"));
                data.MinRequiredLeafClusters = (int)e.Attribute("MinRequired");
                data.MaxRequiredLeafClusters = (int)e.Attribute("MaxRequired");
                data.MinOptionalLeafClusters = (int)e.Attribute("MinOptional");
                data.MaxOptionalLeafClusters = (int)e.Attribute("MaxOptional");
                data.TipDeviationX = (float)e.Attribute("TipDeviationX");
                data.TipDeviationY = (float)e.Attribute("TipDeviationY");
                BiomeHandler.BushTrunkDataList.Add(data);
                BiomeHandler.BushTrunkDataDict.Add(data.ID, data);
            }

            BiomeHandler.BushLeafClusterDataList = new List<BushLeafClusterData>();
            BiomeHandler.BushLeafClusterDataDict = new Dictionary<int, BushLeafClusterData>();
            _leafClusterImageNameByID = new Dictionary<int, string>();
            foreach (XElement e in root.Elements("LeafCluster"))
            {
                BushLeafClusterData data = new BushLeafClusterData();
                data.ID = (int)e.Attribute("ID");
                // Only the first point of Origin is used.
                data.Origin = ParsePoints((string)e.Attribute("Origin"))[0];
                BiomeHandler.BushLeafClusterDataList.Add(data);
                BiomeHandler.BushLeafClusterDataDict.Add(data.ID, data);
                _leafClusterImageNameByID.Add(data.ID, (string)e.Attribute("Image"));
            }

            BiomeHandler.BushDataDict = new Dictionary<int, BushData>();
            BiomeHandler.BushDataBySeedTypeIDDict = new Dictionary<int, BushData>();
            BiomeHandler.BushDataByFruitTypeIDDict = new Dictionary<int, BushData>();
            foreach (XElement e in root.Elements("Bush"))
            {
                // The bushes are read after the trunks and leaf clusters because ParseIDs looks
                // their IDs up in those dictionaries. An unknown ID throws KeyNotFoundException,
                // and an empty attribute gives an empty list.
                BushData data = new BushData((int)e.Attribute("ID"), (string)e.Attribute("Name"),
                    ParseIDs((string)e.Attribute("LeafClusters"), BiomeHandler.BushLeafClusterDataDict),
                    ParseIDs((string)e.Attribute("SmallTrunks"), BiomeHandler.BushTrunkDataDict),
                    ParseIDs((string)e.Attribute("MediumTrunks"), BiomeHandler.BushTrunkDataDict),
                    ParseIDs((string)e.Attribute("LargeTrunks"), BiomeHandler.BushTrunkDataDict),
                    (int)ParseItemType(e, "Seed"), (int)ParseItemType(e, "Fruit"),
                    (int)e.Attribute("MinGrowSeconds"), (int)e.Attribute("MaxGrowSeconds"), (int)ParseItemType(e, "Seedling"),
                    (int)e.Attribute("MinSeedlingGrowSeconds"), (int)e.Attribute("MaxSeedlingGrowSeconds"));
                BiomeHandler.BushDataDict.Add(data._id, data);
                // Each bush needs its own seed and fruit. Two bushes sharing one throw here, and
                // so do two bushes without a Fruit, since both would be keyed by NULL.
                BiomeHandler.BushDataBySeedTypeIDDict.Add(data._seedItemTypeID, data);
                BiomeHandler.BushDataByFruitTypeIDDict.Add(data._fruitItemTypeID, data);
            }

            BiomeHandler.TreeDataDict = new Dictionary<int, TreeData>();
            BiomeHandler.TreeDataBySeedTypeIDDict = new Dictionary<int, TreeData>();
            foreach (XElement e in root.Elements("Tree"))
            {
                TreeData data = new TreeData((int)e.Attribute("ID"), (string)e.Attribute("Name"), (int)ParseItemType(e, "Seed"),
                    (int)e.Attribute("MinGrowSeconds"), (int)e.Attribute("MaxGrowSeconds"), (int)ParseItemType(e, "Seedling"),
                    (int)e.Attribute("MinSeedlingGrowSeconds"), (int)e.Attribute("MaxSeedlingGrowSeconds"));
                BiomeHandler.TreeDataDict.Add(data._id, data);
                // As with the bushes, two trees with the same Seed, or two with none, throw here.
                BiomeHandler.TreeDataBySeedTypeIDDict.Add(data._seedItemTypeID, data);
            }
        }

        private static void ReadDialogues(XElement root)
        {
            _dialogueDataByID = new Dictionary<int, DialogueData>();
            foreach (XElement e in root.Elements("Dialogue"))
            {
                DialogueData data = new DialogueData();
                foreach (XElement n in e.Elements("Node"))
                {
                    // ID and Next are required ints, while a node without a Message gets a null
                    // message.
                    int id = (int)n.Attribute("ID");
                    int nextID = (int)n.Attribute("Next");
                    string message = (string)n.Attribute("Message");
                    string emotion = (string)n.Attribute("Emotion");
                    DialogueNode node;
                    // Emotion is optional. When it is given, it must name an AIEmotionalStateType
                    // member.
                    if (emotion != null)
                    {
                        node = new DialogueNode(id, nextID, message, (AIEmotionalStateType)Enum.Parse(typeof(AIEmotionalStateType), emotion));
                    }
                    else
                    {
                        node = new DialogueNode(id, nextID, message);
                    }
                    data.AddNode(node, id);
                }
                // The dialogue is keyed by its own ID, and its nodes are keyed by theirs inside
                // DialogueData.
                _dialogueDataByID.Add((int)e.Attribute("ID"), data);
            }
        }

        private static void ReadSongs(XElement root)
        {
            _songDatas = new List<SongData>();
            foreach (XElement e in root.Elements("Song"))
            {
                SongData data = new SongData();
                data.Name = (string)e.Attribute("Name");
                data.Author = (string)e.Attribute("Author");
                data.Time = (string)e.Attribute("Time");
                data.Location = (string)e.Attribute("Location");
                data.Path = (string)e.Attribute("Path");
                // VolumeModifier is required, while the text attributes above are left null when
                // they are absent.
                data.VolumeModifier = (float)e.Attribute("VolumeModifier");
                _songDatas.Add(data);
            }
        }
        #endregion

        #region Parsing
        private static XElement LoadXml(string fileName)
        {
            // The stream is disposed once Load returns. XDocument.Load has already read the whole
            // document by then, so the returned Root stays usable.
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(_dataDirectory, fileName)))
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// An absent attribute gives InventoryItemType.NULL.
        /// </summary>
        private static InventoryItemType ParseItemType(XElement e, string attributeName)
        {
            // A name that is present but matches no InventoryItemType member throws in Enum.Parse;
            // only absence maps to NULL.
            string value = (string)e.Attribute(attributeName);
            if (value == null)
            {
                return InventoryItemType.NULL;
            }
            return (InventoryItemType)Enum.Parse(typeof(InventoryItemType), value);
        }

        /// <summary>
        /// "x,y,width,height".
        /// </summary>
        private static Rectangle ParseRectangle(string value)
        {
            // Exactly the first four parts are used. For example "16,32,8,8" gives X 16, Y 32,
            // width 8 and height 8, while fewer than four parts throw.
            string[] parts = value.Split(',');
            return new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
        }

        /// <summary>
        /// "x,y x,y ..." in whole numbers.
        /// </summary>
        private static List<IntPoint> ParseIntPoints(string value)
        {
            List<IntPoint> points = new List<IntPoint>();
            foreach (Vector2 point in ParsePoints(value))
            {
                points.Add(new IntPoint((int)point.X, (int)point.Y));
            }
            return points;
        }

        /// <summary>
        /// "id id ...", each looked up in the given dictionary.
        /// </summary>
        private static List<V> ParseIDs<V>(string value, Dictionary<int, V> byID)
        {
            List<V> values = new List<V>();
            // Empty entries are dropped, so extra spaces are harmless. For example "3  7" looks up
            // IDs 3 and 7, in that order.
            foreach (string id in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                values.Add(byID[int.Parse(id)]);
            }
            return values;
        }

        /// <summary>
        /// "x,y x,y ..." in invariant culture.
        /// </summary>
        private static List<Vector2> ParsePoints(string value)
        {
            List<Vector2> points = new List<Vector2>();
            // Pairs are split on spaces, with empty entries dropped, and then on the comma. For
            // example "1.5,2 -3,0.25" gives (1.5, 2) and (-3, 0.25).
            foreach (string pair in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(',');
                // InvariantCulture makes a decimal point parse the same way whatever the system's
                // locale is.
                points.Add(new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture)));
            }
            return points;
        }
        #endregion
    }
}
