/*
 * An inventory item that stores the item type it teaches. SetBlueprintType records that type and
 * sets the description. SerializeInsert writes one database row and puts the type in the Val
 * column. Use, when the blueprint is held outside the world and not yet used, adds a crafting
 * recipe to the HUD crafting window. It then marks the blueprint dead, so it works only once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Particles;
using SpaceGame.Effects;
using System.Data.SQLite;
using SpaceGame.Items;
using SpaceGame.Crafting;


namespace SpaceGame.Entities.Items.Blueprints {
    class Blueprint : InventoryItem {

        /// <summary>
        /// The item type this blueprint teaches. It is NULL for a blank blueprint.
        /// </summary>
        private InventoryItemType _resultItem;

        public Blueprint()
            : base(0, 0, ContentHandler.GetItemTextureBounds("blueprint")) {

            Name = "Blueprint";
            Description = "An bluperintes";
            NewInventoryItemType = InventoryItemType.BLUEPRINT;

        }

        public void SetBlueprintType(InventoryItemType inventoryItemType) {

            _resultItem = inventoryItemType;
            // Only NULL and BARREL_BOMB_MEDIUM get descriptions. Any other type keeps the
            // description set in the constructor.
            switch(_resultItem) {
                case InventoryItemType.NULL:
                    Description = "Blank blueprint.";
                    break;
                case InventoryItemType.BARREL_BOMB_MEDIUM:
                    Description = "A blueprint for a medium sized explosive barrel.";
                    break;

            }


        }

        public InventoryItemType GetInventoryItemType() {

            return _resultItem;

        }

        /// <summary>
        /// The table name is joined into the SQL text because SQLite cannot bind identifiers as
        /// parameters. Values go in as parameters.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, int containerId, string tableName) {


            try {
                using(SQLiteCommand cmd = cn.CreateCommand()) {


                    // If CurChunk is null, reading MapId throws. The catch block below logs that,
                    // and no row is written.
                    Chunk chunk = CurChunk;
                    int mobDroppedInt = 0;
                    if (_mobDropped) {
                        mobDroppedInt = 1;
                    }

                    cmd.CommandText =
                        "INSERT INTO " + tableName +
                        " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Amount, Floating, Val) " +
                        "VALUES (@inventoryItemTypeId, @inventoryItemType, @itemId, @worldId, @chunkId, @containerId, @lastX, @lastY, @lastVelX, @lastVelY, @lastLocalX, @lastLocalY, @amount, @floating, @val);";
                    cmd.Parameters.AddWithValue("@inventoryItemTypeId", (int)NewInventoryItemType);
                    // The InventoryItemType column receives the mob-dropped flag as 0 or 1.
                    cmd.Parameters.AddWithValue("@inventoryItemType", mobDroppedInt);
                    cmd.Parameters.AddWithValue("@itemId", ItemID);
                    cmd.Parameters.AddWithValue("@worldId", chunk.MapId);
                    cmd.Parameters.AddWithValue("@chunkId", chunk.ChunkId);
                    cmd.Parameters.AddWithValue("@containerId", containerId);
                    cmd.Parameters.AddWithValue("@lastX", X);
                    cmd.Parameters.AddWithValue("@lastY", Y);
                    cmd.Parameters.AddWithValue("@lastVelX", VelX);
                    cmd.Parameters.AddWithValue("@lastVelY", VelY);
                    cmd.Parameters.AddWithValue("@lastLocalX", LocalX);
                    cmd.Parameters.AddWithValue("@lastLocalY", LocalY);
                    cmd.Parameters.AddWithValue("@amount", Amount);
                    cmd.Parameters.AddWithValue("@floating", FloatingInt);
                    // Val stores the result item type as its enum integer.
                    cmd.Parameters.AddWithValue("@val", (int)_resultItem);
                    cmd.ExecuteNonQuery();
                }
            } catch (Exception e) {
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(e.ToString());
            }

        }

        public override void Use(PlayerEntity playerEntity) {

            base.Use(playerEntity);
            // Use only takes effect from the inventory. An item lying in the world returns here,
            // after the base Use has already run.
            if(IsInWorld) {
                return;
            }

            //Already used
            if(IsDead) {
                return;
            }

            // Only BARREL_BOMB_MEDIUM produces a recipe: 2 wood boards, 3 black powder and 1 twine
            // make 1 medium barrel bomb, under the Explosives category.
            switch(_resultItem) {
                case InventoryItemType.BARREL_BOMB_MEDIUM:
                    Recipe recipe = new Recipe();
                    RequiredRecipeMaterial requiredRecipeMaterial1 = new RequiredRecipeMaterial(InventoryItemType.WOOD_BOARD, 2);
                    RequiredRecipeMaterial requiredRecipeMaterial2 = new RequiredRecipeMaterial(InventoryItemType.BLACK_POWDER, 3);
                    RequiredRecipeMaterial requiredRecipeMaterial3 = new RequiredRecipeMaterial(InventoryItemType.TWINE, 1);
                    ResultRecipeItem resultRecipeItem = new ResultRecipeItem(InventoryItemType.BARREL_BOMB_MEDIUM, 1);
                    List<RequiredRecipeMaterial> list = new List<RequiredRecipeMaterial>();
                    list.Add(requiredRecipeMaterial1);
                    list.Add(requiredRecipeMaterial2);
                    list.Add(requiredRecipeMaterial3);
                    recipe.RequiredMaterials = list;
                    recipe.ResultItem = resultRecipeItem;
                    recipe.Name = "Medium Barrel Bomb";
                    recipe.Category = "Explosives";
                    SpaceGame._hud._craftingWindow.AddNewRecipe(recipe);
                    SpaceGame._hud.ItemDetailPopup.Clicked = false;
                    break;


            }


            // This runs for every type that reaches it, including blank and unhandled ones. Any
            // blueprint used from the inventory is therefore used up.
            IsDead = true;


        }



    }
}
