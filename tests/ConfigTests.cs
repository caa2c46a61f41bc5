using System;
using System.Linq;
using SpaceGame.Crafting;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.XML;
using Xunit;

namespace SpaceGame.Tests
{
    public class ConfigTests
    {
        public ConfigTests()
        {
            Config.ReadDataFiles();
        }

        [Fact]
        public void ReadsEveryShippedFile()
        {
            Assert.Equal("Stone", Config.GetTileConfigData(3).Name);
            Assert.Equal(3, Config.GetMeleeWeaponConfigData("Iron Pick").CollisionPoints.Count);
            Assert.Equal("Tin Helmet", Config.GetArmorSetConfigData(Config.GetArmorPieceConfigData("Tin Helmet").SetString).HelmetString);
            Assert.Null(Config.GetArmorPieceConfigData("Red Shirt").SetString);
            Assert.Equal(8, Config.GetContainerConfigData("Backpack").CloseButtonRadius);
            Assert.NotEmpty(Config.GetRecipes());
            Assert.NotEmpty(Config.GetBlueprints());
            Assert.NotEmpty(Config._smeltingRecipes);
            Assert.Equal("tree", Config.GetBackgroundObjectType("tree_pine_0").Type);
            Assert.NotNull(Config.GetBiomeConfigData("default").GetGroundScatterTypeList("grass"));
            Assert.Equal(2, Config.GetDialogueData(6).GetNode(1).NextID);
        }

        [Fact]
        public void EveryTileIdTheGeneratorsPlaceHasData()
        {
            // 999 is the placeholder that static prefabs put down; saved chunks restore it by id.
            foreach (int id in Enum.GetValues(typeof(TileType)).Cast<TileType>().Where(t => t != TileType.TILE_AIR).Select(t => (int)t)
                .Concat(Enum.GetValues(typeof(TileTypeInt)).Cast<int>()).Concat(new[] { 999 }))
            {
                Assert.Equal(id, Config.GetTileConfigData(id).ID);
            }

            var stone = Config.GetTileConfigData((int)TileType.TILE_STONE);
            Assert.Equal(InventoryItemType.GREY_ROCK, stone.Drops.Single()._itemType);
            Assert.Equal(stone.ID, stone.DropId);
            // An activated elevator part gives back the deactivated block.
            Assert.Equal((int)TileType.TILE_ELEVATOR_TOP_RIGHT_DEACTIVATED, Config.GetTileConfigData((int)TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED).DropId);
        }

        [Fact(Skip = "Needs Content/: items load their textures when made")]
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
                if (recipe._additiveMaterial != InventoryItemType.NULL)
                {
                    AssertMakes(recipe._additiveMaterial);
                }
            }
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
            Assert.Equal(itemType, InventoryItemHandler.GetNewItemByItemType(itemType).NewInventoryItemType);
        }

        [Fact]
        public void UnknownIdsAndNamesGiveNull()
        {
            Assert.Null(Config.GetTileConfigData(0));
            Assert.Null(Config.GetTileConfigData(12345));
            Assert.Null(Config.GetMeleeWeaponConfigData("No Such Sword"));
            Assert.Null(Config.GetDialogueData(-1));
        }
    }
}
