/*
 * Defines a placeable wall frame that can show one of a few display images over its own sprite and
 * lights a small area around itself. The chosen image is kept as an integer display ID:
 * SetDisplayID stores it and resolves it to a texture through SetDisplay, and both Draw overloads
 * then draw that texture. The ID is saved as the DisplayID XML attribute and as the Val2 column of
 * the SQLite insert. On XML load it is read back through SetDisplayID, so the texture is restored
 * along with the number.
 */
using System;
using System.Data.SQLite;
using System.Xml;
using System.Xml.Linq;
using SpaceGame.Containers;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using SpaceGame.Types;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechWallDisplayFrame : Placeable
    {
        /// <summary>
        /// Overlay drawn over the frame sprite; null means no overlay, which is the state for any
        /// display ID other than 1, 2 or 3.
        /// </summary>
        private Texture2D _displayTexture = null;
        /// <summary>
        /// Stored whether or not a texture was found, so an unmapped ID such as 0 or 7 is still
        /// written back out unchanged.
        /// </summary>
        private int _displayID = 0;

        public TechWallDisplayFrame()
            : base(0f, 0f, ContentHandler.GetItemTextureBounds("wall_display_frame"))
        {
            Name = "Small Wall Frame";
            Description = "A small wall display.";
            NewInventoryItemType = InventoryItemType.TECH_WALL_DISPLAY_FRAME;
            CanAttachBackground = true;
            // Every attached variant uses the same sprite bounds, so the frame looks identical
            // whether it hangs on a background, stands on ground or is attached to the right.
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;
            _currentBounds = _defaultBounds;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // Light up...
            map.WuLightRadiusDynamic(CurGlobalCenter, 2f);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            base.Draw(spriteBatch, screenGameFieldPosition);
            if (_displayTexture != null)
            {
                // In the world the overlay flickers: its alpha is re-rolled every frame between
                // 0.8 and just under 1.0, e.g. NextDouble 0.5 gives 0.5 * 0.2 + 0.8 = 0.9.
                spriteBatch.Draw(_displayTexture, Pos - screenGameFieldPosition, _displayTexture.Bounds, Color.White * (float)(MathUtils.random.NextDouble() * 0.2 + 0.8));
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Container container)
        {
            base.Draw(spriteBatch, container);
            if (_displayTexture != null)
            {
                // Inside a container the overlay is drawn at full opacity with no flicker, at the
                // item's local position offset by the container origin.
                spriteBatch.Draw(_displayTexture, new Vector2(_localPosX + container.X, _localPosY + container.Y), _displayTexture.Bounds, Color.White);
            }
        }

        public override void WriteXMLAttributes(XmlWriter xmlWriter)
        {
            base.WriteXMLAttributes(xmlWriter);

            xmlWriter.WriteStartAttribute("DisplayID");
            // Written as a plain integer string; ReadXMLAttributes parses it back, so the two must
            // stay in step.
            xmlWriter.WriteString("" + GetDisplayID());
            xmlWriter.WriteEndAttribute();
        }

        /// <summary>
        /// Reads all the XMLData specific to the entity.
        /// </summary>
        public override void ReadXMLAttributes(XElement itemXMLData)
        {
            base.ReadXMLAttributes(itemXMLData);

            // The attribute is required: if it is absent, Attribute returns null and reading Value
            // throws, and a non-integer string makes int.Parse throw.
            int displayID = int.Parse(itemXMLData.Attribute("DisplayID").Value);
            // Goes through SetDisplayID rather than the field so the overlay texture is loaded as
            // well.
            SetDisplayID(displayID);
        }

        /// <summary>
        /// Serializes an entity to a given table.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, int containerId, string tableName)
        {
            try
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // CurChunk supplies the world and chunk IDs, so the frame must be in a chunk
                    // when it is saved.
                    Chunk curChunk = CurChunk;
                    int mobDropped = 0;
                    if (_mobDropped)
                        mobDropped = 1;
                    cmd.CommandText = "INSERT INTO " + tableName +
                        " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Val, Amount, Floating, Val2) VALUES (" +
                        "@typeId, @mobDropped, @itemId, @worldId, @chunkId, @containerId, @x, @y, @velX, @velY, @localX, @localY, @val, @amount, @floating, @val2" +
                        ");";
                    cmd.Parameters.AddWithValue("@typeId", (int)NewInventoryItemType);
                    cmd.Parameters.AddWithValue("@mobDropped", mobDropped);
                    cmd.Parameters.AddWithValue("@itemId", ItemID);
                    cmd.Parameters.AddWithValue("@worldId", curChunk.MapId);
                    cmd.Parameters.AddWithValue("@chunkId", curChunk.ChunkId);
                    cmd.Parameters.AddWithValue("@containerId", containerId);
                    cmd.Parameters.AddWithValue("@x", X);
                    cmd.Parameters.AddWithValue("@y", Y);
                    cmd.Parameters.AddWithValue("@velX", VelX);
                    cmd.Parameters.AddWithValue("@velY", VelY);
                    cmd.Parameters.AddWithValue("@localX", LocalX);
                    cmd.Parameters.AddWithValue("@localY", LocalY);
                    // Val carries the attachment direction as its integer value and Val2 carries
                    // the display ID.
                    cmd.Parameters.AddWithValue("@val", (int)_attachedDirection);
                    cmd.Parameters.AddWithValue("@amount", Amount);
                    cmd.Parameters.AddWithValue("@floating", FloatingInt);
                    cmd.Parameters.AddWithValue("@val2", GetDisplayID());
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed insert leaves no row and the caller
                // is not told.
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(ex.ToString());
            }
        }

        private void SetDisplay(string displayTexturePath)
        {
            // A null path clears the overlay instead of requesting a texture.
            if (displayTexturePath != null)
            {
                _displayTexture = ContentHandler.GetTexture(displayTexturePath);
            }
            else
            {
                _displayTexture = null;
            }
        }

        public int GetDisplayID()
        {
            return _displayID;
        }

        public void SetDisplayID(int displayID)
        {
            _displayID = displayID;
            string displayTexturePath = null;
            // Only IDs 1 to 3 have an image; any other value leaves the path null, which
            // SetDisplay turns into no overlay.
            switch (displayID)
            {
                case 1:
                    displayTexturePath = @"Sprites/Displays/wall_display_frame_mess";
                    break;
                case 2:
                    displayTexturePath = @"Sprites/Displays/wall_display_frame_engineering";
                    break;
                case 3:
                    displayTexturePath = @"Sprites/Displays/wall_display_frame_medbay";
                    break;
            }
            SetDisplay(displayTexturePath);
        }
    }
}
