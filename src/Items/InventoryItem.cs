/*
 * Models an item that can lie in the game world or sit inside a container, and handles its
 * drawing, falling, stacking, pick-up and persistence. In the world, Update counts down decay,
 * runs the inherited physics, lands the item on other items through HandleBottomOnlyCollisions,
 * and eases the drawn position toward the real one. The world Draw overload then renders at that
 * eased position. Inside a container, the container-relative Draw overloads and GetRootContainer
 * rely on the container set through SetContainer. Items persist as SQL rows, XML attributes,
 * '#'-separated strings and a binary stream whose writer and readers must keep the same field
 * order. Static dictionaries index items by ItemID.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;
using System.Data.SQLite;
using SpaceGame;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Blueprints;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Furniture;
using SpaceGame.Entities.Items.Tools;
using SpaceGame.Entities.Items.Weapons;
using SpaceGame.Containers;
using SpaceGame.Types;
using SpaceGame.UI;
using SpaceGame.UI.Containers;
using SpaceGame.Utils;

namespace SpaceGame.Items 
{
    class InventoryItem : DynamicEntity
    {
        #region Static Constants

        /// <summary>
        /// Lifetime in milliseconds given to decaying or mob-dropped items. Update subtracts each
        /// frame's elapsed time from _lifeTimeRemaining, so at 16 ms per frame the item dies after
        /// about 18750 frames.
        /// </summary>
        public static int ITEM_DECAY_TIME = 300000; //5 minutes
        #endregion

        #region Static Variables

        protected const string _inventorySpriteSheetPath = "SpriteSheets/InventorySpriteSheet";
        protected const string _inventorySpriteSheetMapPath = "SpriteSheets/InventorySpriteSheetMap";
      
        /// <summary>
        /// Maps ItemID to item. AddToDictionaryRecursive and RemoveFromDictionaryRecursive fill and
        /// empty it, including items nested inside container items.
        /// </summary>
        public static Dictionary<int, InventoryItem> _NEWinventoryItemByIdDictionary = new Dictionary<int, InventoryItem>();
        public static Dictionary<int, InventoryItem> _localInventoryItemByIdDictionary = new Dictionary<int, InventoryItem>();
        public static List<InventoryItem> _localInventoryItems = new List<InventoryItem>();
        #endregion

        #region Variables

        private int _itemId;
        private bool _isLocal;
        /// <summary>
        /// Position relative to the owning container's origin. The container Draw overloads and the
        /// binary and string formats use it.
        /// </summary>
        protected int _localPosX;
        protected int _localPosY;

        protected Rectangle _spriteBounds;
        private bool _inWorld;
        protected Texture2D ad;
        private Container _container;
        /// <summary>
        /// Pixel offset of the grey copy drawn behind a stack of more than one item. The Amount
        /// setter also widens the item by this much.
        /// </summary>
        public int MULTIPLE_QUANTITY_SHIFT = 5;
        protected int _amount = 1;
        protected bool _stackable;
        private string _category;
        private string _description;
        private float _weight;
        /// <summary>
        /// Returned and replaced as a whole through SlottedItems.
        /// </summary>
        private List<InventoryItem> _slottedItems = new List<InventoryItem>();
        private int _numSlots;
        public bool _shot = false;
        public bool _ignoreGravityThisUpdate = false;
        public bool _dontEaseThisUpdate = false;
        private bool _displayHUDAmmo = false;
        private InventoryItemType _newInventoryItemType;
        /// <summary>
        /// Running fraction from 0 to 1 that UpdatePositionCorrection uses to lerp DisplayPos
        /// toward Pos. It resets to 0 once the two meet or the fraction is used up.
        /// </summary>
        private double _easePercent = 0;
        private bool _isFlippable = false;
        private bool _displayNameInInventory = false;
        private byte _fuelValue = 0;
        private MaterialType2 _materialType = MaterialType2.NULL;
        private bool _decays = false;
        public bool _mobDropped = false;
        /// <summary>
        /// Number of upcoming Update calls that return early. A resting item gets a random 0 to 9
        /// so that idle items do not run physics every frame.
        /// </summary>
        private int _skipTicks = 0;
        private bool _floating = false;
        /// <summary>
        /// Makes the first UpdatePositionCorrection snap DisplayPos to Pos instead of easing from
        /// an unset display position.
        /// </summary>
        private bool _firstUpdate = true;
        private int _attachedBushID = -1;
        private int _attachedTreeID = -1;
        private string _customName = "";
        /// <summary>
        /// Counts down only when _decays or _mobDropped is set. Once it is at or below zero the
        /// item is marked dead.
        /// </summary>
        private int _lifeTimeRemaining = ITEM_DECAY_TIME;

        /// <summary>
        /// Collision rectangles given relative to the item's X and Y. When this list is not empty,
        /// other items land on these shapes instead of on the bounding box.
        /// </summary>
        public List<Rectangle> _itemCollisionRects = new List<Rectangle>();
        private string[] buttonLabels = new string[] { "Trash" };
        #endregion

        #region Constructors
        /// <summary>
        /// Width and height passed to the base come from the sprite rectangle, so the item's size
        /// matches its sprite frame. Amount, Category, Description and Weight then receive defaults
        /// through their properties.
        /// </summary>
        public InventoryItem(float x, float y, Texture2D texture, Rectangle spriteBounds)
            : base(x, y, spriteBounds.Width, spriteBounds.Height)
        {

            ad = texture;
            _spriteBounds = spriteBounds;
            Amount = 1;
            Category = "Misc.";
            Description = "No description available.";
            Weight = 0; //Sample weight 0.000
        }

        public InventoryItem(float x, float y, Rectangle spriteBounds)
            : base(x, y, spriteBounds.Width, spriteBounds.Height)
        {

            // Same as the first constructor, but draws from the shared inventory sprite sheet
            // loaded through ContentHandler instead of a given texture.
            ad = ContentHandler.GetTexture(InventoryItem._inventorySpriteSheetPath);
            _spriteBounds = spriteBounds;
            Amount = 1;
            Category = "Misc.";
            Description = "No description available.";
            Weight = 0; //Sample weight 0.000
        }
        #endregion

        #region Methods

        /// <summary>
        /// Draws the item inside a container at its local position offset by the container's screen
        /// origin. For a stack, a light-grey copy shifted right by MULTIPLE_QUANTITY_SHIFT is drawn
        /// first, so the main sprite covers it. The amount is then written in cyan just below the
        /// sprite.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, Container container)
        {
            SpriteEffects spriteEffect = 0;
            if (isFlipped)
            {
                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            if (_amount == 1)
            {
                spriteBatch.Draw(ad, new Vector2(_localPosX + container.X, _localPosY + container.Y), _spriteBounds, Color.White, 0, Vector2.Zero, 1, spriteEffect, 0);
                return;
            }
            else
            {
                spriteBatch.Draw(ad, new Vector2(_localPosX + container.X + (MULTIPLE_QUANTITY_SHIFT), _localPosY + container.Y), _spriteBounds, Color.LightGray, 0, Vector2.Zero, 1, spriteEffect, 0);
                spriteBatch.Draw(ad, new Vector2(_localPosX + container.X, _localPosY + container.Y), _spriteBounds, Color.White, 0, Vector2.Zero, 1, spriteEffect, 0);
                Graphics.DrawStrokedString(spriteBatch,"" + Amount, new Vector2((int)(_localPosX + container.X),(int)( _localPosY + container.Y+ _spriteBounds.Height)), Color.Cyan);
                return;
            }
        }

        /// <summary>
        /// Draws a single sprite tinted with the given color at the container-relative position. No
        /// stack copy or amount label is drawn, whatever the amount.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, Container container, Color color)
        {
            SpriteEffects spriteEffect = 0;
            if (isFlipped)
            {
                spriteEffect = SpriteEffects.FlipHorizontally;
            }
                spriteBatch.Draw(ad, new Vector2(_localPosX + container.X, _localPosY + container.Y), _spriteBounds, color, 0, Vector2.Zero, 1, spriteEffect, 0);

        }

        /// <summary>
        /// Draws the item in the world. DisplayPos is used rather than Pos so the eased position
        /// from UpdatePositionCorrection is what shows on screen. The map's loop offset is added so
        /// items near the wrapping edge appear on the correct side. Stacks get the shifted grey
        /// copy behind, but no amount label.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            SpriteEffects spriteEffect = 0;
            if (this.isFlipped)
            {
                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            float borderOffset = _map.DetermineEntityLoopOffsetX(this);
            if (_amount == 1)
            {
                spriteBatch.Draw(ad, new Vector2(borderOffset + DisplayPos.X - screenGameFieldPosition.X, DisplayPos.Y - screenGameFieldPosition.Y), _spriteBounds, Color.White, 0, Vector2.Zero, 1, spriteEffect, 0);
                return;
            }
            else
            {
                //Draw Behind multiple
                spriteBatch.Draw(ad, new Vector2(borderOffset + DisplayPos.X - screenGameFieldPosition.X + (MULTIPLE_QUANTITY_SHIFT), DisplayPos.Y - screenGameFieldPosition.Y), _spriteBounds, Color.LightGray, 0, Vector2.Zero, 1, spriteEffect, 0);

                //Draw main body
                spriteBatch.Draw(ad, new Vector2(borderOffset + DisplayPos.X - screenGameFieldPosition.X, DisplayPos.Y - screenGameFieldPosition.Y), _spriteBounds, Color.White, 0, Vector2.Zero, 1, spriteEffect, 0);

                return;
            }
        }
        /// <summary>
        /// Draws the sprite centred on screenX and screenY, since the origin is half the item's
        /// width and height. Scale is applied around that centre, and alpha multiplies both colors,
        /// so 0.5 draws the sprite at half opacity.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, float screenX, float screenY, float scale, float alpha)
        {
            SpriteEffects spriteEffect = 0;
            if (this.isFlipped)
            {
                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            if (_amount == 1)
            {
                spriteBatch.Draw(ad, new Vector2((int)screenX, (int)screenY), _spriteBounds, Color.White * alpha, 0, new Vector2(this.Width / 2, this.Height / 2), scale, spriteEffect, 0);
                return;
            }
            else
            {
                spriteBatch.Draw(ad, new Vector2((int)screenX + (MULTIPLE_QUANTITY_SHIFT), (int)screenY), _spriteBounds, Color.LightGray * alpha, 0, new Vector2(this.Width / 2, this.Height / 2), scale, spriteEffect, 0);
                spriteBatch.Draw(ad, new Vector2((int)screenX, (int)screenY), _spriteBounds, Color.White * alpha, 0, new Vector2(this.Width / 2, this.Height / 2), scale, spriteEffect, 0);              
                return;
            }
        }
        public virtual void Draw(SpriteBatch spriteBatch, float screenX, float screenY, float scale)
        {
            this.Draw(spriteBatch, screenX, screenY, scale, 1f);
        }

        /// <summary>
        /// Decay runs before the skip check, so an item keeps ageing during skipped ticks.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            if (this._decays ||this._mobDropped)
            {
                if (_lifeTimeRemaining > 0)
                {
                    _lifeTimeRemaining -= (gameTime.ElapsedGameTime.Milliseconds);
                    if (_lifeTimeRemaining <= 0)
                    {
                        this.IsDead = true;
                    }
                }
            }
            // Skipped ticks return before physics and position easing, which leaves both X and
            // DisplayPos unchanged for that frame.
            if (_skipTicks > 0)
            {
                _skipTicks--;
                return;
            }
            // Position before physics moves the item. HandleBottomOnlyCollisions receives it.
            Vector2 startPosition = new Vector2(X,Y);
            if (IsInWorld == true)
            {
                // Floating items skip gravity and physics entirely and have their vertical speed
                // cleared, so they stay at their height.
                if (!Floating)
                {
               
                base.Update(gameTime, map);

                // Landing on other items is checked only while falling, so an item moving upward
                // passes through them.
                if (VelY > 0)
                {
                    HandleBottomOnlyCollisions(startPosition);
                }
                }
                else
                {
                    VelY = 0;
                }
            }
            // A motionless item schedules a random rest of 0 to 9 ticks before its next physics
            // pass.
            if (VelX == 0 && VelY == 0)
            {
                _skipTicks = MathUtils.random.Next(10);
            }
            this.UpdatePositionCorrection(gameTime);
        }

        /// <summary>
        /// Easing is used only after the first update when _ignoreGravityThisUpdate is set and
        /// _dontEaseThisUpdate is not. Every other case snaps DisplayPos to Pos.
        /// </summary>
        protected void UpdatePositionCorrection(GameTime gameTime)
        {
            if (_firstUpdate || !_ignoreGravityThisUpdate || _dontEaseThisUpdate)
            {
                _firstUpdate = false;
                DisplayPos = Pos;
                return;
            }
            else
            {
                // Eases only while the gap is more than 4 pixels. For example, with 16 ms frames,
                // _easePercent grows by 0.032 each frame and after about 32 frames passes 1, so
                // the next frame snaps and resets.
                float distance = Vector2.Distance(Pos, DisplayPos);
                if (distance > (4) && _easePercent < 1)
                {

                    _easePercent += ((gameTime.ElapsedGameTime.TotalMilliseconds) / (500));
                    DisplayPos = Vector2.Lerp(DisplayPos, Pos, (float)_easePercent);
                }
                else
                {
                    _easePercent = 0;
                    DisplayPos = Pos;
                }
            }
        }

        /// <summary>
        /// Center is computed from DisplayPos, not Pos, so it follows what is drawn. For example,
        /// DisplayPos (100, 50) with a 16 by 16 item gives (108, 58). The same stored vector is
        /// updated and returned on each call.
        /// </summary>
        public override Vector2 GetGlobalDisplayCenter()
        {
            _globalDisplayCenter.X = DisplayPos.X + (Width / 2);
            _globalDisplayCenter.Y = DisplayPos.Y + (Height / 2);
            return _globalDisplayCenter;
        }

        /// <summary>
        /// The point must lie strictly inside a rectangle after shifting it by the item's X and Y,
        /// so points on an edge do not count. An empty list always gives false.
        /// </summary>
        public bool IsPointWithinCollisionRect(Vector2 globalPosition)
        {
            foreach (Rectangle collisionRect in this._itemCollisionRects)
            {
                if ((globalPosition.X > (X + collisionRect.X)) && (globalPosition.X < (X + collisionRect.X + collisionRect.Width)) && (globalPosition.Y > (Y + collisionRect.Y)) && (globalPosition.Y < (Y + collisionRect.Y + collisionRect.Height)))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first rectangle that strictly contains the point, in list order, or
        /// Rectangle.Empty when none does. Callers test against Rectangle.Empty to tell a miss from
        /// a hit.
        /// </summary>
        public Rectangle GetCollisionRectAtPoint(Vector2 globalPosition)
        {
            foreach (Rectangle collisionRect in this._itemCollisionRects)
            {
                if ((globalPosition.X > (X + collisionRect.X)) && (globalPosition.X < (X + collisionRect.X + collisionRect.Width)) && (globalPosition.Y > (Y + collisionRect.Y)) && (globalPosition.Y < (Y + collisionRect.Y + collisionRect.Height)))
                {
                    return collisionRect;
                }
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Handles two things against the nearby items of the current chunk: merging this stackable
        /// item into a matching one, and landing on items that can be stood on. It stops at the
        /// first merge or landing.
        /// </summary>
        public void HandleBottomOnlyCollisions(Vector2 startPosition)
        {
            IntPoint[] bottomPoints = getBottomPoints();
            List<InventoryItem> nearbyItems = CurChunk.NearbyItems;
            // An item already merged away must not merge again or land.
            if (IsDead)
            {
                return;
            }
            foreach (InventoryItem item in nearbyItems)
            {
                if (this != item && item.IsDead == false)
                {
                    // Merging requires this item to be stackable and of the same item type. Items
                    // moved this update by a non-gravity path are left alone.
                    if (this.Stackable && NewInventoryItemType == item.NewInventoryItemType)
                    {
                        if (item._ignoreGravityThisUpdate == true || _ignoreGravityThisUpdate == true)
                        {
                            continue;
                        }
                        // Block items of one item type also need the same tile ID, so different
                        // blocks never combine into one stack.
                        if (this is BlockItem && item is BlockItem)
                        {
                            BlockItem bitem = this as BlockItem;
                            BlockItem bitem2 = item as BlockItem;
                            if (bitem.TileData.ID != bitem2.TileData.ID)
                            {
                                continue;
                            }
                        }
                        // When this item's center lies within half the other item's width of the
                        // other's center, the whole amount moves to the other item and this one is
                        // marked dead. For example, 3 dropped onto 5 leaves one item of 8.
                        if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, item.CurGlobalCenter.X, item.CurGlobalCenter.Y, item.Width / 2) == true)
                        {
                            item.Amount += Amount;
                            IsDead = true;
                            return;
                        }
                    }
                    if (item.HasCustomItemCollisions == true || item.StandOn == true)
                    {
                        // Every bottom point is tested at the height of the first bottom point, so
                        // the whole bottom edge is checked on one row.
                        float currentBottom = Y + bottomPoints[0].Y;
                        float otherTop = item.Y;
                        foreach (IntPoint bp in bottomPoints)
                        {
                            Vector2 globalPoint = new Vector2(X + bp.X, currentBottom);
                            if (item._itemCollisionRects.Count > 0)
                            {
                                // For items with custom shapes, this item sits on top of the
                                // rectangle that was hit. For example, with item.Y 200, rectangle
                                // Y 8 and this item's height 16, Y becomes 192.
                                Rectangle z = item.GetCollisionRectAtPoint(globalPoint);
                                if (z != Rectangle.Empty)
                                {
                                    Y = (item.Y + z.Y) - Height;
                                    VelY = 0;
                                    SetOnGround(true);
                                    Collided("bottom", _map);
                                    break;
                                }
                            }
                            else if (item.IsPointWithinRoughBoundingBox(globalPoint) == true)
                            {
                                Y = item.Y - this.Height;
                                VelY = 0;
                                SetOnGround(true);
                                Collided("bottom", _map);
                                break;
                            }
                        }
                        // Once standing on something, the remaining nearby items are not scanned.
                        if (_isOnGround == true)
                        {
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Tells the server that the local player picked this item up, from the ground when it has
        /// no container or from its container otherwise. Block items and items whose root container
        /// is an Inventory send nothing.
        /// </summary>
        public void LocalPlayerPickedUp()
        {
            Container c = getContainer();
            Container rootContainer = GetRootContainer();
            if (!(this is BlockItem) && !(rootContainer is Inventory))
            {
                if (c == null)
                {
                    SpaceGame._client.SendPlayerPickedUpItem(SpaceGame._playerEntity, this);
                }
                else
                {
                    SpaceGame._client.SendPlayerPickedUpItemFromContainer(SpaceGame._playerEntity, c, this);
                }
            }
            return;
        }

        /// <summary>
        /// Non-local items are moved from the old chunk's item list to the new one after the base
        /// chunk change, which keeps chunk item lists in step for the stacking and landing checks.
        /// Local items only get the base behavior.
        /// </summary>
        public override void EnteredChunk(Chunk newChunk, bool activateChunk)
        {
            if (this.IsLocal == true)
            {
                base.EnteredChunk(newChunk, activateChunk);
            }
            else
            {
                Chunk oldChunk = CurChunk;
                base.EnteredChunk(newChunk, activateChunk);
                if (oldChunk != null)
                {
                    (oldChunk).RemoveItem(this);
                }
                newChunk.AddItem(this);
            }
        }
        
        /// <summary>
        /// Updates position, world, chunk and amount of the existing row with this ItemID. It uses
        /// bound parameters and requires CurChunk to be set.
        /// </summary>
        public override  void SerializeUpdate(SQLiteConnection cn)
        {

            using (SQLiteCommand command = cn.CreateCommand())
            {
                Chunk c = CurChunk;
                command.CommandText = "UPDATE inventoryItems SET LastX=@lastX, LastY=@lastY, WorldID=@worldId, ChunkID=@chunkId, Amount=@amount WHERE ItemID=@itemId;";
                command.Parameters.AddWithValue("@lastX", X);
                command.Parameters.AddWithValue("@lastY", Y);
                command.Parameters.AddWithValue("@worldId", CurChunk.MapId);
                command.Parameters.AddWithValue("@chunkId", CurChunk.ChunkId);
                command.Parameters.AddWithValue("@amount", Amount);
                command.Parameters.AddWithValue("@itemId", ItemID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts with container ID -1, which is used for items that are not inside a container.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, string tableName)
        {
            SerializeInsert(cn, -1, tableName);
        }

        /// <summary>
        /// Binary layout, in order: item type, LocalX, LocalY and Amount as 32-bit ints, CustomName
        /// as a length-prefixed string, then DisplayNameInInventory as a bool. Container items
        /// follow with a child count and each child written recursively. Block, datapad and
        /// display-frame items then add one int each. DeSerializeBinReader and ReadItemFields must
        /// read in this same order.
        /// </summary>
        public virtual  BinaryWriter SerializeBinWriter(BinaryWriter binWriter)
        {
            binWriter.Write((int)NewInventoryItemType);
            binWriter.Write(LocalX);
            binWriter.Write(LocalY);
            binWriter.Write(Amount);
            binWriter.Write(CustomName);
            binWriter.Write(DisplayNameInInventory);
          

            if (this is ContainerItem)
            {
                ContainerItem c = (this as ContainerItem);
                Container cSource = c.GetContainerUI();
                int numItems = cSource.Contents.Count;
                binWriter.Write(numItems);
                for (int i = 0; i < numItems; i++)
                {
                    InventoryItem item = cSource.Contents[i];
                    item.SerializeBinWriter(binWriter);
                }
            }
            if (this is BlockItem)
            {
                BlockItem bItem = this as BlockItem;
                binWriter.Write(bItem.TileData.ID);
            }
            if (this is Datapad)
            {
                Datapad padItem = this as Datapad;
                binWriter.Write(padItem.GetTextID());
            }
            if (this is TechWallDisplayFrame)
            {
                TechWallDisplayFrame frame = this as TechWallDisplayFrame;
                binWriter.Write(frame.GetDisplayID());
            }

            return binWriter;
        }

        /// <summary>
        /// Rebuilds an item tree without recursion. The parents stack holds open containers and the
        /// remaining stack holds how many children each still expects. For example, container A
        /// with children B and C: read A and push (A, 2), read B and add it to A leaving 1, read C
        /// and add it leaving 0, pop A, and with no parents left return A.
        /// </summary>
        public static InventoryItem DeSerializeBinReader(BinaryReader binReader)
        {
            Stack<ContainerItem> parents = new Stack<ContainerItem>();
            Stack<int> remaining = new Stack<int>();
            InventoryItem item = ReadItemFields(binReader);
            while (true)
            {
                if (item is ContainerItem)
                {
                    int numItems = binReader.ReadInt32();
                    // A container with zero children is treated like a leaf and closes at once.
                    if (numItems > 0)
                    {
                        parents.Push(item as ContainerItem);
                        remaining.Push(numItems);
                        item = ReadItemFields(binReader);
                        continue;
                    }
                }
                // Adds the finished item to the innermost open container. When that container has
                // received all its children, the container itself becomes the finished item and
                // the loop goes one level up. This is how a nested container gets added to its own
                // parent.
                while (parents.Count > 0)
                {
                    // An unreadable type yields null. It is not added, but it still counts against
                    // the parent's expected children.
                    if (item != null)
                    {
                        parents.Peek().GetContainerUI().AddItemClean(item);
                    }
                    int left = remaining.Pop() - 1;
                    if (left > 0)
                    {
                        remaining.Push(left);
                        break;
                    }
                    item = parents.Pop();
                }
                // With no open containers left, the top-level item is complete.
                if (parents.Count == 0)
                {
                    return item;
                }
                item = ReadItemFields(binReader);
            }
        }

        /// <summary>
        /// Reads the common header and the type-specific trailing int, builds a fresh item of the
        /// given type through InventoryItemHandler, and applies the values. For container items the
        /// child count is read by the caller after this returns.
        /// </summary>
        private static InventoryItem ReadItemFields(BinaryReader binReader)
        {
            InventoryItemType newInventoryItemType = (InventoryItemType)binReader.ReadInt32();
            int localX = binReader.ReadInt32();
            int localY = binReader.ReadInt32();
            int amount = binReader.ReadInt32();
            string customName = binReader.ReadString();
            bool displayNameInInventory = binReader.ReadBoolean();
            InventoryItem item = InventoryItemHandler.GetNewItemByItemType(newInventoryItemType);
            // When the type has no item, no trailing type-specific field is consumed, and null is
            // returned.
            if (item != null)
            {
                // Block items carry a tile-config ID that selects which tile the block represents.
                if (item is BlockItem)
                {
                    int tileDataID = binReader.ReadInt32();
                    BlockItem bItem = item as BlockItem;
                    TileData d = Config.GetTileConfigData(tileDataID);
                    bItem.SetTileData(d);
                }

                if (item is Datapad)
                {
                    int itemTextId = binReader.ReadInt32();
                    Datapad padItem = item as Datapad;
                    padItem.SetTextID(itemTextId);
                }
                if (item is TechWallDisplayFrame)
                {
                    int itemDisplayID = binReader.ReadInt32();
                    TechWallDisplayFrame frame = item as TechWallDisplayFrame;
                    frame.SetDisplayID(itemDisplayID);
                }
                // Header values are applied after the type-specific data, using the property
                // setters, so Amount also widens the item when it is above 1.
                item.LocalX = localX;
                item.LocalY = localY;
                item.Amount = amount;
                item.CustomName = customName;
                item.DisplayNameInInventory = displayNameInInventory;
            }
            return item;
        }


        //instead of persisting with objects, allows us to send over a name string type primarily for serialization;
        public virtual StringBuilder SerializeStringBuilder(StringBuilder stringBuilder)
        {
            //id, x,y,amount
            stringBuilder.Append((int)NewInventoryItemType);
            stringBuilder.Append("#");
            stringBuilder.Append(LocalX);
            stringBuilder.Append("#");
            stringBuilder.Append(LocalY);
            stringBuilder.Append("#");
            stringBuilder.Append(Amount);
            if (this is ContainerItem)
            {
                ContainerItem c = (this as ContainerItem);
                Container cSource = c.GetContainerUI();
                int numItems = cSource.Contents.Count;
                stringBuilder.Append("#");
                stringBuilder.Append(numItems);
            }

            return stringBuilder;
        }

        /// <summary>
        /// Reads the first four '#'-separated fields and ignores any more, such as a container's
        /// child count. Fields must be plain integers for int.Parse.
        /// </summary>
        public static InventoryItem DeSerializeString(string itemDetails)
        {
            string[] strs = itemDetails.Split(new[] { '#' });
            InventoryItemType newInventoryItemType = (InventoryItemType)int.Parse(strs[0]);
            int localX = int.Parse(strs[1]);
            int localY = int.Parse(strs[2]);
            int amount = int.Parse(strs[3]);
            InventoryItem item = InventoryItemHandler.GetNewItemByItemType(newInventoryItemType);
            item.LocalX = localX;
            item.LocalY = localY;
            item.Amount = amount;
            return item;
        }

        /// <summary>
        /// Writes Amount, Flipped and Floating as attributes. Booleans come out as "True" or
        /// "False", which bool.Parse in ReadXMLAttributes accepts.
        /// </summary>
        public virtual void WriteXMLAttributes(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartAttribute("Amount");
            xmlWriter.WriteString("" + Amount);
            xmlWriter.WriteEndAttribute();
            xmlWriter.WriteStartAttribute("Flipped");
            xmlWriter.WriteString("" + isFlipped);
            xmlWriter.WriteEndAttribute();
            xmlWriter.WriteStartAttribute("Floating");
            xmlWriter.WriteString("" + Floating);
            xmlWriter.WriteEndAttribute();
        }
        /// <summary>
        /// All three attributes are required. A missing one makes Attribute return null, so reading
        /// its Value throws before any field is changed.
        /// </summary>
        public virtual void ReadXMLAttributes(XElement itemXMLData)
        {
            int amount = Int32.Parse(itemXMLData.Attribute("Amount").Value);
            bool flipped = bool.Parse(itemXMLData.Attribute("Flipped").Value);
            bool floating = bool.Parse(itemXMLData.Attribute("Floating").Value);
            Amount = amount;
            isFlipped = flipped;
            Floating = floating;
        }

        /// <summary>
        /// Builds the insert statement by string concatenation. The InventoryItemType column
        /// receives the mob-dropped flag as 0 or 1, and InventoryItemTypeID receives the type
        /// value. Float positions and velocities use the invariant culture so that 12.5 is written
        /// with a period rather than a comma, which SQL would read as an extra value.
        /// </summary>
        protected virtual string GetInsertString(string tableName, int containerId)
        {
            int flip = 0;
            if (isFlipped == true)
            {
                flip = 1;
            }
            int dropped = 0;
            if (_mobDropped == true)
            {
                dropped = 1;
            }
            string query = "INSERT INTO " + tableName + " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Amount, AttachedBushID, AttachedTreeID, Floating, Flipped) VALUES (" + ((int)NewInventoryItemType) + "," + dropped + "," + ItemID + "," + CurChunk.MapId + "," + CurChunk.ChunkId + "," + containerId + "," + X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture) + "," + this.VelX.ToString(CultureInfo.InvariantCulture) + "," + this.VelY.ToString(CultureInfo.InvariantCulture) + "," + LocalX + "," + LocalY + "," + Amount + "," + AttachedBushID + "," + AttachedTreeID + "," + FloatingInt + "," + flip + ");";
            return query;
        }

        /// <summary>
        /// Errors during the insert are logged with the item's name and swallowed, so a failed row
        /// does not stop saving the rest.
        /// </summary>
        public virtual void SerializeInsert(SQLiteConnection cn, int containerId, string tableName)
        {
            string query = GetInsertString(tableName, containerId);
            try
            {
                using (SQLiteCommand command = cn.CreateCommand())
                {
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(e.ToString());
            }
        }




        /// <summary>
        /// Does nothing here. Item kinds that react to use override it.
        /// </summary>
        public virtual void Use(PlayerEntity playerEntity)
        {
        }

        /// <summary>
        /// Items in the world are removed through the map. Anything else, such as an item in a
        /// container, is only marked dead.
        /// </summary>
        public void RemoveSelf()
        {
            if (IsInWorld == true)
            {
                _map.RemoveItemFromWorld(this);
                return;
            }
            IsDead = true;
        }

        
        public virtual string[] GetButtonLabels()
        {
            return buttonLabels;
        }

        /// <summary>
        /// Walks up through container items: each container's physical item is asked for its own
        /// container, until a top-level window kind is reached. It returns that window, or the
        /// outermost container reached when the chain ends first, or null when the item has no
        /// container.
        /// </summary>
        public Container GetRootContainer()
        {
            Container c = getContainer();
            if (c == null)
            {
                return c;
            }
            Container rootC = c;
            while(c != null)
            {
                if (c is Inventory || c is GUMP_SmeltingFurnace|| c is oldCraftingWindow || c is CargoHoldContainer || c is CreativeContainer ||c is CraftingWindow || c is BuildWindow)
                {
                    rootC = c;
                    break;
                }
                rootC = c;
                c = c.GetPhysicalItem().getContainer();
            }
            return rootC;
        }

        public virtual void UpdateInInventory(GameTime gameTime)
        {
        }

        public void SetContainer(Container container)
        {
            this._container = container;
        }

        public Container getContainer()
        {
            return this._container;
        }

        /// <summary>
        /// Hit test with pixel accuracy. Mouse X is first wrapped into the world width, so -10 in
        /// an 8000-wide world becomes 7990. Inside the bounding box, the texel under the mouse is
        /// read from the sprite sheet, mirrored when flipped, and only a nonzero alpha counts as a
        /// hit.
        /// </summary>
        public virtual bool IsAtPointInWorld(Map map, Vector2 mouseGlobalPoint)
        {
            if (mouseGlobalPoint.X < 0)
            {
                mouseGlobalPoint.X = map.GetWorldBounds().Width + mouseGlobalPoint.X;
            }
            if (mouseGlobalPoint.X > map.GetWorldBounds().Width)
            {
                mouseGlobalPoint.X = mouseGlobalPoint.X - map.GetWorldBounds().Width;
            }
            if (mouseGlobalPoint.X > X && mouseGlobalPoint.X < X + Width && mouseGlobalPoint.Y > Y && mouseGlobalPoint.Y < Y + Height)
            {
                float offsetMouseX = mouseGlobalPoint.X - map._screenGameFieldPosition.X;
                float offsetMouseY = mouseGlobalPoint.Y - map._screenGameFieldPosition.Y;
                float screenPosX = X - map._screenGameFieldPosition.X;
                float screenPosY = Y - map._screenGameFieldPosition.Y;
                // Screen offsets cancel, leaving the mouse position relative to the item's
                // top-left corner in whole pixels.
                int xx = (int)Math.Floor(offsetMouseX - screenPosX);
                int yy = (int)Math.Floor(offsetMouseY - screenPosY);
                if (this.isFlipped)
                {
                    xx = Width - xx;
                }

                uint[] data = new uint[1];
                Texture.GetData<uint>(0, new Rectangle(_spriteBounds.X + xx, _spriteBounds.Y + yy, 1, 1), data, 0, 1);
                // Unpacks the texel as red in the lowest byte through alpha in the highest, the
                // packed order of the framework's Color.
                Color a = new Color((float)(data[0] & 0x000000FF) / 255.0f,
                                                     (float)((data[0] & 0x0000FF00) >> 8) / 255.0f,
                                                     (float)((data[0] & 0x00FF0000) >> 16) / 255.0f,
                                                     (float)((data[0] & 0xFF000000) >> 24) / 255.0f);
                if (a.A > 0)
                {
                    return true;
                }
            }
            return false;
        }


        
        

        public virtual void DroppedInBag()
        {
        }

        /// <summary>
        /// Default grab keeps the original grab offset. Item kinds that snap or constrain dragging
        /// override it.
        /// </summary>
        public virtual Vector2 Grabbed(float globalMouseX, float globalMouseY, Vector2 originLocalGrabPosition)
        {
            return originLocalGrabPosition;
        }

        /// <summary>
        /// Leaving the world clears Floating, so an item dropped back later falls normally.
        /// </summary>
        public override void RemovedFromWorld(Map map)
        {
            base.RemovedFromWorld(map);
            if (Floating)
            {
                Floating = false;
            }
        }

        /// <summary>
        /// Adds the item and everything nested in its containers. An ID already present keeps its
        /// existing entry, so re-adding never throws or replaces.
        /// </summary>
        public static void AddToDictionaryRecursive(InventoryItem item)
        {
            if (_NEWinventoryItemByIdDictionary.ContainsKey(item.ItemID) == false)
            {
                _NEWinventoryItemByIdDictionary.Add(item.ItemID, item);
            }
            if (item is ContainerItem)
            {
                ContainerItem i = (ContainerItem)item;
                Container container = i.GetContainerUI();
                foreach (InventoryItem cItem in container.Contents)
                {
                    AddToDictionaryRecursive(cItem);
                }
            }
        }

        /// <summary>
        /// Removes the item and all nested contents by ID. IDs that are not present are skipped.
        /// </summary>
        public static void RemoveFromDictionaryRecursive(InventoryItem item)
        {
            if (_NEWinventoryItemByIdDictionary.ContainsKey(item.ItemID) == true)
            {
                _NEWinventoryItemByIdDictionary.Remove(item.ItemID);
            }
            if (item is ContainerItem)
            {
                ContainerItem i = (ContainerItem)item;
                Container container = i.GetContainerUI();
                foreach (InventoryItem cItem in container.Contents)
                {
                    RemoveFromDictionaryRecursive(cItem);
                }
            }
        }
        #endregion

        #region Properties
        public int LocalX
        {
            get { return this._localPosX; }
            set
            {
                this._localPosX = value;
            }
        }

        public int LocalY
        {
            get { return this._localPosY; }
            set
            {
                this._localPosY = value;
            }
        }


        public Rectangle SpriteBounds
        {
            get { return this._spriteBounds; }
            set { this._spriteBounds = value; }
        }

        public Texture2D Texture
        {
            get { return this.ad; }
            set { this.ad = value; }
        }

        public bool IsInWorld
        {
            get { return this._inWorld; }
            set { this._inWorld = value; }
        }


        /// <summary>
        /// Setting more than one item widens the entity to the sprite width plus
        /// MULTIPLE_QUANTITY_SHIFT so the shifted back copy is covered. For example, a 16-pixel
        /// sprite becomes 21 wide.
        /// </summary>
        public int Amount
        {
            get { return this._amount; }
            set
            {
                this._amount = value;
                if (this._amount > 1)
                {
                    this._width = (this._spriteBounds.Width + MULTIPLE_QUANTITY_SHIFT);
                }
            }
        }

        public bool Stackable
        {
            get { return this._stackable; }
            set { this._stackable = value; }
        }

        public string Category
        {
            get { return this._category; }
            set { this._category = value; }
        }

        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public float Weight
        {
            get { return this._weight; }
            set { this._weight = value; }
        }
        public List<InventoryItem> SlottedItems
        {
            get { return this._slottedItems; }
            set { this._slottedItems = value; }
        }
        public int NumSlots
        {
            get { return this._numSlots; }
            set { this._numSlots = value; }
        }

        public InventoryItemType NewInventoryItemType
        {
            get { return this._newInventoryItemType; }
            set { this._newInventoryItemType = value; }
        }

        public int ItemID
        {
            get { return this._itemId; }
            set { this._itemId = value; }
        }

        public bool IsLocal
        {
            get { return this._isLocal; }
            set { this._isLocal = value; }
        }

        public bool IsFlippable
        {
            get { return this._isFlippable; }
            set { this._isFlippable = value; }
        }

        public bool DisplayHUDAmmo
        {
            get { return this._displayHUDAmmo; }
            set { this._displayHUDAmmo = value; }
        }

        public int AttachedBushID
        {
            get { return this._attachedBushID; }
            set { this._attachedBushID = value; }
        }


        public int AttachedTreeID
        {
            get { return this._attachedTreeID; }
            set { this._attachedTreeID = value; }
        }

        public MaterialType2 MaterialType
        {
            get { return this._materialType; }
            set { this._materialType = value; }
        }

        public bool Floating
        {
            get { return this._floating; }
            set { this._floating = value; }
        }



        /// <summary>
        /// Floating as 1 or 0 for the SQL insert statement.
        /// </summary>
        public int FloatingInt
        {
            get {
                if (_floating == true)
                {
                    return 1;
                }
                return 0;
            }
        }

        public string CustomName
        {
            get { return this._customName; }
            set { this._customName = value; }
        }

        public bool DisplayNameInInventory
        {
            get { return this._displayNameInInventory; }
            set { this._displayNameInInventory = value; }
        }

        public byte FuelValue
        {
            get { return this._fuelValue; }
            set { this._fuelValue = value; }
        }

        public bool Decays
        {
            get { return this._decays; }
            set { this._decays = value; }
        }
#endregion



    }
}
