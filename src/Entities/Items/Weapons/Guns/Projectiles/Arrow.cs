/*
 * Makes an ammo item fly as an arrow once _shot is set. Each update adds the velocity (and
 * gravity, if enabled) to the position, and turns the drawn rotation toward the flight direction
 * at a limited rate. It then walks every pixel crossed with a Bresenham line, to stop on a solid
 * tile or lodge in the first nearby mob whose bone or sprite pixel it touches. A colliding arrow
 * stops flying and only resumes once its tile becomes walkable; an unshot arrow uses the base Ammo
 * behaviour, and grabbing clears _shot. The flight state is saved to SQLite as Val 0 (not shot), 1
 * (flying) or 2 (colliding).
 */
using System;
using System.Collections.Generic;
using SpaceGame.Utils;
using Demina;
using SpaceGame.Entities;
using SpaceGame.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles {
    class Arrow : Ammo {
        /// <summary>
        /// Makes the first projectile step snap the displayed rotation to the flight rotation
        /// instead of turning toward it.
        /// </summary>
        public bool _firstUpdate = true;
        protected bool _noticesGravity;

        /// <summary>
        /// Floored position at the start of the current step, and the start of that step's
        /// Bresenham walk.
        /// </summary>
        protected int lastX;
        protected int lastY;

        /// <summary>
        /// Largest turn of the displayed rotation per second. At a 16 ms frame, the step is about
        /// 0.15.
        /// </summary>
        private static float ROTATION_PER_SECOND = 9.424778f;

        private ProjectileType _projectileType;

        private float _minDamage;
        private float _maxDamage;

        public bool _noCheckPhysics;

        /// <summary>
        /// When the pixel walk reaches this tile, the rest of that step's path is not checked.
        /// </summary>
        public IntPoint _ignoreTileLoc;

         public Arrow(string ammoTextureName) : base(ammoTextureName) {
         }

        public override void Update(GameTime gameTime, Map map) {
            if (_shot) {
                // Only a free, live arrow simulates flight. A colliding or attached arrow just
                // waits in place.
                if (!_isAttached && !_isColliding && !IsDead) { 
                    UpdateAsProjectile(gameTime, map);
                }
                else {
                    if (!_isAttached && _isColliding) {
                        IntPoint curTile = map.GetTileLocAtPoint(X, Y);
                        
                        // Stop colliding as we moved to a new tile
                        if (map.IsTileWalkable(curTile.X, curTile.Y)) {

                            // The tile the arrow hit has become walkable, so the arrow drops its
                            // velocity and collision flag and flies again from rest on the next
                            // update.
                            VelX = 0;
                            VelY = 0;

                            _isColliding = false;
                        }
                    }
                }
                // Position correction runs for every shot arrow, whether it is flying, stuck or
                // dead.
                UpdatePositionCorrection(gameTime);

                return;
            }
            base.Update(gameTime, map);
        }

        /// <summary>
        /// Val is 0 when not shot, 1 when flying and 2 when shot and colliding. Any exception,
        /// including one from a null CurChunk, is logged with the item name and swallowed, so the
        /// insert silently does not happen.
        /// </summary>
        public override void SerializeInsert(System.Data.SQLite.SQLiteConnection cn, int containerId, string tableName) {

            try {
                using (System.Data.SQLite.SQLiteCommand cmd = cn.CreateCommand()) {
                    Chunk curChunk = CurChunk;

                    int curVal = 0;

                    if (_shot && !_isColliding) {     
                        curVal = 1;          
                    }
                    else if (_shot && _isColliding) {
                        curVal = 2;
                    }

                    int dropped = 0;

                    if (_mobDropped) {
                        dropped = 1;
                    }

                    cmd.CommandText = "INSERT INTO " + tableName + " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Rotation, Val, Amount, Floating) VALUES (" +
                                     "@typeId, @dropped, @itemId, @worldId, @chunkId, @containerId, @lastX, @lastY, @lastVelX, @lastVelY, @lastLocalX, @lastLocalY, @rotation, @val, @amount, @floating);";
                    cmd.Parameters.AddWithValue("@typeId", (int)NewInventoryItemType);
                    cmd.Parameters.AddWithValue("@dropped", dropped);
                    cmd.Parameters.AddWithValue("@itemId", ItemID);
                    cmd.Parameters.AddWithValue("@worldId", curChunk.MapId);
                    cmd.Parameters.AddWithValue("@chunkId", curChunk.ChunkId);
                    cmd.Parameters.AddWithValue("@containerId", containerId);
                    cmd.Parameters.AddWithValue("@lastX", X);
                    cmd.Parameters.AddWithValue("@lastY", Y);
                    cmd.Parameters.AddWithValue("@lastVelX", VelX);
                    cmd.Parameters.AddWithValue("@lastVelY", VelY);
                    cmd.Parameters.AddWithValue("@lastLocalX", LocalX);
                    cmd.Parameters.AddWithValue("@lastLocalY", LocalY);
                    cmd.Parameters.AddWithValue("@rotation", _rotation);
                    cmd.Parameters.AddWithValue("@val", curVal);
                    cmd.Parameters.AddWithValue("@amount", Amount);
                    cmd.Parameters.AddWithValue("@floating", FloatingInt);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e) {
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Only position, rotation, Val and amount are rewritten, in the fixed inventoryItems
        /// table. Unlike SerializeInsert, exceptions are not caught here.
        /// </summary>
        public override void SerializeUpdate(System.Data.SQLite.SQLiteConnection cn) {
            using (System.Data.SQLite.SQLiteCommand cmd = cn.CreateCommand()) {
                Chunk curChunk = CurChunk;

                int curVal = 0;

                // An attached arrow is also colliding (both flags are set together on a mob hit),
                // so it saves as 2.
                if (_shot && !_isColliding && !_isAttached) {
                    curVal = 1;
                }
                else if (_shot && _isColliding) {
                    curVal = 2;
                }
                
                cmd.CommandText = "UPDATE inventoryItems SET LastX=@lastX" +
                                                          ", LastY=@lastY" +
                                                          ", Rotation=@rotation" + 
                                                          ", Val=@val" + 
                                                          ", Amount=@amount" + 
                                                          " WHERE ItemID=@itemId;";
                cmd.Parameters.AddWithValue("@lastX", X);
                cmd.Parameters.AddWithValue("@lastY", Y);
                cmd.Parameters.AddWithValue("@rotation", _rotation);
                cmd.Parameters.AddWithValue("@val", curVal);
                cmd.Parameters.AddWithValue("@amount", Amount);
                cmd.Parameters.AddWithValue("@itemId", ItemID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs one flight step. Velocity is added once per update, not scaled by elapsed time, and
        /// gravity adds 0.2 to vertical velocity each step.
        /// </summary>
        public void UpdateAsProjectile(GameTime gameTime, Map map) {
            //Track the last position and figure out if we hit anything while performing movement
            Vector2 lastPos = new Vector2(X, Y);

            lastX = (int)Math.Floor(X);
            lastY = (int)Math.Floor(Y);

            if (_noticesGravity) {
                _vel.Y += 0.2f;
            }

            _pos += _vel;

            // The rotation depends only on the direction of the velocity, not on its speed.
            _rotation = -(float)Math.Atan2(_vel.X, _vel.Y) - 1.5707f;

            if (_firstUpdate) {
                _displayRot = _rotation;
                _firstUpdate = false;
            }
            else {
                // If the remaining angle to the flight rotation is larger than this frame's turn
                // allowance, the displayed rotation moves by the allowance. Otherwise it snaps to
                // the flight rotation. A negative difference turns by adding.
                float dif = ((float)gameTime.ElapsedGameTime.Milliseconds / 1000f) * ROTATION_PER_SECOND;

                float diff = GeomUtils.diffAngleDeg(_displayRot, _rotation);

                if (Math.Abs(diff) > dif) {
                    if (diff < 0) //he's going clockwise
                    {
                        _displayRot += dif;
                    }
                    else {
                        _displayRot -= dif;
                    }
                }
                else {
                    _displayRot = _rotation;
                }
            }


            // Walks from the floored old position to the truncated new one, so every pixel crossed
            // is tested and a fast arrow cannot pass through a thin tile or mob.
            List<IntPoint> lineIterPoints = GeomUtils.bresenham2d(lastX, lastY, (int)X, (int)Y);

            foreach (IntPoint point in lineIterPoints) {

                //Check for the world bounds
                if (point.Y < (map.GetWorldBounds().Y) || point.Y > map.GetWorldBounds().Height) {
                    // Leaving the world's vertical bounds marks the arrow dead. The current point
                    // is still checked, and the method returns at the end of this iteration.
                    IsDead = true;
                }

                // A hit registered on an earlier point ends the walk here. This check runs before
                // the tile test, so after a ground hit the same point still checks mobs.
                if (_isColliding || _isAttached || _ignoreGravityThisUpdate) {
                    break;
                }

                IntPoint tileLoc = map.GetTileLocAtPoint(point.X, point.Y);

                if (_ignoreTileLoc != null) {
                    if (_ignoreTileLoc.X == tileLoc.X && _ignoreTileLoc.Y == tileLoc.Y) {
                        break;
                    }
                }

                // A solid tile makes hitGround set the collision flag, but mobs at this same point
                // are still tested below.
                if (!map.IsTileWalkable(tileLoc.X, tileLoc.Y)) {
                    //Register a ground hit
                    hitGround();
                }

                Vector2 collisionLoc = new Vector2(point.X, point.Y);

                // Only mobs in the current chunk's NearbyMobs list are tested, and dying or dead
                // ones are skipped.
                if (CurChunk != null && !_ignoreGravityThisUpdate) {
                    foreach (LivingEntity le in CurChunk.NearbyMobs) {

                        if (!le.Dying && !le.IsDead) {
                            if (le is RiggedEntity) {
                                RiggedEntity re = (RiggedEntity)le;

                                // The rough radius check is a cheap filter run before the exact
                                // bone lookup. A rigged mob without a bone at this point is passed
                                // over.
                                if (!re.IsWithinRoughBoundingRadius(collisionLoc)) {
                                    continue;
                                }

                                //ACCURATE DETECTION
                                Bone bone = re.GetBoneAtPoint(new Vector2(point.X, point.Y));
                                if (bone == null) {
                                    continue;
                                }

                                // The arrow attaches to the struck bone, and the mob receives the
                                // owner, the arrow and the exact impact point.
                                re.AttachDynamicEntityToBone(this, bone);
                                re.DamagedByArrow(Owner, this, point);

                                _isColliding = true;
                                _isAttached = true;


                                // Returning here skips the Moved call at the end of the step,
                                // unlike a sprite hit.
                                return;
                            }



                            // Rigged mobs always continue or return above, so only non-rigged
                            // sprite mobs reach this per-pixel test.
                            if (le is SpriteAnimatedDynamicEntity) {

                                if (le.IsWithinRoughBoundingRadius(collisionLoc)) {
                                    SpriteAnimatedDynamicEntity sa = (SpriteAnimatedDynamicEntity)le;

                                    //ACCURATE DETECTION
                                    if (sa.IsPointColliding(point.X, point.Y)) {
         

                                        sa.AttachDynamicEntity(this);

                                        // The break leaves the mob loop only. The next path point
                                        // then breaks on _isColliding, and Moved still runs
                                        // afterwards.
                                        le.DamagedByArrow(Owner, this, point);
                                        _isColliding = true;
                                        _isAttached = true;

                                        //Stop processing the nearby mobs
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (IsDead) {
                    return;
                }
            }

            //Figure out if we moved that tick
            Vector2 nowPos = new Vector2(X, Y);

            // Moved is only reported when the position actually changed during this step.
            if (lastPos.X != nowPos.X || lastPos.Y != nowPos.Y) {
                Moved(map, true);
            }
        }


        /// <summary>
        /// Rotates the mouse point around Pos by the negative rotation, into the arrow's unrotated
        /// frame. A shot arrow is drawn around an origin at half its height, so its Y is shifted to
        /// match. The point counts as a hit only if it falls inside the sprite rectangle on a texel
        /// with non-zero alpha.
        /// </summary>
        public override bool IsAtPointInWorld(Map map, Vector2 mouseGlobalPoint) {
            Vector2 wPoint = GeomUtils.rotatePoint(mouseGlobalPoint, Pos, -_rotation);

            if (_shot) {
                //move the orgin down from the arrow head
                wPoint.Y += (Height / 2);
            }


            if (wPoint.X > X && wPoint.X < (X + Width)) {
                if (wPoint.Y > Y && wPoint.Y < (Y + Height)) {
                    //Figure out the offset from the player field origin
                    float mpX = wPoint.X - map._screenGameFieldPosition.X;
                    float mpY = wPoint.Y - map._screenGameFieldPosition.Y;

                    //Calc the entity pos origin
                    float offsetX = X - map._screenGameFieldPosition.X;
                    float offsetY = Y - map._screenGameFieldPosition.Y;

                    int dx = (int)Math.Floor(mpX - offsetX);
                    int dy = (int)Math.Floor(mpY - offsetY);


                    //Optimized actual receiving of the data directly from the texture
                    uint[] data = new uint[1];
                    // Reads a single texel at the offset into the sprite's rectangle on the sheet.
                    Texture.GetData(0, new Rectangle(_spriteBounds.X + dx, _spriteBounds.Y + dy, 1, 1), data, 0, 1);
                    // Unpacks the packed value with red in the lowest byte and alpha in the
                    // highest.
                    Color c = new Color((data[0] & 0x000000FF) >> 0,
                                    (data[0] & 0x0000FF00) >> 8,
                                    (data[0] & 0x00FF0000) >> 16,
                                    (data[0] & 0xFF000000) >> 24);


                    //Verify that it did have some kind of data
                    if (c.A > 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A shot arrow is drawn at DisplayPos with the map's loop offset, rotated by _displayRot
        /// around the middle of its left edge. A dead arrow that is neither colliding nor attached
        /// is not drawn at all.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition) {
            if (_shot) {
                if (!this.IsDead && !_isColliding && !_isAttached) {
                    if (ad != null) {
                        float offsetX = _map.DetermineEntityLoopOffsetX(this);

                        spriteBatch.Draw(ad, new Vector2((int)Math.Floor(offsetX + DisplayPos.X - screenGameFieldPosition.X), (int)Math.Floor(DisplayPos.Y - screenGameFieldPosition.Y)), new Rectangle((int)_spriteBounds.X, (int)_spriteBounds.Y, (int)_spriteBounds.Width, (int)_spriteBounds.Height), Color.White, _displayRot, new Vector2(0, Height / 2), new Vector2(1, 1), SpriteEffects.None, 0f);
                    }
                }
                else if (_isColliding || _isAttached) {

                    if (ad != null) {
                        float offsetX = _map.DetermineEntityLoopOffsetX(this);

                        spriteBatch.Draw(ad, new Vector2((int)Math.Floor(offsetX + DisplayPos.X - screenGameFieldPosition.X), (int)Math.Floor(DisplayPos.Y - screenGameFieldPosition.Y)), new Rectangle((int)_spriteBounds.X, (int)this._spriteBounds.Y, (int)_spriteBounds.Width, (int)_spriteBounds.Height), Color.White, _displayRot, new Vector2(0, Height / 2), new Vector2(1, 1), SpriteEffects.None, 0f);
                    }
                }

                return;
            }

            base.Draw(spriteBatch, screenGameFieldPosition);
        }

        /// <summary>
        /// Grabbing turns the arrow back into a plain item with no rotation and returns its centre
        /// as the grab point. The mouse arguments are not used.
        /// </summary>
        public override Vector2 Grabbed(float globalMouseX, float globalMouseY, Vector2 originLocalGrabPosition) {
            _shot = false;
            _rotation = 0;

            return new Vector2(Width / 2, Height / 2);              
        }

        /// <summary>
        /// Virtual, so a subclass can replace the ground impact. The base version marks the arrow
        /// as colliding and plays the impact sound at its centre.
        /// </summary>
        protected virtual void hitGround() {
            _isColliding = true;

            AudioHandler.PlayPositionalSoundFX("ImpactArrow", CurGlobalCenter);
        }


        public ProjectileType ProjectileType {
            set { _projectileType = value; }
            get { return _projectileType; }
        }

        public float MinDamage {
            get { return _minDamage; }
            set { _minDamage = value; }
        }

        public float MaxDamage {
            get { return _maxDamage; }
            set { _maxDamage = value; }
        }
    }
}
