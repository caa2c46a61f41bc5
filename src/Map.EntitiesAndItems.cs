/*
 * These Map members draw the world layers near the player, answer tile-neighbor queries, and
 * place, find and remove items and static prefabs in the chunk grid. The drawn layers are
 * held-item effects, manual particles, parallax, burning tiles, foliage, entities and additive
 * overlays. Most spatial work goes through GetChunkAndSurroundingChunks, which returns up to a 3x3
 * block of chunks around a point, wrapping columns and clamping rows, so drawing and hit-tests
 * only visit one neighborhood. Some draw calls open and close their own SpriteBatch Begin/End
 * pairs, and others draw outside any batch opened here; the methods that call Begin need the
 * caller's batch closed, because a SpriteBatch cannot be begun twice. New world items go through
 * the server object, while ForceAddItem and AddStaticPrefab write straight into chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Background;
using SpaceGame.Entities;
using SpaceGame.Flora;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.Utils;
using SpaceGame.UI;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Entities.Items.Weapons.Bows;
using SpaceGame.Entities.Items.Weapons.Melee.Picks;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Entities.Items.Weapons.Melee.Swords;
using SpaceGame.Particles;

namespace SpaceGame
{
    partial class Map
    {
        /// <summary>
        /// Draws each player's held-item effect at the map's own _screenGameFieldPosition field;
        /// players with nothing held are skipped. No Begin is called here.
        /// </summary>
        public void DrawPlayerWeaponEffects(SpriteBatch spriteBatch)
        {
            foreach (Entities.PlayerEntity pe in _players)
            {
                HeldItem hi = pe.HeldItem;
                if (hi != null) {
                    hi.DrawEffect(spriteBatch, _screenGameFieldPosition, pe);
                }
            }
        }

        /// <summary>
        /// Walks the particle list from the end, so removing a dead particle does not shift entries
        /// that have not been visited yet. Each particle is updated once per call before its IsDead
        /// flag is checked.
        /// </summary>
        public void UpdateManualParticles(GameTime gameTime)
        {
            int startingCount = _manualParticles.Count();
            for (int i = startingCount - 1; i >= 0; i--) {
                ManualParticle mp = _manualParticles[i];
                mp.Update(gameTime, this);
                if (mp.IsDead) {
                    _manualParticles.Remove(mp);
                }
            }
        }

        /// <summary>
        /// Draws in two batches: non-additive particles with the default blend first, then additive
        /// ones. Additive glow therefore always lands over normal particles, whatever their list
        /// order. Each particle is drawn exactly once, because Additive is either true or false.
        /// </summary>
        public void DrawManualParticles(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            foreach (ManualParticle mp in _manualParticles) {
                if (!mp.Additive) {
                    mp.Draw(spriteBatch, _screenGameFieldPosition);
                }
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            foreach (ManualParticle mp in _manualParticles) {
                if (mp.Additive) {
                    mp.Draw(spriteBatch, _screenGameFieldPosition);
                }
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Forwards the caller's screen position, unlike the methods that read the
        /// _screenGameFieldPosition field.
        /// </summary>
        public void drawParallaxMap(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor, float worldRotationDeg, RenderTarget2D curRenderTarget)
        {
            _parallaxMap.Draw(spriteBatch, screenGameFieldPosition, tintColor, worldRotationDeg, curRenderTarget);
        }

        /// <summary>
        /// Burning tree segments, burning tiles and burning background tiles draw outside any batch
        /// opened here. The animated decals then get their own additive batch.
        /// </summary>
        public void drawBurningTiles(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            foreach (BurningTreeSegment bts in _burningTreeSegments.Values) {
                bts.Draw(spriteBatch, screenGameFieldPosition);
            }
            foreach (BurningTile bt in _burningTiles.Values) {
                bt.Draw(spriteBatch, screenGameFieldPosition);
            }
            foreach (BurningTile bt in _burningBackgroundTiles.Values) {
                bt.Draw(spriteBatch, screenGameFieldPosition);
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            foreach (AnimatedDecal ad in _animatedDecals) {
                ad.Draw(spriteBatch, screenGameFieldPosition);
            }
            spriteBatch.End();
        }

        public void DrawBackgroundFoliage(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            _biome.DrawStaticBackgroundObjects(spriteBatch, screenGameFieldPosition, this);
        }

        public void DrawTreeLine(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            _biome.DrawTreeLine(spriteBatch, screenGameFieldPosition);
        }

        public void DrawDynamicFoliage(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            _biome.DrawDynamicFoliage(this, spriteBatch, screenGameFieldPosition);
        }

        /// <summary>
        /// Collects mobs, items, dynamic entities and bushes from the 3x3 chunk block around the
        /// player entity. The block is centered on the player, not on screenGameFieldPosition. It
        /// then draws them in layers: bushes, static prefabs, rigged dynamic entities, ordinary
        /// items, rigged items, sprite-animated mobs and, last, rigged mobs.
        /// </summary>
        public void DrawEntities(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The list is empty when the player center lies outside the world bounds; then only
            // local items can still be drawn.
            List<Chunk> chunks = GetChunkAndSurroundingChunks(SpaceGame._playerEntity.CurGlobalCenter);
            List<InventoryItem> itemsToDraw = new List<InventoryItem>();
            List<LivingEntity> entitiesToDraw = new List<LivingEntity>();
            List<DynamicEntity> riggedEntitiesToDraw = new List<DynamicEntity>();
            List<Bush> nearbyBushes = new List<Bush>();
            foreach (Chunk c in chunks) {
                itemsToDraw.AddRange(c.InventoryItems);
                entitiesToDraw.AddRange(c.Mobs);
                riggedEntitiesToDraw.AddRange(c.DynamicEntities);
                nearbyBushes.AddRange(c.Bushes);
            }

            //prerender some entities
            spriteBatch.Begin();
            // Bushes get their own batch, which ends before anything else here is drawn.
            foreach (Bush b in nearbyBushes) {
                b.Draw(spriteBatch, screenGameFieldPosition);
            }
            spriteBatch.End();

            float translateX;
            List<Chunk> chunks2 = GetChunkAndSurroundingChunks(SpaceGame._playerEntity.CurGlobalCenter);
            foreach (Chunk c in chunks2) {
                foreach (StaticPrefab sp in c.StaticPrefabs) {
                    // A static prefab is drawn when GeomUtils.isWithin accepts its center against
                    // the player center with a radius of SCREEN_WIDTH + SCREEN_HEIGHT. No loop
                    // offset is applied here, and drawing uses the field position with an identity
                    // matrix.
                    if (GeomUtils.isWithin(sp.X + sp.Width / 2, sp.Y + sp.Height / 2, SpaceGame._playerEntity.CurGlobalCenter.X, SpaceGame._playerEntity.CurGlobalCenter.Y, SpaceGame.SCREEN_WIDTH + SpaceGame.SCREEN_HEIGHT)) {
                        sp.Draw(spriteBatch, _screenGameFieldPosition, Matrix.Identity);
                    }
                }
            }

            // Only RiggedEntity instances are drawn from the dynamic entities, with no distance
            // test, outside any batch opened here.
            foreach (DynamicEntity e in riggedEntitiesToDraw) {
                if (e is RiggedEntity) {
                    e.Draw(spriteBatch, screenGameFieldPosition);
                }
            }

            // Local items, held in a static list on InventoryItem, join the chunk items so they
            // pass through the same distance test and passes.
            itemsToDraw.AddRange(InventoryItem._localInventoryItems);

            spriteBatch.Begin();
            // The first pass draws every item that is not a RiggedItem. The second pass draws
            // RiggedItems, so with Deferred sorting whatever they submit to this batch lands on
            // top of ordinary items.
            foreach (InventoryItem i in itemsToDraw) {
                if (!(i is Entities.Items.RiggedItems.RiggedItem)) {
                    // The X offset from the item's own map is added to the item's center before
                    // the 1500-unit isWithin test against the player center.
                    translateX = i._map.DetermineEntityLoopOffsetX(i);
                    if (GeomUtils.isWithin(SpaceGame._playerEntity.CurGlobalCenter.X, SpaceGame._playerEntity.CurGlobalCenter.Y, translateX + i.CurGlobalCenter.X, i.CurGlobalCenter.Y, 1500)) {
                        ((Entity)i).Draw(spriteBatch, screenGameFieldPosition);
                    }
                }
            }
            foreach (InventoryItem i in itemsToDraw) {
                if (i is Entities.Items.RiggedItems.RiggedItem) {
                    translateX = i._map.DetermineEntityLoopOffsetX(i);
                    if (GeomUtils.isWithin(SpaceGame._playerEntity.CurGlobalCenter.X, SpaceGame._playerEntity.CurGlobalCenter.Y, translateX + i.CurGlobalCenter.X, i.CurGlobalCenter.Y, 1500)) {
                        ((Entity)i).Draw(spriteBatch, screenGameFieldPosition); 
                    }
                }
            }

            // Sprite-animated mobs are culled by a box of half the screen plus the mob's rough
            // bounding radius on each axis. For example, with a 1280-wide screen and a radius of
            // 40, followDist is 680, so a mob whose looped center is 679 units to the side is
            // drawn and one at 680 is not.
            foreach (LivingEntity e in entitiesToDraw) {
                if (e is SpriteAnimatedDynamicEntity) {
                    translateX = DetermineEntityLoopOffsetX(e);
                    float followDist = SpaceGame.SCREEN_WIDTH * 0.5f + e.BoundingRadiusRough;
                    float followDistVert = SpaceGame.SCREEN_HEIGHT * 0.5f + e.BoundingRadiusRough;
                    if (Math.Abs(SpaceGame._playerEntity.CurGlobalCenter.X - (translateX + e.CurGlobalCenter.X)) < followDist && Math.Abs(SpaceGame._playerEntity.CurGlobalCenter.Y - e.CurGlobalCenter.Y) < followDistVert) {
                        SpriteAnimatedDynamicEntity mob = (SpriteAnimatedDynamicEntity)e;
                        mob.Draw(spriteBatch, screenGameFieldPosition);
                        // LastSeen is stamped only for mobs that pass the box test, so it records
                        // the last time the mob was drawn.
                        e.LastSeen = SpaceGame._curTime;
                    }
                }
            }
            // The batch closes before the rigged mobs, which draw outside it after every
            // sprite-animated mob, using the same box test.
            spriteBatch.End();

            //prerender some mobs
            foreach (LivingEntity e in entitiesToDraw) {
                if (e is RiggedEntity) {
                    translateX = DetermineEntityLoopOffsetX(e);
                    float followDist = SpaceGame.SCREEN_WIDTH * 0.5f + e.BoundingRadiusRough;
                    float followDistVert = SpaceGame.SCREEN_HEIGHT * 0.5f + e.BoundingRadiusRough;
                    if (Math.Abs(SpaceGame._playerEntity.CurGlobalCenter.X - (translateX + e.CurGlobalCenter.X)) < followDist && Math.Abs(SpaceGame._playerEntity.CurGlobalCenter.Y - e.CurGlobalCenter.Y) < followDistVert) {
                        RiggedEntity mob = (RiggedEntity)e;
                        mob.Draw(spriteBatch, screenGameFieldPosition);
                        e.LastSeen = SpaceGame._curTime;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the additive overlay of the mobs listed as nearby in the player's current chunk.
        /// It returns before touching the batch when the player has no chunk yet.
        /// </summary>
        public void DrawOver(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            Chunk c = SpaceGame._playerEntity.CurChunk;
            if (c == null) { return; }
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            foreach (LivingEntity le in c.NearbyMobs) {
                le.DrawOver(spriteBatch, screenGameFieldPosition);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Counts non-null cells among the tile itself and its up to four orthogonal neighbors, so
        /// the count runs from 0 to 5. For example, a filled tile with two filled neighbors gives
        /// 3, which passes minAmount 3 but fails 4. tileX and tileY must index into
        /// _foregroundTiles, because the center cell is read without a bounds check.
        /// </summary>
        public bool HasContiguousTiles(int tileX, int tileY, int minAmount)
        {
            List<Tile> nearbyTiles = new List<Tile>();
            nearbyTiles.Add(_foregroundTiles[tileY, tileX]);
            nearbyTiles.AddRange(GetSurroundingTiles(tileX, tileY));
            int count = 0;
            foreach (Tile t in nearbyTiles) {
                if (t != null) {
                    count++;
                }
            }
            if (count < minAmount) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the left, right, upper and lower foreground cells in that order. Null entries
        /// are empty cells, and entries are omitted near the edges, so the list can be shorter than
        /// four. Bounds come from WORLD_GEN_WIDTH and WORLD_GEN_HEIGHT, not from GetNumCols and
        /// GetNumRows.
        /// </summary>
        public List<Tile> GetSurroundingTiles(int tileX, int tileY)
        {
            List<Tile> nearbyTiles = new List<Tile>();
            if (tileX - 1 > 0) {
                nearbyTiles.Add(_foregroundTiles[tileY, tileX - 1]);
            }
            if (tileX + 1 < WORLD_GEN_WIDTH) {
                nearbyTiles.Add(_foregroundTiles[tileY, tileX + 1]);
            }
            if (tileY - 1 > 0) {
                nearbyTiles.Add(_foregroundTiles[tileY - 1, tileX]);
            }
            if (tileY + 1 < WORLD_GEN_HEIGHT) {
                nearbyTiles.Add(_foregroundTiles[tileY + 1, tileX]);
            }
            return nearbyTiles;
        }

        /// <summary>
        /// Reads the neighbor in the given direction from a row-major [y, x] grid; for example,
        /// TopRight of (5, 5) reads tiles[4, 6]. The result is null both for an empty cell and for
        /// a direction that leaves the grid, so callers cannot tell the two apart.
        /// </summary>
        public Tile GetNeighborTile(Tile[,] tiles, int tileX, int tileY, TileNeighbor neighbor)
        {
            switch (neighbor) {
                case TileNeighbor.Top:
                    if (tileY - 1 > 0) {
                        return tiles[tileY - 1, tileX];
                    }
                    break;
                case TileNeighbor.Right:
                    if (tileX + 1 < GetNumCols()) {
                        return tiles[tileY, tileX + 1];
                    }
                    break;
                case TileNeighbor.Bottom:
                    if (tileY + 1 < GetNumRows()) {
                        return tiles[tileY + 1, tileX];
                    }
                    break;
                case TileNeighbor.Left:
                    if (tileX - 1 > 0) {
                        return tiles[tileY, tileX - 1];
                    }
                    break;
                case TileNeighbor.TopRight:
                    if (tileY - 1 > 0 && tileX + 1 < GetNumCols()) {
                        return tiles[tileY - 1, tileX + 1];
                    }
                    break;
                case TileNeighbor.BottomRight:
                    if (tileY + 1 < GetNumRows() && tileX + 1 < GetNumCols()) {
                        return tiles[tileY + 1, tileX + 1];
                    }
                    break;
                case TileNeighbor.BottomLeft:
                    if (tileY + 1 < GetNumRows() && tileX - 1 > 0) {
                        return tiles[tileY + 1, tileX - 1];
                    }
                    break;
                case TileNeighbor.TopLeft:
                    if (tileY - 1 > 0 && tileX - 1 > 0) {
                        return tiles[tileY - 1, tileX - 1];
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Same direction lookup as GetNeighborTile, fixed to _foregroundTiles.
        /// </summary>
        public Tile getNeighborTile(int tileX, int tileY, TileNeighbor neighbor)
        {
            switch (neighbor) {
                case TileNeighbor.Top:
                    if (tileY - 1 > 0) {
                        return _foregroundTiles[tileY - 1, tileX];
                    }
                    break;
                case TileNeighbor.Right:
                    if (tileX + 1 < GetNumCols()) {
                        return _foregroundTiles[tileY, tileX + 1];
                    }
                    break;
                case TileNeighbor.Bottom:
                    if (tileY + 1 < GetNumRows()) {
                        return _foregroundTiles[tileY + 1, tileX];
                    }
                    break;
                case TileNeighbor.Left:
                    if (tileX - 1 > 0) {
                        return _foregroundTiles[tileY, tileX - 1];
                    }
                    break;
                case TileNeighbor.TopRight:
                    if (tileY - 1 > 0 && tileX + 1 < GetNumCols()) {
                        return _foregroundTiles[tileY - 1, tileX + 1];
                    }
                    break;
                case TileNeighbor.BottomRight:
                    if (tileY + 1 < GetNumRows() && tileX + 1 < GetNumCols()) {
                        return _foregroundTiles[tileY + 1, tileX + 1];
                    }
                    break;
                case TileNeighbor.BottomLeft:
                    if (tileY + 1 < GetNumRows() && tileX - 1 > 0) {
                        return _foregroundTiles[tileY + 1, tileX - 1];
                    }
                    break;
                case TileNeighbor.TopLeft:
                    if (tileY - 1 > 0 && tileX - 1 > 0) {
                        return _foregroundTiles[tileY - 1, tileX - 1];
                    }
                    break;
            }
            return null;
        }


        /// <summary>
        /// Same direction lookup, fixed to _permanentBackgroundTiles.
        /// </summary>
        public Tile getNeighborBackgroundTile(int tileX, int tileY, TileNeighbor neighbor)
        {
            switch (neighbor) {
                case TileNeighbor.Top:
                    if (tileY - 1 > 0) {
                        return _permanentBackgroundTiles[tileY - 1, tileX];
                    }
                    break;
                case TileNeighbor.Right:
                    if (tileX + 1 < GetNumCols()) {
                        return _permanentBackgroundTiles[tileY, tileX + 1];
                    }
                    break;
                case TileNeighbor.Bottom:
                    if (tileY + 1 < GetNumRows()) {
                        return _permanentBackgroundTiles[tileY + 1, tileX];
                    }
                    break;
                case TileNeighbor.Left:
                    if (tileX - 1 > 0) {
                        return _permanentBackgroundTiles[tileY, tileX - 1];
                    }
                    break;
                case TileNeighbor.TopRight:
                    if (tileY - 1 > 0 && tileX + 1 < GetNumCols()) {
                        return _permanentBackgroundTiles[tileY - 1, tileX + 1];
                    }
                    break;
                case TileNeighbor.BottomRight:
                    if (tileY + 1 < GetNumRows() && tileX + 1 < GetNumCols()) {
                        return _permanentBackgroundTiles[tileY + 1, tileX + 1];
                    }
                    break;
                case TileNeighbor.BottomLeft:
                    if (tileY + 1 < GetNumRows() && tileX - 1 > 0) {
                        return _permanentBackgroundTiles[tileY + 1, tileX - 1];
                    }
                    break;
                case TileNeighbor.TopLeft:
                    if (tileY - 1 > 0 && tileX - 1 > 0) {
                        return _permanentBackgroundTiles[tileY - 1, tileX - 1];
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Builds a nested kit and adds it to the player's inventory. An outer Satchel holds an
        /// armor Bag, which holds gem and patchwork satchels, and a weapon Bag, which holds bow,
        /// melee, gun and ammo satchels.
        /// </summary>
        public void GiveDevKit(PlayerEntity playerEntity)
        {
            Entities.Items.Containers.Satchel dk = new Entities.Items.Containers.Satchel();

            Bag armorBag = new Bag();
            armorBag.Description = "Armor Bag";

            Satchel gemArmorBag = new Satchel();
            gemArmorBag.GetContainerUI().AddItemRandom(new GemHelmet());
            gemArmorBag.GetContainerUI().AddItemRandom(new GemTorso());
            gemArmorBag.GetContainerUI().AddItemRandom(new GemLegs());
            gemArmorBag.GetContainerUI().AddItemRandom(new GemGloves());
            gemArmorBag.GetContainerUI().AddItemRandom(new GemBoots());
            armorBag.GetContainerUI().AddItemRandom(gemArmorBag);

            // The variable is reused for the patchwork set; the gem satchel is already inside
            // armorBag, so reassigning it leaves that satchel in place.
            gemArmorBag = new Satchel();
            gemArmorBag.GetContainerUI().AddItemRandom(new PatchworkHelmet());
            gemArmorBag.GetContainerUI().AddItemRandom(new PatchworkTorso());
            gemArmorBag.GetContainerUI().AddItemRandom(new PatchworkLegs());
            armorBag.GetContainerUI().AddItemRandom(gemArmorBag);
            dk.GetContainerUI().AddItemRandom(armorBag);

            Bag weaponBag = new Bag();
            weaponBag.Description = "Weapon Bag";

            Satchel weaponSatchel = new Satchel();
            weaponSatchel.Description = "Bow Satchel";
            weaponSatchel.GetContainerUI().AddItemRandom(new Entities.Items.Weapons.Bows.WoodenBow());
            weaponBag.GetContainerUI().AddItemRandom(weaponSatchel);

            Satchel meleeSatchel = new Satchel();
            meleeSatchel.Description = "Melee Satchel";
            meleeSatchel.GetContainerUI().AddItemRandom(new IronPick());
            meleeSatchel.GetContainerUI().AddItemRandom(new BasaltAxe());
            meleeSatchel.GetContainerUI().AddItemRandom(new IronSword());
            meleeSatchel.GetContainerUI().AddItemRandom(new IronSpear());
            weaponBag.GetContainerUI().AddItemRandom(meleeSatchel);

            Satchel gunSatchel = new Satchel();
            gunSatchel.Description = "Gun Satchel";
            gunSatchel.GetContainerUI().AddItemRandom(new PulseRifle());
            gunSatchel.GetContainerUI().AddItemRandom(new FlareGun());
            weaponBag.GetContainerUI().AddItemRandom(gunSatchel);

            Satchel ammoBag = new Satchel();
            ammoBag.Description = "Ammo Satchel";
            // Adds 150 of each of six ammo and potion types one at a time through
            // AddItemAutoStack, so the container's stacking logic decides how they group.
            for (int i = 0; i < 150; i++) {
                ammoBag.GetContainerUI().AddItemAutoStack(new WoodArrowAmmo());
                ammoBag.GetContainerUI().AddItemAutoStack(new SteelArrowAmmo());
                ammoBag.GetContainerUI().AddItemAutoStack(new BlastPotion());
                ammoBag.GetContainerUI().AddItemAutoStack(new SpikePotion());
                ammoBag.GetContainerUI().AddItemAutoStack(new FlareGunShell());
                ammoBag.GetContainerUI().AddItemAutoStack(new EatItFlareShell());
            }
            weaponBag.GetContainerUI().AddItemRandom(ammoBag);
            dk.GetContainerUI().AddItemRandom(weaponBag);
 
            playerEntity.GetInventory().AddItemRandom(dk);
        }

        /// <summary>
        /// X is truncated to an int and then wrapped by LoopFloat over the world width in pixels
        /// (NumChunksWidth * CHUNK_WIDTH); for example, 12.7 becomes 12 before wrapping. Y is
        /// truncated too. The chunk is assigned from Pos, and the item is handed to the server
        /// object rather than added to the chunk here.
        /// </summary>
        public void AddNewItem(float locX, float locY, InventoryItem inventoryItem)
        {
            inventoryItem.X = MathUtils.LoopFloat(NumChunksWidth * CHUNK_WIDTH, (int)locX);
            inventoryItem.Y = (int)locY;
            Chunk c = GetChunkAtPoint(inventoryItem.Pos);
            inventoryItem.CurChunk = c;
            SpaceGame._server.SendNewInventoryItem(inventoryItem);
        }

        /// <summary>
        /// Applies IDs through NewSaveHandler first, then adds the item to the chunk at its
        /// position at once, with no server message.
        /// </summary>
        public void ForceAddItem(InventoryItem item)
        {
            NewSaveHandler.ApplyItemIDRecursively(this, item);
            Chunk c = GetChunkAtPoint(item.Pos);
            c.AddItem(item);
        }

        /// <summary>
        /// Sets the position as given, with no wrapping or chunk assignment, and leaves the rest to
        /// AddLocalItem.
        /// </summary>
        public void DropItemAtLocal(float locX, float locY, InventoryItem inventoryItem)
        {
            inventoryItem.X = locX;
            inventoryItem.Y = locY;
            AddLocalItem(inventoryItem);
        }

        /// <summary>
        /// Horizontal speed is uniform in [0, maxForce/3) with a random sign. Vertical speed is
        /// uniform in (-maxForce, -minForce]. For example, with minForce 2 and maxForce 8, VelX
        /// lies within ±2.67 and VelY between -8 and -2. X is not wrapped here, unlike in
        /// AddNewItem.
        /// </summary>
        public void PopItemAt(float locX, float locY, InventoryItem inventoryItem, float minForce, float maxForce)
        {
            inventoryItem.X = locX;
            inventoryItem.Y = locY;
            float myRandX = (float)(MathUtils.random.NextDouble() * maxForce) / 3f;
            if (MathUtils.random.NextDouble() < 0.5) {
                myRandX = -myRandX;
            }
            float myRandY = (float)(MathUtils.random.NextDouble() * -(maxForce - minForce) - minForce);
            inventoryItem.VelX = myRandX;
            inventoryItem.VelY = myRandY;
            inventoryItem.CurChunk = GetChunkAtPoint(inventoryItem.Pos);
            SpaceGame._server.SendNewInventoryItem(inventoryItem);
        }

        /// <summary>
        /// The item's CurChunk must be set, because removal is delegated to it.
        /// </summary>
        public void RemoveItemFromWorld(InventoryItem inventoryItem)
        {
            inventoryItem.CurChunk.RemoveItemFromWorld(inventoryItem);
        }

        /// <summary>
        /// The "sandbox" universe saves under the map directory as "&lt;Name&gt;-Map". Any other
        /// universe saves under the save directory in a folder named after the universe.
        /// </summary>
        public string GetSavePath()
        {
            if (_universeName == "sandbox") {
                return IOHandler._mapDirectoryPath + "/" + Name + "-Map";
            } else {
                return IOHandler._saveDirectoryPath + "/" + _universeName;
            }
        }

    
        /// <summary>
        /// Searches only the chunk containing the point, not its neighbors, and returns the first
        /// entity whose bone test hits. Every entry in NearbyDynamicEntities must be a
        /// RiggedEntity, because the foreach casts each one.
        /// </summary>
        public DynamicEntity GetDynamicEntityAtPoint(Microsoft.Xna.Framework.Vector2 globalPoint)
        {
            Chunk c = GetChunkAtPoint(globalPoint);
            foreach (RiggedEntity rb in c.NearbyDynamicEntities) {
                if (rb.GetBoneAtPoint(globalPoint) != null) {
                    return rb;
                }
            }
            return null;
        } 

        /// <summary>
        /// Gathers the segments of every growing plant that collides with the point across the 3x3
        /// chunk block. It returns the segment whose _position is nearest the point, keeps the
        /// earlier one on a tie, and returns null when nothing collides.
        /// </summary>
        public TreeSegment GetClosestTreeSegmentAtPoint(Vector2 point)
        {
            TreeSegment closestSoFar = null;
            List<TreeSegment> segmentsAtPoint = new List<TreeSegment>();
            List<Chunk> chunks = GetChunkAndSurroundingChunks(point);
            foreach (Chunk c in chunks) {
                foreach (GrowingPlant gp in c.GrowingPlants) {
                    if (gp.IsPointColliding(point)) {
                        List<TreeSegment> segments = gp.GetSegmentsAt(point);
                        foreach (TreeSegment s in segments) {
                            // A segment reached through more than one plant or chunk is kept once.
                            if (!segmentsAtPoint.Contains(s)) {
                                segmentsAtPoint.Add(s);
                            }
                        }
                    }
                }
            }

            // The first segment seeds the running minimum, so the 0 start value is never compared
            // against.
            float closestDistSoFar = 0f;
            if (segmentsAtPoint != null) {
                foreach (TreeSegment s in segmentsAtPoint) {
                    float curDist = GeomUtils.distance(s._position.X, s._position.Y, point.X, point.Y);
                    if (closestSoFar == null) {
                        closestSoFar = s;
                        closestDistSoFar = curDist;
                    } else {
                        if (curDist < closestDistSoFar) {
                            closestSoFar = s;
                            closestDistSoFar = curDist;
                        }
                    }
                }
            }
            return closestSoFar;
        }

        /// <summary>
        /// Looks only in the chunk under the point and returns the first nearby item in list order
        /// that reports a hit.
        /// </summary>
        public InventoryItem getInventoryItemAtPoint(Vector2 mouseGlobalPoint)
        {
            Chunk c = GetChunkAtPoint(mouseGlobalPoint);
            foreach (InventoryItem ii in c.NearbyItems) {
                if (ii.IsAtPointInWorld(this, mouseGlobalPoint)) {
                    return ii;
                }
            }
            return null;
        }

     
        /// <summary>
        /// Returns up to nine chunks, in column-major order, around the chunk at the point, and an
        /// empty list when the point is outside _worldBounds. Columns wrap around the world width;
        /// rows are clamped. For example, with 10 columns the chunk at (0, 0) yields columns 9, 0
        /// and 1 with rows 0 and 1, which is six chunks.
        /// </summary>
        public List<Chunk> GetChunkAndSurroundingChunks(Vector2 globalPoint)
        {
            List<Chunk> chunks = new List<Chunk>();
            if (globalPoint.X < 0 || globalPoint.X >= _worldBounds.Width || globalPoint.Y < 0 || globalPoint.Y >= _worldBounds.Height) { 
                return chunks;
            }
            Chunk c = GetLoopedChunkAtPoint(globalPoint);

            int leftSide = c.X - 1;
            int rightSide = c.X + 1;
            int topSide = c.Y - 1;
            if (topSide < 0) {
                topSide = 0;
            }
            int bottomSide = c.Y + 1;
            if (bottomSide >= NumChunksHeight) {
                bottomSide = NumChunksHeight - 1;
            }

            // Only out-of-range column indices go through LoopInt; in-range ones are used as they
            // are.
            for (int i = leftSide; i <= rightSide; i++) {
                int chunkX = i;
                if (i < 0) {
                    chunkX = MathUtils.LoopInt(NumChunksWidth, i);
                }
                if (i >= NumChunksWidth) {
                    chunkX = MathUtils.LoopInt(NumChunksWidth, i);
                }
                for (int j = topSide; j <= bottomSide; j++) {
                    // _chunks is indexed [row, column].
                    chunks.Add(_chunks[j, chunkX]);
                }
            }

            return chunks;
        }

        /// <summary>
        /// Concatenates the items of the chunk block in chunk order; it is empty when the point is
        /// outside the world.
        /// </summary>
        public List<InventoryItem> GetItemsInSurroundingChunks(Vector2 globalPoint)
        {
            List<Chunk> chunks = GetChunkAndSurroundingChunks(globalPoint);
            List<InventoryItem> itemsInChunks = new List<InventoryItem>();
            foreach (Chunk c in chunks) {
                itemsInChunks.AddRange(c.InventoryItems);
            }
            return itemsInChunks;
        }

        /// <summary>
        /// SetMap and the ID come before the start tile. The owning chunk is chosen by the prefab's
        /// center tile, using integer division; for example, start (10, 20) with a 4x3 footprint
        /// gives tile (12, 21). Tile data is written only after the prefab is in its chunk, and the
        /// save insert comes last.
        /// </summary>
        public void AddStaticPrefab(StaticPrefab staticPrefab, IntPoint startTile)
        {
            staticPrefab.SetMap(this);
            NewSaveHandler.ApplyStaticPrefabID(staticPrefab);
            staticPrefab.SetStartTile(startTile);
            Chunk c = GetChunkAtTile(startTile.X + staticPrefab.TileWidth / 2, startTile.Y + staticPrefab.TileHeight / 2);
            c.AddStaticPrefab(staticPrefab);
            staticPrefab.SetTileData();
            NewSaveHandler.InsertNewStaticPrefab(staticPrefab);
        }

        /// <summary>
        /// Registers a respawner by ID. A duplicate ID is ignored, so the first prefab registered
        /// under it stays.
        /// </summary>
        public void AddedRespawnerToMap(StaticPrefab staticPrefab)
        {
            if (!_respawnersByIDDict.ContainsKey(staticPrefab.ID)) {
                _respawnersByIDDict.Add(staticPrefab.ID, staticPrefab);
            }
        }

        /// <summary>
        /// Looks only in the respawner dictionary, so it finds only prefabs registered through
        /// AddedRespawnerToMap and returns null for any other ID.
        /// </summary>
        public StaticPrefab GetStaticPrefabByID(int id)
        {
            if (_respawnersByIDDict.ContainsKey(id)) {
                return _respawnersByIDDict[id];
            }
            return null;
        }

        public void AddStaticPrefab(StaticPrefab staticPrefab, Vector2 globalPosition)
        {
            // Floor, unlike a cast, rounds negative positions down. For example, X = -1 with a
            // tile width of 16 gives tile -1 rather than 0, and X = 40 gives tile 2.
            int startTileX = (int)Math.Floor(globalPosition.X / TILE_WIDTH);
            int startTileY = (int)Math.Floor(globalPosition.Y / TILE_HEIGHT);
            AddStaticPrefab(staticPrefab, new IntPoint(startTileX , startTileY));
        }

        /// <summary>
        /// Returns the first prefab in chunk order whose IsAtPoint accepts the point, and null
        /// outside the world or on a miss.
        /// </summary>
        public StaticPrefab GetStaticPrefabAtPoint(float globalX, float globalY)
        {
            Vector2 globalPos = new Vector2(globalX, globalY);
            List<Chunk> chunksNearby = GetChunkAndSurroundingChunks(globalPos);
            foreach (Chunk c in chunksNearby) {
                foreach (StaticPrefab sp in c.StaticPrefabs) {
                    if (sp.IsAtPoint(globalPos)) {
                        return sp;
                    }
                }
            }
            return null;
        }
    }
}
