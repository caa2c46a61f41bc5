/*
 * A held, stackable item that stands for a stack of one kind of tile; its TileData decides the
 * name, texture, sprite bounds and placement rules. While the local player holds it, primary input
 * places foreground tiles (or background ones when the tile data says so) and secondary input
 * places background tiles at the tile under the mouse. Each placement spends one unit from Amount.
 * DrawEffect previews the target tile with a hologram and a beam, tinted by CanPlaceTile, while
 * Update pulses the beam width. Rotation and flip state go with the item into drawing, tile
 * placement and the row that SerializeInsert writes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using SpaceGame.Containers;
using SpaceGame.Effects.AnimatedSpriteFX;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items {
    /// <summary>
    /// Most members read _tileData without a null check, so an instance built with the
    /// parameterless constructor needs SetTileData or SetTileDataByID before it is drawn, used or
    /// saved.
    /// </summary>
    class BlockItem : HeldItem {
        /// <summary>
        /// Shared by all instances and loaded only by the first tile-data constructor that finds it
        /// null. Every BlockItem's placement preview draws from this one texture, using its own
        /// tile's SpriteBounds[0].
        /// </summary>
        private static Texture2D _tileTexture;
        /// <summary>
        /// Triangle sprite that DrawHoloBeam stretches into the beam's glow cones; also loaded once
        /// and shared.
        /// </summary>
        private static Texture2D _whiteTriangle;
        private Entities.Items.Armor.TileData _tileData;
        /// <summary>
        /// SerializeInsert only writes this to the database, as Val2; placement decisions read
        /// _tileData.IsBackground instead.
        /// </summary>
        public bool _isBackground;
        /// <summary>
        /// Mirrors the sprite horizontally in every draw and is passed along with each placed tile.
        /// </summary>
        public bool _tileFlipped;
        
        /// <summary>
        /// Quarter-turn index 0–3, stored with the item and passed to the map on placement; set it
        /// through SetRotByte so _rotRad stays in step.
        /// </summary>
        private byte _rotByte;
        /// <summary>
        /// Draw rotation in radians, derived from _rotByte.
        /// </summary>
        private float _rotRad;

        // laser
        private bool _bounce = false;
        /// <summary>
        /// Hologram overlay and its additive glow for the preview tile; both are advanced in Update
        /// and drawn in DrawEffect.
        /// </summary>
        SpriteFX_TileHologram _tileHoloEffect = new SpriteFX_TileHologram();
        SpriteFX_TileHologramGlow _tileHoloGlowEffect = new SpriteFX_TileHologramGlow();
        /// <summary>
        /// Width of the beam's centre in pixels. Update swings it between 0 and 32, with _bounce
        /// giving the direction, and DrawHoloBeam gives the side glow the remaining 32 minus this
        /// width.
        /// </summary>
        private float _primaryLaserWidth = 32;

        /// <summary>
        /// The base constructor loads texture and bounds, then SetTileData assigns them again
        /// together with name, size and corners.
        /// </summary>
        public BlockItem(Entities.Items.Armor.TileData tileData)
            : base(0, 0, ContentHandler.GetTexture(tileData.TexturePath), ContentHandler.GetCompiledRectangle(tileData.TextureMapPath, tileData.ItemTextureName)) {
            Category = "materials";
            Stackable = true;
            SetTileData(tileData);

            Name = tileData.Name;

            this.Description = "A building block.";
            this.NewInventoryItemType = InventoryItemType.BLOCK_ITEM;

            // Overwrites the earlier category, so items built here end up with "Block".
            this.Category = "Block";

            // The shared static textures are loaded only here; the parameterless constructor never
            // loads them.
            if (_tileTexture == null) {
                _tileTexture = ContentHandler.GetTexture(this._tileData.TexturePath);
            }

            if (_whiteTriangle == null) {
                _whiteTriangle = ContentHandler.GetTexture("Sprites/whiteTriangle");
            }
        }

        /// <summary>
        /// Leaves texture, bounds and _tileData unset until SetTileData or SetTileDataByID runs.
        /// </summary>
        public BlockItem()
            : base(0, 0, null, Rectangle.Empty) {
            Category = "materials";
            Stackable = true;

            this.Description = "A building block.";
            this.NewInventoryItemType = InventoryItemType.BLOCK_ITEM;

            this.Category = "Block";
        }

        protected override void LoadAnimations() {
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_default"));
        }

        /// <summary>
        /// Looks the tile up in config by ID and applies it through SetTileData.
        /// </summary>
        public void SetTileDataByID(int tileId) {
            Entities.Items.Armor.TileData tileData = Config.GetTileConfigData(tileId);
            this.SetTileData(tileData);
        }

        /// <summary>
        /// Replaces the item's look and size with the tile's: its name, its texture and the named
        /// rectangle from its texture map.
        /// </summary>
        public void SetTileData(Entities.Items.Armor.TileData tileData) {
            _tileData = tileData;
            Name = tileData.Name;
            Texture = ContentHandler.GetTexture(tileData.TexturePath);
            SpriteBounds = ContentHandler.GetCompiledRectangle(tileData.TextureMapPath, tileData.ItemTextureName);
            Width = SpriteBounds.Width;
            Height = SpriteBounds.Height;

            // Tiles that can't be picked up and are exactly 32x32 shrink to 28x28; a 16x32 tile,
            // or any tile that can be picked up, keeps its sprite bounds.
            if (Width == 32 && Height == 32 && !_tileData.CanPickUp) {
                Width = 28;
                Height = 28;
            }

            // Runs after Width and Height are final, so the corners match a possibly shrunk size.
            this.findCorners();
        }

        /// <summary>
        /// Writes one row for this stack into the given table, taking world and chunk IDs from the
        /// current chunk. A missing chunk or any database error is logged and swallowed rather than
        /// thrown.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, int containerId, string tableName) {
            try {
                using (var cmd = cn.CreateCommand()) {
                    var curChunk = CurChunk;

                    // The three flags are stored as 0 or 1 integers.
                    var back = 0;
                    if(_isBackground) {
                        back = 1;
                    }

                    var flipped = 0;
                    if(_tileFlipped) {
                        flipped = 1;
                    }

                    var mobDropped = 0;
                    if(_mobDropped) {
                        mobDropped = 1;
                    }

                    // Values are bound as named parameters; only the table name is concatenated
                    // into the SQL. The tile ID goes to Val, the background flag to Val2 and the
                    // quarter-turn index to RotByte.
                    cmd.CommandText = "INSERT INTO " + tableName

                                    + " (InventoryItemTypeID"
                                    + ", InventoryItemType"

                                    + ", ItemID"
                                    + ", WorldId"
                                    + ", ChunkId"
                                    + ", ContainerId"
                                    + ", LastX"
                                    + ", LastY"
                                    + ", LastVelX"
                                    + ", LastVelY"
                                    + ", LastLocalX"
                                    + ", LastLocalY"
                                    + ", Val"
                                    + ", Val2"
                                    + ", Flipped"
                                    + ", RotByte"

                                    + ", Amount"
                                    + ", Floating) "

                                    + "VALUES ("
                                    + "@inventoryItemTypeId"
                                    + ", @mobDropped"
                                    + ", @itemId"
                                    + ", @worldId"
                                    + ", @chunkId"
                                    + ", @containerId"
                                    + ", @lastX"
                                    + ", @lastY"
                                    + ", @lastVelX"
                                    + ", @lastVelY"
                                    + ", @lastLocalX"
                                    + ", @lastLocalY"
                                    + ", @val"
                                    + ", @back"
                                    + ", @flipped"
                                    + ", @rotByte"

                                    + ", @amount"
                                    + ", @floating"
                                    + ");";
                    cmd.Parameters.AddWithValue("@inventoryItemTypeId", (int)NewInventoryItemType);
                    cmd.Parameters.AddWithValue("@mobDropped", mobDropped);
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
                    cmd.Parameters.AddWithValue("@val", _tileData.ID);
                    cmd.Parameters.AddWithValue("@back", back);
                    cmd.Parameters.AddWithValue("@flipped", flipped);
                    cmd.Parameters.AddWithValue("@rotByte", _rotByte);
                    cmd.Parameters.AddWithValue("@amount", Amount);
                    cmd.Parameters.AddWithValue("@floating", FloatingInt);
                    cmd.ExecuteNonQuery();
                }
            }
            catch(Exception ex) {
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Does not call the base implementation, so equipping a block runs no base logic.
        /// </summary>
        public override void Equipped(PlayerEntity playerEntity) {
        }

        /// <summary>
        /// Only background tiles act on press. One is placed at once with replace on, so it may
        /// overwrite an existing background tile; foreground placement happens in
        /// PrimaryAttackUpdate.
        /// </summary>
        public override void PrimaryAttackStart(PlayerEntity playerEntity) {
            base.PrimaryAttackStart(playerEntity);

            if (_tileData.IsBackground) {
                IntPoint tilePos;
                // Mouse coordinates are relative to the screen; adding the game field's screen
                // position gives world pixels, which the map turns into a tile index.
                tilePos = SpaceGame._playerEntity._map.GetTileLocAtPoint(SpaceGame._playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X,
                                                                        SpaceGame._playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);

                PlaceTileBackground(playerEntity._map, tilePos.X, tilePos.Y, _tileData.ID, _tileData, true, true);
            }
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {
            // Only the local player's input places tiles; a remote player holding a block does
            // nothing here.
            if (playerEntity != SpaceGame._playerEntity) {
                return;
            }
            base.PrimaryAttackUpdate(gameTime, playerEntity);

            var tilePos = playerEntity._map.GetTileLocAtPoint(playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X,
                                                                    playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);

            // Repeats on every update while the button is held. Background placement uses replace
            // off, so dragging only fills empty background cells, and foreground placement relies
            // on CanPlaceTile to skip filled cells.
            if (_tileData.IsBackground) {
                PlaceTileBackground(playerEntity._map, tilePos.X, tilePos.Y, _tileData.ID, _tileData, false, true);

            }
            else {
                PlaceTileForeground(playerEntity._map, tilePos.X, tilePos.Y, _tileData.ID, _tileData, true);
            }
        }

        /// <summary>
        /// Returns true only when the tile centre is within the player's grab range, the map
        /// reports the cell unoccupied and without a tile, and no nearby item, mob or player
        /// overlaps the cell. It returns at the first failed check.
        /// </summary>
        private bool CanPlaceTile(Map map, PlayerEntity playerEntity, int tileX, int tileY) {
            // Range is measured from the player's centre to the tile centre; for example, tile
            // (3,5) is tested at (3*TILE_WIDTH+16, 5*TILE_HEIGHT+16).
            if (!GeomUtils.isWithin(playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y, tileX * Map.TILE_WIDTH + 16, tileY * Map.TILE_HEIGHT + 16, playerEntity.GrabRange)) {
                return false;
            }
            if (map.IsTileOccupied(tileX, tileY)) {
                return false;
            }
            if (map.GetTileUnsafe(tileX, tileY) != null) {
                return false;
            }

            // The overlap test uses a fixed 32x32 box at the tile's top-left pixel.
            IntPoint tilePos = new IntPoint(tileX * Map.TILE_WIDTH, tileY * Map.TILE_HEIGHT);
            Rectangle tileBounds = new Rectangle(tilePos.X, tilePos.Y, 32, 32);
            Chunk curChunk = map.GetChunkAtTile(tileX, tileY);
            List<InventoryItem> nearbyItems = curChunk.NearbyItems;
            foreach (InventoryItem item in nearbyItems) {
                // Math.Floor, unlike an int cast, keeps negative positions on the correct pixel:
                // -0.5 becomes -1 instead of 0.
                Rectangle itemBounds = new Rectangle((int)Math.Floor(item.X), (int)Math.Floor(item.Y), item.Width, item.Height);
                if (itemBounds.Intersects(tileBounds)) {
                    return false;
                }
            }
            // Mobs come from the local player's current chunk, while items come from the chunk
            // that contains the target tile.
            List<LivingEntity> nearbyMobs = SpaceGame._playerEntity.CurChunk.NearbyMobs;
            foreach (LivingEntity mob in nearbyMobs) {
                Rectangle mobBounds = new Rectangle((int)Math.Floor(mob.X), (int)Math.Floor(mob.Y), mob.Width, mob.Height);
                if (mobBounds.Intersects(tileBounds)) {
                    return false;
                }
            }
            // Every player on the map is checked, including the one placing, so nobody can place a
            // block inside themselves.
            List<PlayerEntity> players = map.Players;
            foreach (PlayerEntity player in players) {
                Rectangle mobBounds = new Rectangle((int)Math.Floor(player.X), (int)Math.Floor(player.Y), player.Width, player.Height);
                if (mobBounds.Intersects(tileBounds)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks in order that the stack is not empty, that the cell is placeable for
        /// _curPlayerEntity and that no item is grabbed on the cursor. Only then is the tile
        /// written and one unit spent.
        /// </summary>
        virtual protected bool PlaceTileForeground(Map map, int x, int y, int val, Entities.Items.Armor.TileData tileData, bool sendUpdate) {
            if (Amount <= 0) {
                return false;
            }

            if (!CanPlaceTile(map, _curPlayerEntity, x, y)) {
                return false;
            }

            if (GameInput.GetGrabbedItem() != null) {
                return false;
            }

            // Writes the tile to the local player's map with the item's flip and rotation;
            // sendUpdate is passed through to the map.
            SpaceGame._playerEntity._map.SetTileByID(x, y, val, _tileFlipped, _rotByte, sendUpdate);

            ParticleEffect particleEffect = null;

            // The ID is cast through byte, so only its low eight bits pick the placement particle,
            // and only dirt and stone have one.
            TileType tileType = (TileType)(byte)val;
            switch (tileType) {
                case TileType.TILE_DIRT:
                    particleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/place_dirt");
                    break;
                case TileType.TILE_STONE:
                    particleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/place_stone");
                    break;
                default:
                    break;
            }

            if (particleEffect != null) {
                // Particles start at the tile's centre in world pixels.
                particleEffect.Trigger(new Vector2(x * Map.TILE_WIDTH + (Map.TILE_WIDTH / 2),
                                                   y * Map.TILE_HEIGHT + (Map.TILE_HEIGHT / 2)));
            }

            // When the last unit is used, the item removes itself from its container.
            Amount--;
            if (Amount <= 0) {
                getContainer().RemoveItem(this);
            }

            return true;
        }

        public override void SecondaryAttackStart(PlayerEntity playerEntity) {
            base.SecondaryAttackStart(playerEntity);

            if (_tileData.IsBackground) {
                IntPoint tilePos;
                tilePos = playerEntity._map.GetTileLocAtPoint(playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X,
                                                                        playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);

                PlaceTileBackground(playerEntity._map, tilePos.X, tilePos.Y, _tileData.ID, _tileData, true, true);
            }
        }

        public override void SecondaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {
            if (playerEntity != SpaceGame._playerEntity) {
                return;
            }
            base.SecondaryAttackUpdate(gameTime, playerEntity);

            IntPoint tilePos = playerEntity._map.GetTileLocAtPoint(playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X,
                                                                        playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);
            PlaceTileBackground(playerEntity._map, tilePos.X, tilePos.Y, _tileData.ID, _tileData, false, true);
        }

        /// <summary>
        /// With replace on, the cell is overwritten whatever it holds; with replace off, only an
        /// empty background cell is filled. Each placement spends one unit, and a stack that
        /// reaches exactly 0 is removed from the local player's inventory.
        /// </summary>
        virtual protected bool PlaceTileBackground(Map map, int x, int y, int val, Entities.Items.Armor.TileData tileData, bool replace, bool sendUpdate) {
            if(GameInput.GetGrabbedItem() != null) {
                return false;
            }

            if (replace || map.GetModifiableBackgroundTileUnsafe(x, y) == null) {
                SpaceGame._playerEntity._map.SetModifiableBackgroundTileByID(x, y, val, _tileFlipped, _rotByte, sendUpdate);
                Amount--;
                if (Amount == 0) {
                    SpaceGame._playerEntity.GetInventory().RemoveItem(this);
                }
            }

            return false;
        }

        /// <summary>
        /// Advances the hologram effects and moves the beam width at 35 pixels per second,
        /// reversing at 0 and 32. A 16 ms frame changes it by 0.016 × 35 = 0.56 px, so one full
        /// sweep takes about 0.91 s.
        /// </summary>
        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity) {
            base.Update(gameTime, map, playerEntity);

            _tileHoloEffect.Update(gameTime);
            _tileHoloGlowEffect.Update(gameTime);

            if(_bounce) {
                _primaryLaserWidth += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * 35.0f;
                // Clamping at the ends keeps the width within 0–32, so DrawHoloBeam's side width
                // of 32 minus this width never goes negative.
                if(_primaryLaserWidth > 32) {
                    _primaryLaserWidth = 32;
                    _bounce = false;
                }
            }
            else {
                _primaryLaserWidth -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * 35.0f;
                if(_primaryLaserWidth < 0) {
                    _primaryLaserWidth = 0;
                    _bounce = true;
                }
            }
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch) {
            // Retrieve the current position and rotation from the bone.
            int boneIndex = _holdAnimationPlayer.GetBoneTransformIndex("frontHand");
            // Draws the held tile at the hold animation's front-hand bone, using the bone's
            // rotation minus 1.5 radians and a pivot of (16, 12) inside the sprite.
            BoneTransformation boneTransform = _holdAnimationPlayer.BoneTransformations[boneIndex];

            spriteBatch.Draw(Texture, new Vector2(boneTransform.Position.X, boneTransform.Position.Y), _spriteBounds, Color.White, boneTransform.Rotation - 1.5f, new Vector2(16, 12), new Vector2(1, 1), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the placement preview: beam, tile sprite with hologram, then additive glow. It
        /// begins and ends its own sprite batches, so no batch may be open when these Begin calls
        /// run, since XNA throws on a nested Begin.
        /// </summary>
        public override void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity) {
            base.DrawEffect(spriteBatch, screenGameFieldPosition, playerEntity);
            // Hidden while an item is grabbed on the cursor, matching the placement guards.
            if (GameInput.GetGrabbedItem() != null) {
                return;
            }

            IntPoint mouseTileLoc = playerEntity._map.GetTileLocAtPoint(playerEntity._map._screenGameFieldPosition.X + GameInput._currentMouseState.X,
                                                                        playerEntity._map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);
            Vector2 tileStart = new Vector2(mouseTileLoc.X * Map.TILE_WIDTH, mouseTileLoc.Y * Map.TILE_HEIGHT);
            Color color;
            // Cyan when CanPlaceTile passes for this cell and red otherwise; the same colour tints
            // the beam, hologram and glow.
            if(CanPlaceTile(playerEntity._map, playerEntity, mouseTileLoc.X, mouseTileLoc.Y)) {
                color = Color.Cyan;
            }
            else {
                color = Color.Red;
            }
            DrawHoloBeam(spriteBatch, screenGameFieldPosition, playerEntity, tileStart, color);

            SpriteEffects effects = SpriteEffects.None;
            if (_tileFlipped)
                effects = SpriteEffects.FlipHorizontally;
            spriteBatch.Begin();
            // tileStart is in world pixels, and subtracting the field position gives screen
            // pixels. Adding (16,16) to the position and using it as the origin rotates the tile
            // about its centre.
            spriteBatch.Draw(_tileTexture, tileStart + new Vector2(16, 16) - screenGameFieldPosition, _tileData.SpriteBounds[0], Color.White, _rotRad, new Vector2(16, 16), 1f, effects, 0);
            _tileHoloEffect.Draw(spriteBatch, tileStart + new Vector2(16, 16), screenGameFieldPosition, 1, color);
            spriteBatch.End();

            // The glow gets its own additive batch so it brightens the tile beneath it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            _tileHoloGlowEffect.Draw(spriteBatch, tileStart + new Vector2(16, 16), screenGameFieldPosition, 1, color);
            spriteBatch.End();
        }

        /// <summary>
        /// Builds the beam from the laser's world position to the target tile's centre. Two
        /// stretched triangles form the centre and side glows, and four thin lines outline them.
        /// </summary>
        private void DrawHoloBeam(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity, Vector2 tileStart, Color color) {
            if (GameInput.GetGrabbedItem() != null) {
                return;
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            // Despite its name, this is the target tile's centre, not the raw mouse position.
            Vector2 mouse = new Vector2(tileStart.X + 16, tileStart.Y + 16);

            float dist = GeomUtils.distance(playerEntity._curLaserGlobalPos.X, playerEntity._curLaserGlobalPos.Y,
                                            mouse.X, mouse.Y);
            float angle = GeomUtils.getAimAngleRad(playerEntity._curLaserGlobalPos.X, playerEntity._curLaserGlobalPos.Y,
                                                   mouse.X, mouse.Y);
            // Unit vector perpendicular to the beam, used to spread the end points across the
            // tile.
            float perpAngle = angle + (float)(Math.PI / 2);
            Vector2 perp = GeomUtils.angleRadToVector(perpAngle);

            float centerWidth = _primaryLaserWidth;
            float sideWidth = 32 - _primaryLaserWidth;

            // Calculating Points
            float centerOffset = _primaryLaserWidth/2;
            // The centre and side offsets add up to 16, half of the 32-pixel span. With width 20,
            // centreOffset is 10 and sideOffset 6, so the side lines sit inside the centre ones;
            // with width 8 the values become 4 and 12 and the order flips.
            float sideOffset = 16 - centerOffset;

            Vector2 centerTop = mouse + (perp * centerOffset);
            Vector2 centerBottom = mouse - (perp * centerOffset);
            Vector2 sideTop = mouse + (perp * sideOffset);
            // Each glow triangle is pinned at its top middle to the laser's screen position,
            // turned by the beam angle plus pi, and scaled so its height equals the distance to
            // the tile. The centre triangle is centreWidth wide and the side one 32 minus that.
            Vector2 sideBottom = mouse - (perp * sideOffset);

            // center glow
            spriteBatch.Draw(_whiteTriangle, 
                             playerEntity._curLaserGlobalPos - screenGameFieldPosition,
                             _whiteTriangle.Bounds,
                             color * 0.25f, 
                             angle + (float)Math.PI,
                             new Vector2(_whiteTriangle.Width / 2, 0),
                             new Vector2(centerWidth / _whiteTriangle.Width, dist / _whiteTriangle.Height),
                             SpriteEffects.None,
                             0);

            // side glows
            spriteBatch.Draw(_whiteTriangle, 
                             playerEntity._curLaserGlobalPos - screenGameFieldPosition,
                             _whiteTriangle.Bounds,
                             color * 0.25f, 
                             angle + (float)Math.PI,
                             new Vector2(_whiteTriangle.Width / 2, 0),
                             new Vector2(sideWidth / _whiteTriangle.Width, dist / _whiteTriangle.Height),
                             SpriteEffects.None,
                             0);

            // Actual stroked line
            Graphics.DrawLaser(spriteBatch,
                               screenGameFieldPosition,
                               playerEntity._curLaserGlobalPos,
                               centerTop,
                               color * 0.75f,
                               0.5f);

            // All four strokes start at the laser origin and end at points on either side of the
            // tile centre, so the beam narrows toward the origin.
            Graphics.DrawLaser(spriteBatch,
                               screenGameFieldPosition,
                               playerEntity._curLaserGlobalPos,
                               centerBottom,
                               color * 0.75f,
                               0.5f);

            Graphics.DrawLaser(spriteBatch,
                               screenGameFieldPosition,
                               playerEntity._curLaserGlobalPos,
                               sideTop,
                               color * 0.75f,
                               0.5f);

            Graphics.DrawLaser(spriteBatch,
                               screenGameFieldPosition,
                               playerEntity._curLaserGlobalPos,
                               sideBottom,
                               color * 0.75f,
                               0.5f);

            // Ends the additive batch this method began.
            spriteBatch.End();
        }

        /// <summary>
        /// Container draw. Sprites are positioned by their centre, so rotation and the 0.8 scale
        /// for tiles that can't be picked up pivot in place. Any amount other than 1 adds a
        /// light-grey copy shifted by MULTIPLE_QUANTITY_SHIFT and shows the count in cyan below the
        /// sprite.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Container container) {
            Vector2 origin = new Vector2(Width / 2, Height / 2);
            float scale = 0.8f;
            if (_tileData.CanPickUp) {
                scale = 1;
            }

            SpriteEffects effects = SpriteEffects.None;
            if (_tileFlipped)
                effects = SpriteEffects.FlipHorizontally;

            if (_amount == 1) {
                spriteBatch.Draw(Texture, new Vector2(_localPosX + container.X + origin.X, _localPosY + container.Y + origin.Y), _spriteBounds, Color.White, _rotRad, origin, scale, effects, 0);
            }
            else {
                spriteBatch.Draw(Texture, new Vector2(_localPosX + container.X + MULTIPLE_QUANTITY_SHIFT + origin.X, _localPosY + container.Y + origin.Y), _spriteBounds, Color.LightGray, _rotRad, origin, scale, effects, 0);
                spriteBatch.Draw(Texture, new Vector2(_localPosX + container.X + origin.X, _localPosY + container.Y + origin.Y), _spriteBounds, Color.White, _rotRad, origin, scale, effects, 0);
                Graphics.DrawStrokedString(spriteBatch, "" + Amount, new Vector2((int)(_localPosX + container.X), (int)(_localPosY + container.Y + _spriteBounds.Height)), Color.Cyan);
            }
        }

        /// <summary>
        /// Draws a single sprite tinted with the given colour, with no stack copy and no count.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Container container, Color color) {
            Vector2 origin = new Vector2(Width / 2, Height / 2);
            SpriteEffects effects = SpriteEffects.None;
            if (_tileFlipped)
                effects = SpriteEffects.FlipHorizontally;
            float scale = 0.8f;
            if(_tileData.CanPickUp) {
                scale = 1;
            }

            spriteBatch.Draw(Texture, new Vector2(_localPosX + container.X + origin.X, _localPosY + container.Y + origin.Y), _spriteBounds, color, _rotRad, origin, scale, effects, 0);
        }

        /// <summary>
        /// World draw: the map's horizontal loop offset for this entity is added to the display
        /// position before converting to screen pixels.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition) {
            Vector2 origin = new Vector2(Width / 2, Height / 2);
            float loopShiftX = _map.DetermineEntityLoopOffsetX(this);
            SpriteEffects effects = SpriteEffects.None;
            if (_tileFlipped)
                effects = SpriteEffects.FlipHorizontally;
            float scale = 0.8f;
            if(_tileData.CanPickUp) {
                scale = 1;
            }

            if (_amount == 1) {
                spriteBatch.Draw(Texture, new Vector2(loopShiftX + DisplayPos.X - screenGameFieldPosition.X + origin.X, DisplayPos.Y - screenGameFieldPosition.Y + origin.Y), _spriteBounds, Color.White, _rotRad, origin, scale, effects, 0);
            }
            else {
                spriteBatch.Draw(Texture, new Vector2(loopShiftX + DisplayPos.X - screenGameFieldPosition.X + MULTIPLE_QUANTITY_SHIFT + origin.X, DisplayPos.Y - screenGameFieldPosition.Y + origin.Y), _spriteBounds, Color.LightGray, _rotRad, origin, scale, effects, 0);
                spriteBatch.Draw(Texture, new Vector2(loopShiftX + DisplayPos.X - screenGameFieldPosition.X + origin.X, DisplayPos.Y - screenGameFieldPosition.Y + origin.Y), _spriteBounds, Color.White, _rotRad, origin, scale, effects, 0);
            }
        }

        //This draw method is for drawing on the inventory screen
        public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, float scale) {
            // (screenX, screenY) marks where the sprite's centre lands, because the origin is the
            // centre and the position is not shifted by it. Positions are truncated to whole
            // pixels, and the caller's scale is used in place of the 0.8 rule.
            Vector2 origin = new Vector2(Width / 2, Height / 2);
            SpriteEffects effects = SpriteEffects.None;
            if (_tileFlipped)
                effects = SpriteEffects.FlipHorizontally;

            if (_amount == 1) {
                spriteBatch.Draw(Texture, new Vector2((int)screenX, (int)screenY), _spriteBounds, Color.White, _rotRad, origin, scale, effects, 0);
            }
            else {
                spriteBatch.Draw(Texture, new Vector2((int)screenX + MULTIPLE_QUANTITY_SHIFT, (int)screenY), _spriteBounds, Color.LightGray, _rotRad, origin, scale, effects, 0);
                spriteBatch.Draw(Texture, new Vector2((int)screenX, (int)screenY), _spriteBounds, Color.White, _rotRad, origin, scale, effects, 0);
            }
        }

        /// <summary>
        /// Only forwards to the base collision handling.
        /// </summary>
        public override void Collided(string sideName, Map map) {
            base.Collided(sideName, map);
        }

        public byte GetRotByte() {
            return _rotByte;
        }

        /// <summary>
        /// Maps 0–3 to 0°, 90°, 180° and 270°; for example, 2 gives pi radians. Any other byte is
        /// still stored but leaves _rotRad at its previous value.
        /// </summary>
        public void SetRotByte(byte rotByte) {
            _rotByte = rotByte;

            switch (rotByte) {
                case 0:
                    _rotRad = 0;
                    break;

                case 1:
                    _rotRad = (float)GeomUtils.DegreeToRadian(90);
                    break;

                case 2:
                    _rotRad = (float)GeomUtils.DegreeToRadian(180);
                    break;

                case 3:
                    _rotRad = (float)GeomUtils.DegreeToRadian(270);
                    break;
            }
        }

        /// <summary>
        /// Setting this replaces only the field; unlike SetTileData, it leaves name, texture and
        /// size as they were.
        /// </summary>
        public Entities.Items.Armor.TileData TileData {
            get { return _tileData; }
            set { _tileData = value; }
        }

        /// <summary>
        /// Both flags come from the tile data, so they throw if none has been set.
        /// </summary>
        public bool CanFlip {
            get { return _tileData.CanFlip; }
        }

        public bool CanRotate {
            get { return _tileData.CanRotate; }
        }

    }
}
