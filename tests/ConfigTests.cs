/*
 * Checks the game's data tables after Config.LoadData has read them. It covers tile, weapon,
 * armour, container, recipe, blueprint, smelting and dialogue entries, and the biome sheet that
 * background objects and ground scatter share. It also checks that every item type named by
 * recipes, blueprints, smelting and tile drops can be built by InventoryItemHandler. The tests
 * read Config's static tables directly, including its underscore-prefixed fields.
 */
using System;
using System.Linq;
using SpaceGame.Background;
using SpaceGame.Crafting;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Items;
using SpaceGame.XML;
using Xunit;

namespace SpaceGame.Tests
{
    /// <summary>
    /// In the started game's collection: LoadData loads the biome sheets through its
    /// ContentHandler, and no other test reloads the data meanwhile.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class ConfigTests
    {
        public ConfigTests(StartedGame game)
        {
            // Initialize has to run first on each new instance, because LoadData loads the biome
            // sheets through ContentHandler.
            ContentHandler.Initialize(game.Game.Services, "Content", game.Game.Content);
            Config.LoadData();
        }

        [Fact]
        public void LoadDataReadsTheShippedFilesAndTheBiomeSheets()
        {
            Assert.Equal("Stone", Config.GetTileConfigData(3).Name);
            Assert.Equal(5, Config.GetMeleeWeaponConfigData("Iron Pick").CollisionPoints.Count);
            // Goes from piece to set and back: the helmet's SetString names a set whose
            // HelmetString must name the helmet again.
            Assert.Equal("Tin Helmet", Config.GetArmorSetConfigData(Config.GetArmorPieceConfigData("Tin Helmet").SetString).HelmetString);
            // A piece that belongs to no set has a null SetString.
            Assert.Null(Config.GetArmorPieceConfigData("Red Shirt").SetString);
            Assert.Equal(8, Config.GetContainerConfigData("Backpack").CloseButtonRadius);
            Assert.NotEmpty(Config.GetRecipes());
            Assert.NotEmpty(Config.GetBlueprints());
            Assert.NotEmpty(Config._smeltingRecipes);
            Assert.Equal(2, Config.GetDialogueData(6).GetNode(1).NextID);

            // Objects and ground scatter alike are drawn from their biome's sheet.
            BiomeData biome = Config.GetBiomeConfigData("default");
            BackgroundObjectType tree = Config.GetBackgroundObjectType("tree_pine_0");
            BackgroundObjectType grass = biome.GetGroundScatterTypeList("grass")[0];
            Assert.NotNull(biome.BackgroundObjectsTexture);
            // Tree and grass both find their texture by ImageName, and each must be the very
            // object the biome holds, not a second load of the same sheet.
            Assert.Same(biome.BackgroundObjectsTexture, Config._backgroundObjectName2Texture[tree.ImageName]);
            Assert.Same(biome.BackgroundObjectsTexture, Config._backgroundObjectName2Texture[grass.ImageName]);
            // The tree's bounds must equal the region of the same name in the biome's compiled
            // map.
            Assert.Equal(ContentHandler.GetCompiledRectangle(biome.BackgroundObjectsTextureMapPath, "tree_pine_0"), tree.SpriteBounds);
        }

        [Fact]
        public void EveryTileIdTheGeneratorsPlaceHasData()
        {
            // 999 is the placeholder that static prefabs put down; saved chunks restore it by id.
            foreach (int id in Enum.GetValues(typeof(TileType)).Cast<TileType>().Where(t => t != TileType.TILE_AIR).Select(t => (int)t)
                .Concat(Enum.GetValues(typeof(TileTypeInt)).Cast<int>()).Concat(new[] { 999 }))
            {
                // Each id must resolve to an entry whose own ID is that id.
                Assert.Equal(id, Config.GetTileConfigData(id).ID);
            }

            TileData stone = Config.GetTileConfigData((int)TileType.TILE_STONE);
            // Single throws unless stone has exactly one drop, and that drop must be grey rock.
            Assert.Equal(InventoryItemType.GREY_ROCK, stone.Drops.Single()._itemType);
            Assert.Equal(stone.ID, stone.DropId);
            // An activated elevator part gives back the deactivated block.
            Assert.Equal((int)TileType.TILE_ELEVATOR_TOP_RIGHT_DEACTIVATED, Config.GetTileConfigData((int)TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED).DropId);
        }

        [Fact]
        public void UnknownIdsAndNamesGiveNull()
        {
            // Chunks write 0 for an empty slot; it must read back as no tile.
            Assert.Null(TileHandler.GetNewTileByID(0));
            // An id, a weapon name or a dialogue id with no entry all give null rather than
            // throwing.
            Assert.Null(TileHandler.GetNewTileByID(12345));
            Assert.Null(Config.GetMeleeWeaponConfigData("No Such Sword"));
            Assert.Null(Config.GetDialogueData(-1));
        }

        [Fact]
        public void RecipesSmeltingAndTileDropsNameItemsThatCanBeMade()
        {
            foreach (Recipe recipe in Config.GetRecipes())
            {
                AssertMakes(recipe.ResultItem.InventoryItemType);
                foreach (RequiredRecipeMaterial material in recipe.RequiredMaterials)
                {
                    AssertMakes(material.InventoryItemType);
                }
            }
            foreach (RequiredRecipeMaterial material in Config.GetBlueprints().SelectMany(b => b.RequiredMaterials))
            {
                AssertMakes(material.InventoryItemType);
            }
            foreach (SmeltingRecipe recipe in Config._smeltingRecipes)
            {
                AssertMakes(recipe._requiredMaterial);
                AssertMakes(recipe._result);
                // NULL marks a smelting recipe with no additive, so only real additives are
                // checked.
                if (recipe._additiveMaterial != InventoryItemType.NULL)
                {
                    AssertMakes(recipe._additiveMaterial);
                }
            }
            // Air is left out; the drops of every other tile type are checked.
            foreach (TileType id in Enum.GetValues(typeof(TileType)).Cast<TileType>().Where(t => t != TileType.TILE_AIR))
            {
                foreach (var drop in Config.GetTileConfigData((int)id).Drops)
                {
                    AssertMakes(drop._itemType);
                }
            }
        }

        static void AssertMakes(InventoryItemType itemType)
        {
            // A null result fails here too, because reading its NewInventoryItemType throws. A
            // type the handler maps to a different item fails the equality check.
            Assert.Equal(itemType, InventoryItemHandler.GetNewItemByItemType(itemType).NewInventoryItemType);
        }
    }
}
