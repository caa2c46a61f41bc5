/*
 * Base class for build utility tools drawn from the inventory sprite sheet, with a factory that
 * rebuilds a concrete tool from a database row.
 */
using System;
using System.Data.SQLite;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.HeldItems;

namespace SpaceGame.Entities.Items.HeldItems {
    class BuildUtilityTool : HeldItem {
        private static string _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
        private BuildUtilityToolType _buildUtilityToolType;

        public BuildUtilityTool(float locX, float locY, Rectangle spriteBounds)
            : base(locX, locY, ContentHandler.GetTexture(_compiledTexturePath), spriteBounds) {
        }

        /// <summary>
        /// Chooses the subclass from the row's ThirdType column; only SELECT_UTILITY_TOOL is
        /// handled, and any other value returns null.
        /// </summary>
        public static BuildUtilityTool DeSerializeBuildUtilityToolDB(SQLiteDataReader reader) {
            BuildUtilityTool buildUtilityTool = null;

            BuildUtilityToolType type = (BuildUtilityToolType)(Convert.ToInt32(reader["ThirdType"]));
            switch(type) {
                case BuildUtilityToolType.SELECT_UTILITY_TOOL:
                    buildUtilityTool = new BuildUtilityTools.SelectUtilityTool();
                    break;
            }
            return buildUtilityTool;
        }

        public override void Equipped(PlayerEntity playerEntity) {
            base.Equipped(playerEntity);
        }

        /// <summary>
        /// Identifies the concrete tool; SelectUtilityTool sets it in its constructor.
        /// </summary>
        public BuildUtilityToolType BuildUtilityToolType {
            get { return _buildUtilityToolType; }
            set { _buildUtilityToolType = value; }
        }
    }
}
