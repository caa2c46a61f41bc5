/*
 * Base for world items that can be attached in a direction. It keeps the attach direction, saves
 * it to XML and to a SQLite row, and makes attached items static so they skip the normal item
 * update. It hit-tests the mouse against the opaque pixels of the current sprite rectangle.
 * Subclasses provide the bounds variants and CanAttach flags, and SetAttached, SetDetached and
 * DroppedInBag change the direction and bounds that the hit test reads.
 */
using System;
using System.Data.SQLite;
using System.Xml;
using System.Xml.Linq;
using Demina;
using log4net;
using log4net.Config;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using ProjectMercury;
using SpaceGame.Audio;
using SpaceGame.Crafting;
using SpaceGame.Effects;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Armor.Clothing;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Entities.Items.Furniture;
using SpaceGame.Entities.Items.HeldItems.Guns;
using SpaceGame.Entities.Items.Tools;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.Network;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Base class for an item that is meant to be placed in-world but does
    /// not hinder movement or block tiles; ex. plants, signs, what have you.
    /// </summary>
    class Placeable : InventoryItem
    {
        /// <summary>
        /// NULL means unattached; PlacedInWorld reads this to decide whether the item becomes
        /// static.
        /// </summary>
        protected AttachDirection _attachedDirection;
        protected Rectangle _defaultBounds;
        protected Rectangle _attachedBackgroundBounds;
        protected Rectangle _attachedGroundBounds;
        protected Rectangle _attachedRight;
        /// <summary>
        /// The sprite rectangle currently shown and hit-tested. It starts as the constructor's
        /// bounds and goes back to _defaultBounds on detach or when the item is dropped in a bag.
        /// </summary>
        protected Rectangle _currentBounds;
        protected bool _flippedHoriz;
        protected bool _flippedVert;
        /// <summary>
        /// When true, Update only corrects the position and skips the base item update.
        /// </summary>
        protected bool _isStatic;

        private bool _canAttachTop;
        private bool _canAttachBottom;
        private bool _canAttachLeft;
        private bool _canAttachRight;
        private bool _canAttachBackground;
        private bool _canAttachCenter;

        public int _horizDistFromDefault;
        public int _vertDistFromDefault;
        
        public Placeable(float locX, float locY, Rectangle spriteBounds)
            : base(locX, locY, spriteBounds)
        {
            this.Category = "Placeable";
            this._currentBounds = spriteBounds;
        }

        /// <summary>
        /// Writes the direction as its integer value so ReadXMLAttributes can parse it back.
        /// </summary>
        public override void WriteXMLAttributes(XmlWriter xmlWriter)
        {
            base.WriteXMLAttributes(xmlWriter);
            xmlWriter.WriteStartAttribute("AttachedDirection");
            xmlWriter.WriteString(((int)_attachedDirection).ToString());
            xmlWriter.WriteEndAttribute();
        }

        public override void ReadXMLAttributes(XElement itemXMLData)
        {
            base.ReadXMLAttributes(itemXMLData);
            // The attribute must be present and hold an integer, or reading fails. The value then
            // goes through SetAttached so subclass overrides apply.
            int attachedDirection = Int32.Parse(itemXMLData.Attribute("AttachedDirection").Value);
            this.SetAttached((AttachDirection)attachedDirection);
        }

        /// <summary>
        /// Adds one row to tableName per call, holding the item's type, id, map and chunk ids,
        /// container, position, velocity, local position, amount, floating flag, and its attach
        /// direction in Val.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, int containerId, string tableName)
        {
            try
            {
                using (SQLiteCommand sqlInvertoryCommand = cn.CreateCommand())
                {
                    // CurChunk supplies the map and chunk ids. If it is missing, the exception is
                    // caught below and no row is written.
                    Chunk curChunk = CurChunk;

                    // _mobDropped is stored as 1 or 0.
                    int mobDrop = 0;
                    if (_mobDropped)
                        mobDrop = 1;

                    sqlInvertoryCommand.CommandText = "INSERT INTO " + tableName + " " +
                        "(InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, " +
                        "LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Val, Amount, Floating) " +
                        "VALUES (@InventoryItemTypeID, @InventoryItemType, @ItemID, @WorldId, @ChunkId, @ContainerId, " +
                        "@LastX, @LastY, @LastVelX, @LastVelY, @LastLocalX, @LastLocalY, @Val, @Amount, @Floating);";

                    sqlInvertoryCommand.Parameters.AddWithValue("@InventoryItemTypeID", (int)this.NewInventoryItemType);
                    sqlInvertoryCommand.Parameters.AddWithValue("@InventoryItemType", mobDrop);
                    sqlInvertoryCommand.Parameters.AddWithValue("@ItemID", this.ItemID);
                    sqlInvertoryCommand.Parameters.AddWithValue("@WorldId", curChunk.MapId);
                    sqlInvertoryCommand.Parameters.AddWithValue("@ChunkId", curChunk.ChunkId);
                    sqlInvertoryCommand.Parameters.AddWithValue("@ContainerId", containerId);
                    sqlInvertoryCommand.Parameters.AddWithValue("@LastX", this.X);
                    sqlInvertoryCommand.Parameters.AddWithValue("@LastY", this.Y);
                    sqlInvertoryCommand.Parameters.AddWithValue("@LastVelX", VelX);
                    sqlInvertoryCommand.Parameters.AddWithValue("@LastVelY", VelY);
                    sqlInvertoryCommand.Parameters.AddWithValue("@LastLocalX", LocalX);
                    sqlInvertoryCommand.Parameters.AddWithValue("@LastLocalY", LocalY);
                    sqlInvertoryCommand.Parameters.AddWithValue("@Val", (int)this._attachedDirection);
                    sqlInvertoryCommand.Parameters.AddWithValue("@Amount", this.Amount);
                    sqlInvertoryCommand.Parameters.AddWithValue("@Floating", this.FloatingInt);

                    sqlInvertoryCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Logs the item name and the full exception text, then returns normally.
                Logger.WriteLine("-Failed to insert item: " + this.Name);
                Logger.WriteLine(e.ToString());
                //Don't throw, just keep loading..
            }
        }

        /// <summary>
        /// Records the direction only; the bounds are left as they are.
        /// </summary>
        public virtual void SetAttached(AttachDirection attachDirection)
        {
            this._attachedDirection = attachDirection;
        }

        /// <summary>
        /// Restores the default sprite but keeps the attach direction, unlike SetDetached.
        /// </summary>
        public override void DroppedInBag()
        {
            this._currentBounds = this._defaultBounds;
        }

        public virtual void SetDetached()
        {
            this._currentBounds = this._defaultBounds;
            this._attachedDirection = AttachDirection.NULL;
        }

        /// <summary>
        /// Static items stay where they are: they get position correction only, not the base item
        /// update.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            if (!_isStatic)
                base.Update(gameTime, map);
            else
                this.UpdatePositionCorrection(gameTime);
        }


        /// <summary>
        /// Item has been placed in the world.
        /// </summary>
        public override void PlacedInWorld(Map map)
        {
            // Unattached items keep the normal item update, while any attach direction pins them
            // in place.
            if (_attachedDirection == AttachDirection.NULL)
            {
                this._isStatic = false;
            }
            else 
            {
                this._isStatic = true;
            }
        }

        public override bool IsAtPointInWorld(Map map, Vector2 mouseGlobalPoint)
        {
            // Centres the current rectangle on where the default one would sit. With default width
            // 32 and current width 48, posX is X - 24 + 16 = X - 8.
            float posX = this.X - (this._currentBounds.Width / 2) + (this._defaultBounds.Width / 2);
            float posY = this.Y - (this._currentBounds.Height / 2) + (this._defaultBounds.Height / 2);

            if (mouseGlobalPoint.X > posX &&
                mouseGlobalPoint.X < posX + this._currentBounds.Width &&
                mouseGlobalPoint.Y > posY &&
                mouseGlobalPoint.Y < posY + this._currentBounds.Height)
            {
                // The screen offset cancels out, so pixelCoordX is the mouse's distance from posX:
                // a mouse at 105 with posX 100 gives 5.
                float mouseLocal = (mouseGlobalPoint.X) - map._screenGameFieldPosition.X;
                float mouseLocalY = (mouseGlobalPoint.Y) - map._screenGameFieldPosition.Y;

                float realPosX = posX - map._screenGameFieldPosition.X;
                float realPosY = posY - map._screenGameFieldPosition.Y;

                int pixelCoordX = (int)Math.Floor(mouseLocal - realPosX);
                int pixelCoordY = (int)Math.Floor(mouseLocalY - realPosY);
                // Mirrors the coordinate when flipped: with width 32, pixel 5 becomes 27.
                if (_flippedHoriz)
                    pixelCoordX = _currentBounds.Width - pixelCoordX;

                if (_flippedVert)
                    pixelCoordY = _currentBounds.Height - pixelCoordY;

                // Reads the single texel under the mouse from the current sprite rectangle of the
                // texture.
                uint[] data = new uint[1];
                this.Texture.GetData<uint>(0, new Rectangle(_currentBounds.X + pixelCoordX, this._currentBounds.Y + pixelCoordY, 1, 1), data, 0, 1);

                // Unpacks the texel with red in the lowest byte and alpha in the highest.
                Color pixel = new Color(
                        (int)(data[0] & 0x000000FF),
                        (int)((data[0] & 0x0000FF00) >> 8),
                        (int)((data[0] & 0x00FF0000) >> 16),
                        (int)((data[0] & 0xFF000000) >> 24));

                // Only non-transparent pixels count as a hit, so clicks on empty parts of the
                // rectangle miss.
                if (pixel.A > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public AttachDirection AttachedDirection
        {
            get { return this._attachedDirection; }
            set { this._attachedDirection = value; }
        }

        /// <summary>
        /// Attach permissions are plain flags that default to false; nothing in this class reads
        /// them.
        /// </summary>
        public bool CanAttachTop
        {
            get { return _canAttachTop; }
            set { _canAttachTop = value; }
        }

        public bool CanAttachBottom
        {
            get { return _canAttachBottom; }
            set { _canAttachBottom = value; }
        }

        public bool CanAttachRight
        {
            get { return _canAttachRight; }
            set { _canAttachRight = value; }
        }

        public bool CanAttachLeft
        {
            get { return _canAttachLeft; }
            set { _canAttachLeft = value; }
        }

        public bool CanAttachBackground
        {
            get { return _canAttachBackground; }
            set { _canAttachBackground = value; }
        }

        public bool CanAttachCenter
        {
            get { return _canAttachCenter; }
            set { _canAttachCenter = value; }
        }
    }
}
